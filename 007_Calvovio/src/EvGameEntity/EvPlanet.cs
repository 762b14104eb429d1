/*
 * Places a model in the world as a planet that the editor can select, move, rotate and delete.
 * Position lives in the world matrix's translation, while rotation is kept as yaw, pitch and roll
 * in radians with one uniform scale. Each Update rebuilds the matrix from those fields, keeps the
 * translation, and pushes the result to the model. Setting World goes the other way and decomposes
 * a matrix back into the fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;

using Calvovio.EvGraphics;
using Calvovio.EvHelpers;

namespace Calvovio.EvGameEntity
{
    internal class EvPlanet : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        private EvModel m_model;
        private EvEngine m_engine;

        /// <summary>
        /// Stored in radians; the Yaw, Pitch and Roll properties convert to and from degrees.
        /// </summary>
        float m_yaw;
        float m_pitch;
        float m_roll;
        float m_scale;

        /// <summary>
        /// Between updates only its translation is authoritative; Update overwrites its rotation
        /// and scale parts from the fields.
        /// </summary>
        Matrix m_world = Matrix.Identity;

        public string ModelName { get { return m_model.ModelName; } }
        public EvModel Model { get { return m_model; } }
        public BoundingSphere BoundingSphere { get { return m_model.BoundingSphere; } }

        public float Scale { get { return m_scale; } set { m_scale = value; } }
        public Matrix World
        {
            get { return m_world; }
            set
            {
                m_world = value;
                // Recover rotation, translation and scale from the world transformation
                Quaternion rotation;
                Vector3 translation, scale;
                m_world.Decompose(out scale, out rotation, out translation);
                Vector3 eulers = EvMathHelper.QuaternionToEuler(rotation);
                m_yaw = eulers.Y;
                m_pitch = eulers.X;
                m_roll = eulers.Z;
                // A non-uniform scale is averaged, so (1, 2, 3) becomes 2 and the next Update
                // rebuilds it as uniform.
                m_scale = (scale.X + scale.Y + scale.Z) / 3.0f;
            }
        }
        /// <summary>
        /// Setting Yaw to 90 stores about 1.571 radians.
        /// </summary>
        public float Yaw { get { return MathHelper.ToDegrees(m_yaw); } set { m_yaw = MathHelper.ToRadians(value); } }
        public float Pitch { get { return MathHelper.ToDegrees(m_pitch); } set { m_pitch = MathHelper.ToRadians(value); } }
        public float Roll { get { return MathHelper.ToDegrees(m_roll); } set { m_roll = MathHelper.ToRadians(value); } }

        public EvPlanet(string a_model_name, ContentManager a_content, EvEngine an_engine, bool a_loaded_from_editor)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
            m_model = an_engine.CreateModel(a_model_name, a_content, a_loaded_from_editor);
            m_scale = 1.0f;
        }

        public override void Update(GameTime gameTime)
        {
            // Saved because CreateFromYawPitchRoll overwrites the whole matrix, translation
            // included.
            Vector3 translation = m_world.Translation;

            Matrix scaleMatrix;
            Matrix.CreateScale(m_scale, out scaleMatrix);

            Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll, out m_world);

            // With XNA's row vectors, scale * rotation applies the scale first and the rotation
            // after it.
            Matrix.Multiply(ref scaleMatrix, ref m_world, out m_world);

            m_world.Translation = translation;

            // Position and Rotate changes reach the model only through this line, so they show
            // from the next Update on.
            m_model.World = m_world;

            base.Update(gameTime);
        }

        #region IEvEditable Membres

        public Vector3 Position
        {
            get { return m_world.Translation; }
            set { m_world.Translation = value; }
        }

        public IEvEditable SelectItem(Ray cursor_ray, out float? interection_point)
        {
            // The model's sphere is moved into world space first; the out value is the hit
            // distance along the ray, or null on a miss.
            BoundingSphere bounding_sphere = m_model.BoundingSphere.Transform(m_world);
            interection_point = bounding_sphere.Intersects(cursor_ray);
            if (interection_point.HasValue)
                return this;
            return null;
        }

        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            return EvMiscEditorHelpers.SelectAxeOfSelectedItem(cursor_ray, this, a_scale);
        }

        /// <summary>
        /// An axis outside X, Y and Z leaves the direction zero, so nothing moves; mouse_move 3 on
        /// X moves 3 × MoveObjectInEditorSpeed along X.
        /// </summary>
        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            Vector3 direction = Vector3.Zero;
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.X:
                    direction = Vector3.UnitX;
                    break;
                case EvSharedEnum.EvEditorAxe.Y:
                    direction = Vector3.UnitY;
                    break;
                case EvSharedEnum.EvEditorAxe.Z:
                    direction = Vector3.UnitZ;
                    break;
                default:
                    break;
            }
            Position += direction * mouse_move * EvEngine.MoveObjectInEditorSpeed;
        }

        /// <summary>
        /// Removes the item passed in, which need not be this planet, and returns it.
        /// </summary>
        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            m_engine.RemovePlanet(an_item_to_delete);
            return an_item_to_delete;
        }

        /// <summary>
        /// Always returns null, so the editor gets no copy of a planet.
        /// </summary>
        public IEvEditable Duplicate(Ray cursor_ray)
        {
            return null;
        }

        /// <summary>
        /// mouse_move is added to the radian fields as is, so a value of 1 turns by about 57
        /// degrees.
        /// </summary>
        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.X:
                    // These adjust the yaw, pitch and roll fields, from which Update rebuilds
                    // the matrix.
                    m_yaw += mouse_move;
                    break;
                case EvSharedEnum.EvEditorAxe.Y:
                    m_pitch += mouse_move;
                    break;
                case EvSharedEnum.EvEditorAxe.Z:
                    m_roll += mouse_move;
                    break;
                default:
                    break;
            }
        }

        public string Name
        {
            get { return m_model.ModelName; }
        }

        #endregion

        #region IEvDrawableComponent Membres

        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }

        public void ResetCounters()
        {
        }

        #endregion
    }
}
