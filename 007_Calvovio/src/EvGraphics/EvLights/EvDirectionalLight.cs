/*
 * Holds a scene's directional light and hemispheric ambient colours, and lets the editor pick,
 * move and turn the light. Direction and editor position share one world matrix: the direction is
 * its Forward vector and the position its translation. LightDirection, World and Rotate keep the
 * two in step. The constructor and every direction change also push the direction to the engine's
 * LensFlareDirection. The component itself draws nothing.
 */
using System;
using Microsoft.Xna.Framework;

using Calvovio.EvDebug;
using Calvovio;


using Graphics = Microsoft.Xna.Framework.Graphics;

using EvSharedEnum = EvSharedStruct.EvSharedEnum;
using EvSharedPacket = EvSharedStruct.EvSharedPacket;

namespace Calvovio.EvGraphics.EvLights
{
    /// <summary>
    /// A directional light of the scene, editable in the editor.
    /// </summary>
    class EvDirectionalLight : DrawableGameComponent, EvSharedStruct.IEvEditable, IEvDrawableComponent
    {
        EvEngine m_engine;

        /// <summary>
        /// Starts as identity, whose Forward is -UnitZ and so matches the default
        /// m_directional_direction. Its zero translation puts the pick sphere at the origin.
        /// </summary>
        Matrix m_world = Matrix.Identity;

        public Vector3 m_directional_color = new Vector3(0.98f, 1f, 0.686f);
        public Vector3 m_directional_direction = Vector3.Normalize(-Vector3.UnitZ);
        public Vector4 m_sky_color = new Vector4(.55f, .6f, .55f, 0f);
        public Vector4 m_ground_color = new Vector4(.35f, .45f, .45f, 0f);
        public Vector3 m_hemi_direction = Vector3.Down;

        public Vector3 m_avatar_ambient = (Vector3.One / 2);

        internal EvDirectionalLight(EvEngine an_engine)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
            // Seeds the lens flare with the default direction so it is set before any setter runs.
            m_engine.LensFlareDirection = m_directional_direction;
        }

        public Vector3 Position
        {
            // Only the world matrix and the pick sphere use this translation; nothing in this
            // class feeds it into the lighting values.
            get { return m_world.Translation; }
            set { m_world.Translation = value; }
        }

        private const float BOUNDING_SPHERE_RADIUS = 10.0f;
        public Vector3 AmbientColor
        {
            get { return m_avatar_ambient; }
            set { m_avatar_ambient = value; }
        }

        public Vector3 DirectionalColor
        {
            get { return m_directional_color; }
            set { m_directional_color = value; }
        }

        public Vector3 LightDirection
        {
            get { return m_directional_direction; }
            set
            {

                // The direction is normalized before the world is rebuilt, so Forward has unit
                // length. Position is read before m_world is replaced, so the translation
                // survives. Vector3.Up is the reference up vector, so any roll in the old matrix
                // is dropped.
                m_directional_direction = value;
                m_directional_direction.Normalize();
                m_world = Matrix.CreateWorld(Position, m_directional_direction, Vector3.Up);

                m_engine.LensFlareDirection = value;
            }
        }

        public Vector4 SkyColor
        {
            get { return m_sky_color; }
            set { m_sky_color = value; }
        }

        public Vector4 GroundColor
        {
            get { return m_ground_color; }
            set { m_ground_color = value; }
        }

        public Vector3 HemiDirection
        {
            get { return m_hemi_direction; }
            set { m_hemi_direction = value; }
        }

        #region IE Editable implementation

        
        private const string DIRECTIONAL_LIGHT_NAME = "Directional";
        private const float DIR_LIGTH_MODEL_LENGTH = 10.0f;

        /// <summary>
        /// Hits when the ray crosses the 10-unit sphere around the position. intersection_point
        /// receives XNA's distance along the ray, or null on a miss, in which case the method also
        /// returns null.
        /// </summary>
        public EvSharedStruct.IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            BoundingSphere my_bounding_sphere = BoundingSphere;
            intersection_point = my_bounding_sphere.Intersects(cursor_ray);

