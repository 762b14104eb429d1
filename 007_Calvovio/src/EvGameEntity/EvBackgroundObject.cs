using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using EvSharedStruct;

namespace Calvovio.EvGameEntity
{
    /// <summary>
    /// A background object can be only seen and scaled, rotated etc..
    /// it get no update at all
    /// </summary>
    public class EvBackgroundObject : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        /// <summary>
        /// Stays null only if construction fails; ModelName, BoundingSphere and Update all
        /// dereference it without a check.
        /// </summary>
        EvModel m_model = null;
        EvEngine m_engine;
        Matrix m_world = Matrix.Identity;
        #region propreties

        public string ModelName
        {
            get { return m_model.ModelName; }
        }

        public EvModel Model
        {
            get { return m_model; }
        }

        public BoundingSphere BoundingSphere
        {
            get { return m_model.BoundingSphere; }
        }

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

        /// <summary>
        /// Yaw, pitch and roll are kept in radians; the public Yaw, Pitch and Roll properties
        /// convert to and from degrees.
        /// </summary>
        private float m_yaw = 0;

        private float m_pitch = 0;

        private float m_roll = 0;

        private float m_scale = 1;

        /// <summary>
        /// This property is used to set both scale and rotation matrices (to prevent rounding error)
        /// </summary>
        public float Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        /// <summary>
        /// The world matrix is rebuilt from scale, yaw, pitch, roll and translation on every
        /// Update, so a value set here survives only through the fields derived from it.
        /// </summary>
        public Matrix World
        {
            get
            {
                return m_world;
            }
            set 
            {
                m_world = value;
                Quaternion rotate;
                Vector3 trans, scale;
                // Decompose splits the matrix into scale, rotation and translation so the Euler
                // fields can be refreshed and the next Update does not undo the new rotation.
                m_world.Decompose(out scale, out rotate, out trans);
                // normalize rotation quaternion;
                rotate.Normalize();
                // convert it back to euler angles
                Vector3 rotations  = EvMathHelper.QuaternionToEuler(rotate);
                m_yaw = rotations.Y;
                m_pitch = rotations.X;
                m_roll = rotations.Z;
                // A non-uniform scale collapses to its mean, e.g. (1, 2, 3) becomes 2, so after
                // the next Update the object scales evenly.
                m_scale = (scale.X + scale.Y + scale.Z)/3; // when setting world position , one cannot be to specific about scale.
            }
        }

        public float Yaw
        {
            get
            {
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
        #endregion

        public EvBackgroundObject(string a_model_name, ContentManager a_content, EvEngine an_engine, bool a_loaded_from_editor) : base(an_engine.Game)
        {
            m_engine = an_engine; // we will use this to access animations and stuff for others collision think
            m_model = an_engine.CreateModel(a_model_name, a_content, a_loaded_from_editor);
            m_scale = 1;
        }

        /// <summary>
        /// Runs even though the class summary says no update: it rebuilds the world matrix and
        /// pushes it to the model.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // create the scale rotation and translation matrices
            Vector3 position = m_world.Translation;
            // Order is scale, then rotation, then translation; the translation read above is put
            // back because CreateFromYawPitchRoll overwrites the whole matrix.
            Matrix scale;
            Matrix.CreateScale(m_scale, out scale);
            // create rotation
            Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll, out m_world);
            // Row-vector convention: scale * rotation applies the scale first, so the scale
            // happens in object space.
            Matrix.Multiply(ref scale, ref m_world, out m_world);
            // set translation back
            m_world.Translation = position;
            // set model world matrix (will get updated at drawing)
            m_model.World = m_world;
            base.Update(gameTime); // cannot be null there cause EvEditor will set this object at creation
        }

        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
            // this object should not draw itself.
        }

        #region IEvDrawableComponent Members

        void IEvDrawableComponent.Draw(GameTime a_game_time, int a_split_screen_index)
        {
            // this object should not draw itself. It will be added to a draw pass by the EvEnvironment class.
        }

        BoundingSphere IEvDrawableComponent.BoundingSphere
        {
            get { return m_model.BoundingSphere; }
        }

        Matrix IEvDrawableComponent.World
        {
            get { return m_model.World; }
        }

        #endregion
        public void ResetCounters()
        {
        }
    }
}
