using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

using System.Diagnostics;
using System;

namespace EvPipeline
{
    /// <summary>
    /// Custom model processor.
    /// </summary>
    [ContentProcessor(DisplayName = "Model - Calvovio model processor")]
    public class MainShaderModelProcessor : ModelProcessor
    {
        #region Private Attributes

        private bool m_has_normal_map;
        private bool m_has_ambient_map;

        #endregion

        #region Protected Attributes

        /// <summary>
        /// Set after the first scaling so that a second Process call on the same processor instance
        /// does not shrink the model again.
        /// </summary>
        protected bool m_has_been_scaled_down;

        #endregion

        #region Public Methods

        /// <summary>
        /// Scales the scene, adjusts mesh vertex channels from each material's textures, then hands
        /// off to the base model processor.
        /// </summary>
        public override ModelContent Process(NodeContent an_input, ContentProcessorContext a_context)
        {
            // A null input fails here, before any scene transform is applied.
            if (an_input == null)
                throw new ArgumentNullException("an_input");

            //need to scale down model if not scaled down
            ScaleInputDown(an_input);

            // Recurse over the scene, finding all the meshes to process.
            ProcessMeshes(an_input);

            // maintain chain
            Trace.WriteLine("MainShaderModelProcessor processing...");
            Trace.WriteLine("processing model : " + an_input.Name);
            // Runs after the mesh changes, so tangents added and normals removed above are what
            // end up in the built vertex buffers.
            ModelContent model_content = base.Process(an_input, a_context);
            Trace.WriteLine("model " + an_input.Name + " processed!");
            return model_content;
        }

        #endregion

        #region Methods / Protected

        /// <summary>
        /// Scale down to avoid pixel precision errors when rendering.
        /// </summary>
        /// <param name="an_input">Node content with the model.</param>
        protected void ScaleInputDown(NodeContent an_input)
        {
            // Only the first call scales; for example, a vertex at 100 units ends up at 1 unit
            // (100 × 0.01).
            if (!m_has_been_scaled_down)
            {
                MeshHelper.TransformScene(an_input, Matrix.CreateScale(.01f));
                m_has_been_scaled_down = true;
            }

        }

        /// <summary>
        /// Handle Materials. Nothing special beside the process ouput material name.
        /// </summary>
        /// <param name="a_material"></param>
        /// <param name="a_context"></param>
        /// <returns></returns>
        protected override MaterialContent ConvertMaterial(MaterialContent a_material, ContentProcessorContext a_context)
        {
            Trace.WriteLine("Converting material");
            // Each material is routed to the processor named MainShaderMaterialProcessor instead
            // of the default one.
            MaterialContent material = a_context.Convert<MaterialContent, MaterialContent>(a_material, "MainShaderMaterialProcessor");
            Trace.WriteLine("material " + material.Name + " converted!");
            return material;
        }

        #endregion

        #region Methods / Private

        /// <summary>
        /// Walks the node tree depth first and optimizes every mesh for the vertex cache.
        /// </summary>
        private void ProcessMeshes(NodeContent a_node_content)
        {
            Trace.WriteLine(" Processing Node : " + a_node_content.Name);
            MeshContent mesh_content = a_node_content as MeshContent;

            // If this node is a mesh, set its name and other properties based
            // upon the information in the mesh.
            if (mesh_content != null)
            {
                Trace.WriteLine("node " + a_node_content.Name + " is a mesh named " + mesh_content.Name);
                MeshHelper.OptimizeForCache(mesh_content);

                // The flags are reset for each geometry, so they are combined across the loop:
                // tangents are built when any geometry has a normal map, and normals are removed
                // only when every geometry has an ambient map.
                bool has_normal_map = false;
                bool has_ambient_map = true;
                foreach (GeometryContent geometry in mesh_content.Geometry)
                {
                    ProcessGeometry(geometry);
                    has_normal_map |= m_has_normal_map;
                    has_ambient_map &= m_has_ambient_map;
                }
                m_has_normal_map = has_normal_map;
                m_has_ambient_map = has_ambient_map;

                //relative normal map (bump map)
                if (m_has_normal_map)
                {
                    Trace.WriteLine("Mesh " + mesh_content.Name + " has normal map");

                    //calculate tangents automatically
                    MeshHelper.CalculateTangentFrames(mesh_content,
                                VertexChannelNames.TextureCoordinate(0),
                                VertexChannelNames.Tangent(0),
                                VertexChannelNames.Binormal(0));
                }
                #region Ambient

                else if (m_has_ambient_map)
                {
                    //remove normals from ambient mapped object because they arent used
                    //so to avoid sending geobuffer full of useless data we remove it from vertices channels

                    foreach (GeometryContent geometry in mesh_content.Geometry)
                    {
                        foreach (VertexChannel vertex_channel in geometry.Vertices.Channels)
                        {
                            Trace.WriteLine("mesh " + mesh_content.Name + "has ambient and vertex channel named : " + vertex_channel.Name);
                        }
                        // Removal runs inside the loop over geometries, after the channel
                        // enumeration has finished, so the collection is not changed while it is
                        // being enumerated.
                        geometry.Vertices.Channels.Remove(VertexChannelNames.Normal());
                    }

                    // This second pass only traces the channels that remain after the normals are
                    // removed.
                    foreach (GeometryContent geometry in mesh_content.Geometry)
                    {
                        foreach (VertexChannel vertex_channel in geometry.Vertices.Channels)
                        {
                            Trace.WriteLine("second pass mesh " + mesh_content.Name + "has ambient and vertex channel named : " + vertex_channel.Name);
                        }
                    }
                }

                #endregion

            }
            // Recurse over the child nodes.
            foreach (NodeContent child in a_node_content.Children)
            {
                ProcessMeshes(child);
            }
            Trace.WriteLine("Node processed!");
        }

        /// <summary>
        /// Sets the normal map or ambient map flag from the texture keys "Bump0" and "Ambient0"; a
        /// key present with a null value counts as absent.
        /// </summary>
        private void ProcessGeometry(GeometryContent a_geometry)
        {
            m_has_normal_map  = false;
            m_has_ambient_map = false;

            Trace.WriteLine("Processing geometry named : " + a_geometry.Name);
            MaterialContent material = a_geometry.Material;
            // A geometry without a material throws here.
            Trace.WriteLine("Material assigned with this geometry is " + a_geometry.Material.Name);

            //relative normal map (bump map)
            if (a_geometry.Material.Textures.ContainsKey("Bump0") &&
                a_geometry.Material.Textures["Bump0"] != null)
            {
                Trace.WriteLine("Material " + material.Name + " has normal!");
                m_has_normal_map = true;
                // Returning early means a geometry with both textures is treated only as normal
                // mapped.
                return;
            }
            #region Ambient
            else if (a_geometry.Material.Textures.ContainsKey("Ambient0") &&
                     a_geometry.Material.Textures["Ambient0"] != null)
            {
                Trace.WriteLine("Material " + material.Name + " has ambient!");
                m_has_ambient_map = true;
            }
            #endregion
        }

        #endregion

    }
}
