/*
 * Builds and draws a race track's road surface, the hull under it and two guard rails, all through
 * one shared normal-mapping effect. LoadContent loads the effect and caches its parameters, builds
 * vertex and index buffers for the road and hull from the base class's m_points_list, loads the
 * six textures named in m_track_data, then creates the rails. Draw binds the static vertex
 * declaration, sets sampler and render state, pushes the camera and light values for the viewport
 * being drawn, and renders road, hull and rails in that order, changing the diffuse and normal
 * textures between them. LoadContent must run before Draw, because Draw relies on the buffers, the
 * effect and the cached parameters that it creates.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Henge3D;
using Henge3D.Physics;
using Henge3D.Collision;
using EvSharedStruct;
using Calvovio.EvGraphics;
using Calvovio.EvDebug;

namespace Calvovio.EvTracks
{
    /// <summary>
    /// A track line that adds GPU geometry for the road, the hull under it and two guard rails on
    /// top of the point data kept by EvTrackLine.
    /// </summary>
    public class EvTrack : EvTrackLine
    {        
        /// <summary>
        /// Five vertices per track point, stored from the right edge to the left edge.
        /// </summary>
        private EvTangentVertex[] m_road_vertices;
        /// <summary>
        /// Four vertices per track point: top left, bottom left side, bottom right side and top
        /// right.
        /// </summary>
        private EvTangentVertex[] m_road_back_vertices;

        private VertexBuffer m_road_VB = null;
        private IndexBuffer m_road_IB = null;
        private VertexBuffer m_back_road_VB = null;
        private IndexBuffer m_back_road_IB = null;

        /// <summary>
        /// Static, so every track instance shares it; it is set in the first constructor and
        /// rebuilt in each LoadContent.
        /// </summary>
        private static VertexDeclaration s_vertex_declaration;

        /// <summary>
        /// Shared by all instances and reloaded by each LoadContent; the parameter fields below are
        /// looked up from it.
        /// </summary>
        private static Effect s_effect;
        /// <summary>
        /// Set by Draw before UpdateEffectParameters, which uses it to choose the camera of that
        /// viewport.
        /// </summary>
        private int m_viewport_index;
        private EffectParameter m_view_proj;
        private EffectParameter m_world;
        private EffectParameter m_view_inverse;
        private EffectParameter m_projection;
        
        private EvGuardRail m_left_rail;
        private EvGuardRail m_right_rail;

        //lighting info
        private EffectParameter m_light_direction;
        private EffectParameter m_ambient_color;
        private EffectParameter m_diffuse_color;
        private EffectParameter m_specular_color;
        private EffectParameter m_specular_power;
        //texture info
        private EffectParameter m_diffuse_texture;
        private EffectParameter m_normal_texture;
        
        private Texture2D m_road_texture;
        private Texture2D m_road_normal;

        /// <summary>
        /// These two fields hold loaded textures, which are set on the effect just before the rails
        /// render.
        /// </summary>
        private Texture2D m_guard_rail_texture_name;
        private Texture2D m_guard_rail_normal_name;

        private Texture2D m_back_road_texture_name;
        private Texture2D m_back_road_normal;

        /// <summary>
        /// Scales the U coordinate of the hull; at 1.0 the U values are left as they are.
        /// </summary>
        private const float ROAD_BACK_HULL_TEXTURE_WIDTH_FACTOR = 1.0f;
        /// <summary>
        /// V value where each side strip ends: V runs 0 to 0.135 down the left side, 0.135 to 0.865
        /// across the bottom and 0.865 to 1 up the right side.
        /// </summary>
        private const float ROAD_BACK_SIDE_TEXTURE_HEIGHT = 0.135f;
        
        public EvTrack(EvTrackData a_data, EvTrackLandscape a_landscape, GraphicsDevice a_device, ContentManager a_content_manager) 
            : base(a_data, a_landscape)
        {
            // Built from EvTangentVertex.VertexElements, the same layout that the vertex buffers
            // are filled with.
            s_vertex_declaration = new VertexDeclaration(a_device,
                                                          EvTangentVertex.VertexElements);
        }

        public EvTrack(string a_file_name, EvEngine an_engine, ContentManager a_content_manager)
            : base(a_file_name, an_engine, a_content_manager)
        {
        }

        /// <summary>
        /// Uploads five vertices per point and joins each pair of neighbouring points with four
        /// quads. With N points this gives 5N vertices and 24(N-1) indices, so at least two points
        /// are needed before any triangle exists.
        /// </summary>
        private void GenerateRoadVertices()
        {
            //5 vertices per road point
            m_road_vertices = new EvTangentVertex[m_points_list.Count * 5];
            for(int i = 0; i < m_points_list.Count; i++)
            {
                m_road_vertices[5 * i]      = m_points_list[i].RightTangentVertex;
                m_road_vertices[5 * i + 1]  = m_points_list[i].MiddleRightTangentVertex;
                m_road_vertices[5 * i + 2]  = m_points_list[i].MiddleTangentVertex;
                m_road_vertices[5 * i + 3]  = m_points_list[i].MiddleLeftTangentVertex;
                m_road_vertices[5 * i + 4]  = m_points_list[i].LeftTangentVertex;

            }
            m_road_VB = new VertexBuffer(m_engine.GraphicsDevice, typeof(EvTangentVertex), m_road_vertices.Length, BufferUsage.WriteOnly);
            m_road_VB.SetData<EvTangentVertex>(m_road_vertices);

            //24 indices per each pair of road points
            int[] indices = new int[(m_points_list.Count - 1) * 24];
            int index = 0;
            for (int i = 0; i < m_points_list.Count - 1; i++)
            {                    
                // k walks the four strips that lie between the five vertices across the road.
                for(int k = 0; k < 4; k++ )
                {
                    //first tri
                    indices[i * 24 + 6 * k] = index + k;
                    // For i = 0 and k = 0 the two triangles are 0,6,5 and 6,0,1, which joins
                    // vertices 0 and 1 of one point to vertices 5 and 6 of the next.
                    indices[i * 24 + 6 * k + 1] = index + 5 + 1 + k;
                    indices[i * 24 + 6 * k + 2] = index + 5 + k;
                    //second tri
                    indices[i * 24 + 6 * k + 3] = index + 5 + 1 + k;
                    indices[i * 24 + 6 * k + 4] = index + k;
                    indices[i * 24 + 6 * k + 5] = index + 1 + k;
                }
                // Moves to the first vertex of the next point, since each point owns five entries.
                index += 5;
            }
            m_road_IB = new IndexBuffer(m_engine.GraphicsDevice, typeof(int), indices.Length, BufferUsage.WriteOnly);
            m_road_IB.SetData<int>(indices);
        }

        /// <summary>
        /// Does the same for the hull with a stride of four: three strips per segment, so 18
        /// indices per pair of points. For i = 0 and k = 0 the triangles are 0,5,4 and 5,0,1.
        /// </summary>
        private void GenerateBackRoadVertices()
        {
            //4 vertices per road point
            m_road_back_vertices = new EvTangentVertex[m_points_list.Count * 4];
            for (int i = 0; i < m_points_list.Count; i++)
            {
                m_road_back_vertices[4 * i] = m_points_list[i].LeftTangentVertex;
                // V is 0 on the top-left edge; U comes from the vertex's own U times the width
                // factor.
                m_road_back_vertices[4 * i].uv = new Vector2(m_road_back_vertices[4 * i].U * ROAD_BACK_HULL_TEXTURE_WIDTH_FACTOR, 0);

                m_road_back_vertices[4 * i + 1] = m_points_list[i].BottomLeftSideTangentVertex;
                // This vertex and the next take their U from the top-left vertex at 4*i, and only
                // V changes down the side.
                m_road_back_vertices[4 * i + 1].uv = new Vector2(m_road_back_vertices[4 * i].U * ROAD_BACK_HULL_TEXTURE_WIDTH_FACTOR, ROAD_BACK_SIDE_TEXTURE_HEIGHT);

                m_road_back_vertices[4 * i + 2] = m_points_list[i].BottomRightSideTangentVertex;
                m_road_back_vertices[4 * i + 2].uv = new Vector2(m_road_back_vertices[4 * i].U * ROAD_BACK_HULL_TEXTURE_WIDTH_FACTOR, 
                                                                 1.0f - ROAD_BACK_SIDE_TEXTURE_HEIGHT);

                m_road_back_vertices[4 * i + 3] = m_points_list[i].RightTangentVertex;
                // The top-right vertex uses its own U, with V at 1.0.
                m_road_back_vertices[4 * i + 3].uv = new Vector2(m_road_back_vertices[4 * i + 3].U * ROAD_BACK_HULL_TEXTURE_WIDTH_FACTOR, 1.0f);

            }
            m_back_road_VB = new VertexBuffer(m_engine.GraphicsDevice, typeof(EvTangentVertex), m_road_back_vertices.Length, BufferUsage.WriteOnly);
            m_back_road_VB.SetData<EvTangentVertex>(m_road_back_vertices);

            //18 indices per each pair of road points
            int[] indices = new int[(m_points_list.Count - 1) * 18];
            int index = 0;
            for (int i = 0; i < m_points_list.Count - 1; i++)
            {

                for (int k = 0; k < 3; k++)
                {
                    //first tri
                    indices[i * 18 + 6 * k] = index + k;
                    indices[i * 18 + 6 * k + 1] = index + 5 + k;
                    indices[i * 18 + 6 * k + 2] = index + 4 + k;
                    //second tri
                    indices[i * 18 + 6 * k + 3] = index + 5 + k;
                    indices[i * 18 + 6 * k + 4] = index + k;
                    indices[i * 18 + 6 * k + 5] = index + 1 + k;
                }
                index += 4;
            }
            m_back_road_IB = new IndexBuffer(m_engine.GraphicsDevice, typeof(int), indices.Length, BufferUsage.WriteOnly);
            m_back_road_IB.SetData<int>(indices);
        }

        /// <summary>
        /// Adds nothing of its own; all set-up happens in LoadContent.
        /// </summary>
        public override void Initialize()
        {
                        
            base.Initialize();
        }


        #region Implements EvBaseLine

        /// <summary>
        /// The order matters: the effect must exist before its parameters are cached, and the
        /// buffers and rails need the point list that base.LoadContent provides.
        /// </summary>
        protected override void LoadContent()
        {                        
            base.LoadContent();
            
            //recreate vertex declaration in case content was reloaded
            s_vertex_declaration = new VertexDeclaration(m_engine.GraphicsDevice,
                                                          EvTangentVertex.VertexElements);
            
            //set up effect
            s_effect = m_content_manager.Load<Effect>(
                Path.Combine(EvDirectories.ContentShaderDirectory, "NormalMapping"));

            // Must follow the effect load, since it reads s_effect.Parameters.
            CacheEffectParameters();

            GenerateRoadVertices();
            GenerateBackRoadVertices();

            //load textures
            m_road_texture =     m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureDirectory, m_track_data.m_road_texture_name));
            m_road_normal  =     m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureDirectory, m_track_data.m_road_normal_name));
            
            m_back_road_texture_name = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureDirectory, m_track_data.m_back_road_texture_name));
            m_back_road_normal       = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureDirectory, m_track_data.m_back_road_normal_name));
            
            m_guard_rail_texture_name = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureDirectory, m_track_data.m_guard_rail_texture_name));
            m_guard_rail_normal_name  = m_content_manager.Load<Texture2D>(Path.Combine(EvDirectories.ContentTextureDirectory, m_track_data.m_guard_rail_normal_name));

            GenerateGuardRails();
        }

        /// <summary>
        /// Both rails are built from the same point list, one for each side.
        /// </summary>
        private void GenerateGuardRails()
        {
            m_left_rail = new EvGuardRail(m_points_list, EvGuardRail.Modes.Left, m_engine);
            m_right_rail = new EvGuardRail(m_points_list, EvGuardRail.Modes.Right, m_engine);
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime a_game_time, int a_viewport_index)
        {
            // When the debug option "Track.Hide" is set, track drawing is skipped but base.Draw
            // still runs.
            if (EvDebugOptions.GetOption("Track.Hide") == false)
            {
                m_engine.Game.GraphicsDevice.VertexDeclaration = s_vertex_declaration;

                // Sampler 0 uses anisotropic filtering up to 8 samples, with linear filtering
                // between mip levels.
                m_engine.Game.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;
                m_engine.Game.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Anisotropic;
                m_engine.Game.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
                m_engine.Game.GraphicsDevice.SamplerStates[0].MaxAnisotropy = 8;

                // Depth testing and depth writes are on and blending is off, so all of this
                // geometry is drawn opaque.
                m_engine.Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                m_engine.Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                m_engine.Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                m_engine.Game.GraphicsDevice.RenderState.AlphaTestEnable = false;

                // Stored before UpdateEffectParameters runs, because that method reads it to
                // choose the camera.
                m_viewport_index = a_viewport_index;
                UpdateEffectParameters();
                // The same technique stays selected for the hull passes below.
                s_effect.CurrentTechnique = s_effect.Techniques["SpecularRoad20"];
                s_effect.Begin(SaveStateMode.None);
                for (int i = 0; i < s_effect.CurrentTechnique.Passes.Count; i++)
                {
                    EffectPass pass = s_effect.CurrentTechnique.Passes[i];
                    pass.Begin();
                    RenderRoadVertices();
                    pass.End();
                }
                s_effect.End();

                // The textures are swapped after End and before the next Begin, so the hull passes
                // sample the hull textures rather than the road's.
                m_diffuse_texture.SetValue(m_back_road_texture_name);
                m_normal_texture.SetValue(m_back_road_normal);
                s_effect.Begin(SaveStateMode.None);
                for (int i = 0; i < s_effect.CurrentTechnique.Passes.Count; i++)
                {
                    EffectPass pass = s_effect.CurrentTechnique.Passes[i];
                    pass.Begin();
                    RenderRoadBackVertices();
                    pass.End();
                }
                s_effect.End();

                // The rails get the effect with these textures already set. UpdateEffectParameters
                // sets the road textures again on the next Draw.
                m_diffuse_texture.SetValue(m_guard_rail_texture_name);
                m_normal_texture.SetValue(m_guard_rail_normal_name);

                m_left_rail.Render(s_effect, s_vertex_declaration);
                m_right_rail.Render(s_effect, s_vertex_declaration);
            }

            // Called with the game time only, whether or not the track was hidden.
            base.Draw(a_game_time);
        }

        private void RenderRoadVertices()
        {
            m_engine.Game.GraphicsDevice.Vertices[0].SetSource(m_road_VB, 0, EvTangentVertex.SizeInBytes);
            m_engine.Game.GraphicsDevice.Indices = m_road_IB;
            // Uses 5N vertices and 8(N-1) triangles: four quads of two triangles per segment,
            // which matches 24 indices / 3.
            m_engine.Game.GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, 0, 0, (m_points_list.Count) * 5, 0, ((m_points_list.Count - 1) * 8));

        }

        private void RenderRoadBackVertices()
        {
            m_engine.Game.GraphicsDevice.Vertices[0].SetSource(m_back_road_VB, 0, EvTangentVertex.SizeInBytes);
            m_engine.Game.GraphicsDevice.Indices = m_back_road_IB;
            // Uses 4N vertices and 6(N-1) triangles, which matches 18 indices / 3 per segment.
            m_engine.Game.GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, 0, 0, (m_points_list.Count) * 4, 0, ((m_points_list.Count - 1) * 6));

        }

        /// <summary>
        /// The effect's parameter lookup returns null for names it lacks, so the guarded parameters
        /// are skipped if missing; the last four are set without a check.
        /// </summary>
        private void UpdateEffectParameters()
        {
            if (m_view_proj != null)
            {
                // The camera of the viewport being drawn is used.
                m_view_proj.SetValue(m_engine.GetCameraManager(m_viewport_index).View *
                                      m_engine.GetCameraManager(m_viewport_index).Projection);
            }
            if (m_world != null)
            {
                // An identity world matrix means vertex positions are used as they are stored.
                m_world.SetValue(Matrix.Identity);
            }
            if (m_view_inverse != null)
            {
                m_view_inverse.SetValue(m_engine.GetCameraManager(m_viewport_index).InverseView);
            }
            if (m_light_direction != null)
            {
                m_light_direction.SetValue(m_engine.LightDirection);
            }
            //diffuse comes from directional light
            if (m_diffuse_color != null)
            {
                // The directional colour is widened to a Vector4 with w = 0.
                m_diffuse_color.SetValue(new Vector4(m_engine.DirectionalColor, 0));
            }
            m_ambient_color.SetValue(Color.White.ToVector4());
            m_specular_color.SetValue(Color.White.ToVector4());
            // Sets the road textures again, because earlier in Draw they were replaced with the
            // hull and rail textures.
            m_diffuse_texture.SetValue(m_road_texture);
            m_normal_texture.SetValue(m_road_normal);
        }
                
        /// <summary>
        /// Looks each parameter up by name once, so that Draw does not search by string every
        /// frame.
        /// </summary>
        private void CacheEffectParameters()
        {

            m_view_proj = s_effect.Parameters["viewProj"];
            m_world = s_effect.Parameters["world"];
            m_view_inverse = s_effect.Parameters["viewInverse"];
            m_projection = s_effect.Parameters["projection"];

            m_light_direction = s_effect.Parameters["lightDir"];
            m_ambient_color = s_effect.Parameters["ambientColor"];
            m_diffuse_color = s_effect.Parameters["diffuseColor"];
            m_specular_color = s_effect.Parameters["specularColor"];
            m_specular_power = s_effect.Parameters["specularPower"];

            m_diffuse_texture = s_effect.Parameters["diffuseTexture"];
            m_normal_texture = s_effect.Parameters["normalTexture"];
        }
        #endregion

        #region IDisposable members
        /// <summary>
        /// Clean up after the EvLine.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The buffers and rails are disposed and set to null. The textures are only dropped,
            // since the content manager that loaded them owns them.
            m_road_VB.Dispose(); m_road_VB = null;
            m_road_IB.Dispose(); m_road_IB = null;

            m_back_road_VB.Dispose(); m_back_road_VB = null;
            m_back_road_IB.Dispose(); m_back_road_IB = null;

            m_road_texture = null;

            m_back_road_texture_name = null;

            m_left_rail.Dispose(); m_left_rail = null;
            m_right_rail.Dispose(); m_right_rail = null;

            m_guard_rail_texture_name = null;
            m_guard_rail_normal_name = null;

            // The declaration is static and shared by every track, so it is not disposed here.

            base.Dispose(disposing);
        }

        #endregion
    }
}