            if (intersection_point != null)
                return this;
            return null;
        }

        public string Name
        {
            get
            {
                return DIRECTIONAL_LIGHT_NAME;
            }
        }

        /// <summary>
        /// Ignores the camera matrix and hands axis picking to the shared helper, with the light
        /// itself and the gizmo scale.
        /// </summary>
        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            return EvSharedStruct.EvMiscEditorHelpers.SelectAxeOfSelectedItem(cursor_ray, this, a_scale);
        }

        /// <summary>
        /// The light cannot be deleted or duplicated from the editor; this method and Duplicate
        /// both return null and leave the light unchanged.
        /// </summary>
        public EvSharedStruct.IEvEditable DeleteSelectedTrackPoint(EvSharedStruct.IEvEditable an_item_to_delete)
        {           
            return null;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugMsgBoxCantDelete(string a_msg)
        {
        }

        /// <summary>
        /// Slides the pick position along one world axis; any other axis value leaves which_axe at
        /// zero, so nothing moves. Example: axis Y with mouse_move 3 adds 3 times
        /// MoveObjectInEditorSpeed to Position.Y. The direction is left unchanged.
        /// </summary>
        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            Vector3 which_axe = Vector3.Zero;
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.X:
                    which_axe = Vector3.UnitX;
                    break;
                case EvSharedEnum.EvEditorAxe.Y:
                    which_axe = Vector3.UnitY;
                    break;
                case EvSharedEnum.EvEditorAxe.Z:
                    which_axe = Vector3.UnitZ;
                    break;
                default:
                    break;
            }

            this.Position += which_axe * mouse_move * EvEngine.MoveObjectInEditorSpeed;
        }

        public EvSharedStruct.IEvEditable Duplicate(Ray cursor_ray)
        {
            return null;
        }

        /// <summary>
        /// The translation is cleared first so the rotation turns the matrix in place instead of
        /// swinging the position around the origin. The translation is then restored. Editor X maps
        /// to yaw, Y to pitch, and Z does nothing. Assigning LightDirection afterwards
        /// renormalizes, rebuilds the matrix with Up as reference and updates the lens flare.
        /// </summary>
        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            Vector3 temp_store = m_world.Translation;
            m_world.Translation = Vector3.Zero;
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.X:
                    m_world *= Matrix.CreateFromYawPitchRoll(mouse_move, 0, 0);
                    break;
                case EvSharedEnum.EvEditorAxe.Y:
                    m_world *= Matrix.CreateFromYawPitchRoll(0, mouse_move, 0);
                    break;
                case EvSharedEnum.EvEditorAxe.Z:
                    break;
                default:
                    break;
            }
            m_world.Translation = temp_store;

            LightDirection = m_world.Forward;
        }

        public BoundingSphere BoundingSphere
        {
            get
            {
                // A new sphere is built on each call, so it follows the latest translation.
                return new BoundingSphere( m_world.Translation , BOUNDING_SPHERE_RADIUS);
            }
        }

        public Matrix World
        {
            get
            {
                return m_world;
            }
            // Takes Forward as the new direction without normalizing it, so a scaled matrix gives
            // a scaled direction. The lens flare follows.
            set
            {
                m_world = value;
                m_directional_direction = m_world.Forward;

                m_engine.LensFlareDirection = m_directional_direction;
            }
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        
        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugDrawLights()
        {
            if (!EvDebugOptions.GetOption("Render.ShowLights"))
                return;

        }

        /// <summary>
        /// Nothing is drawn for the light itself.
        /// </summary>
        public void Draw(GameTime a_game_time , int a_split_screen_index) { }

        /// <summary>
        /// Yaw, Pitch and Roll throw on both get and set; turn the light through Rotate,
        /// LightDirection or World instead.
        /// </summary>
        public float Yaw
        {
            get
            {
                throw new NotSupportedException();                
            }
            set
            {
                throw new NotSupportedException();                
            }
        }
        public float Pitch
        {
            get
            {
                throw new NotSupportedException();                
            }
            set
            {
                throw new NotSupportedException();                
            }
        }
        public float Roll
        {
            get
            {
                throw new NotSupportedException();                
            }
            set
            {
                throw new NotSupportedException();                
            }
        }
        public void ResetCounters()
        {
        }
    }
}
