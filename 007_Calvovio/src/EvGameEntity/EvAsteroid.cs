/*
 * Places a model-backed asteroid in the scene and lets the editor move, rotate and scale it.
 * Orientation and scale are kept as yaw, pitch, roll and scale fields, while position lives in the
 * translation of m_world. Update rebuilds m_world from those fields on every frame, keeping the
 * translation, and pushes the result to the model. Assigning World goes the other way: it
 * decomposes the matrix back into the fields, so the next Update reproduces it.
 */
#region input using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using EvSharedStruct;
#endregion input using

namespace Calvovio.EvGameEntity
{
    public class EvAsteroid : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        #region Attributs

        EvModel m_model;
        EvEngine m_engine;

        /// <summary>
        /// Starts as identity, so a new asteroid sits at the origin until Position or World is set.
        /// </summary>
        Matrix m_world = Matrix.Identity;

        float m_yaw;
        float m_pitch;
        float m_roll;

        float m_scale;
        #endregion Attributs

        #region Properties

        public string ModelName
        {
            get
            {
                return m_model.ModelName;
            }
        }

        public EvModel Model
        {
            get
            {
                return m_model;
            }
        }

        public BoundingSphere BoundingSphere
        {
            get
            {
                return m_model.BoundingSphere;
            }
        }

        /// <summary>
        /// Excluded from XNA content serialization; it reads and writes the translation of m_world
        /// directly.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector3 Position
        {
            get
            {
                return m_world.Translation;
            }
            set
            {
                m_world.Translation = value;
            }
        }

        public float Scale
        {
            get
            {
                return m_scale;
            }
            set
            {
                m_scale = value;
            }
        }

        public Matrix World
        {
            get
            {
                return m_world;
            }
            set
            {
                m_world = value;

                Quaternion q;
                Vector3 t, p;
                // Decompose puts the scale in p, the rotation in q and the translation in t. The
                // translation is already in m_world, so only the rotation and scale are copied
                // into fields.
                m_world.Decompose(out p, out q, out t);

                Vector3 rotate = EvMathHelper.QuaternionToEuler(q);

                m_yaw = rotate.Y;
                m_pitch = rotate.X;
                m_roll = rotate.Z;
                // Non-uniform scale is averaged: (1,2,3) becomes 2, so the next Update rebuilds a
                // uniformly scaled matrix.
                m_scale = (p.X + p.Y + p.Z) / 3;

            }
        }

        public float Yaw
        {
            get
            {
                // Yaw, Pitch and Roll are shown in degrees but stored in radians. Setting 90
                // stores about 1.571.
                return MathHelper.ToDegrees(m_yaw);
            }
            set
            {
                m_yaw = MathHelper.ToRadians(value);
            }
        }
 
        public float Pitch
        {
            get
            {
                return MathHelper.ToDegrees(m_pitch);
            }
            set
            {
                m_pitch = MathHelper.ToRadians(value);
            }
        }

        public float Roll
        {
            get
            {
                return MathHelper.ToDegrees(m_roll);
            }
            set
            {
                m_roll = MathHelper.ToRadians(value);
            }
        }

        #endregion Properties

        #region Constructors
        
        public EvAsteroid(string a_model_name, ContentManager a_content, EvEngine an_engine, bool a_loaded_from_editor)
            : base(an_engine.Game)
        {
            m_engine = an_engine;

            // Model creation is handed to the engine, along with the flag that says whether the
            // asteroid came from the editor.
            m_model = an_engine.CreateModel(a_model_name, a_content, a_loaded_from_editor);

            // Starts with unit scale, so Update leaves the model at its own size until Scale or
            // World is set.
            m_scale = 1;
        }

        #endregion Constructors

        #region Initialisation

        public override void Update(GameTime gameTime)
        {
            // The translation is saved because CreateFromYawPitchRoll overwrites m_world. The
            // result is scale × rotation, so scaling applies before rotation, and the saved
            // translation is then put back.
            Vector3 t_pos = m_world.Translation;
            Matrix scalling;
            Matrix.CreateScale(m_scale, out scalling);
            Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll, out m_world);
            Matrix.Multiply(ref scalling, ref m_world, out m_world);
            m_world.Translation = t_pos;

            m_model.World = m_world;
            base.Update(gameTime);
        }

        public IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            // Picking: the model's bounding sphere is moved by m_world and intersected with the
            // cursor ray. This returns the asteroid and the hit distance, or null on a miss.
            BoundingSphere temp_sphere = m_model.BoundingSphere.Transform(m_world);
            intersection_point = temp_sphere.Intersects(cursor_ray);

            if (intersection_point != null)
            {
                return this;
            }

            return null;
        }

        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Microsoft.Xna.Framework.Matrix a_camera_matrix, float a_scale)
        {
            return EvMiscEditorHelpers.SelectAxeOfSelectedItem(cursor_ray, this, a_scale);
        }

        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            // An axis other than X, Y or Z leaves a zero vector, so the asteroid does not move.
            // The step is mouse_move × MoveObjectInEditorSpeed.
            Vector3 axe = Vector3.Zero;
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.X: axe = Vector3.UnitX;
                    break;
                case EvSharedEnum.EvEditorAxe.Y: axe = Vector3.UnitY;
                    break;
                case EvSharedEnum.EvEditorAxe.Z: axe = Vector3.UnitZ;
                    break;
            }

            this.Position += axe * mouse_move * EvEngine.MoveObjectInEditorSpeed;
        }

        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            switch (an_axe)
            {
                // These adjust the yaw, pitch and roll fields, from which Update rebuilds the
                // matrix around the asteroid's own position.
                case EvSharedEnum.EvEditorAxe.X: m_yaw += mouse_move;
                    break;
                case EvSharedEnum.EvEditorAxe.Y: m_pitch += mouse_move;
                    break;
                case EvSharedEnum.EvEditorAxe.Z: m_roll += mouse_move;
                    break;
            }
        }

        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            // The engine removes the given item, and the same item is returned.
            m_engine.RemoveAsteroid(an_item_to_delete);
            return an_item_to_delete;
        }

        public IEvEditable Duplicate(Ray cursor_ray)
        {
            return null;
        }

        #endregion Initialisation

        #region IEvDrawableComponent Members

        public string Name
        {
            get { return ModelName; }
        }

        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {

        }

        public void ResetCounters()
        {
        }

        #endregion
    }

}
