/*
 * Holds a placeable plate model whose transform is kept as yaw, pitch, roll, a uniform scale and a
 * position. Setting World breaks the matrix back into these values, and the degree properties edit
 * them. Each Update rebuilds the world matrix from them and pushes it to the model, so any edit
 * takes effect only on the next Update.
 */
using Calvovio.EvHelpers;
using Calvovio.EvCameras;
using Calvovio.EvDebug;
using Calvovio.EvGraphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvInput;
using EvSharedStruct;

namespace Calvovio.EvGameEntity
{
    class EvTurboObject : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        #region Static Fields

        public static readonly string MODEL_NAME = @"world_commun\TURBO_plate";

        #endregion

        #region Fields

        private EvModel m_model;
        private EvEngine m_engine;
        /// <summary>
        /// Only the translation of this matrix survives Update; its rotation and scale are rebuilt
        /// from the fields below.
        /// </summary>
        private Matrix m_world = Matrix.Identity;

        /// <summary>
        /// Angles are stored in radians. The Yaw, Pitch and Roll properties convert to and from
        /// degrees, so setting Yaw to 90 stores about 1.5708.
        /// </summary>
        private float m_yaw;
        private float m_pitch;
        private float m_roll;
        private float m_scale;

        #endregion

        #region Properties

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
            get { return m_world.Translation; }
            set { m_world.Translation = value; }
        }

        public float Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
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
                Quaternion rotation;
                Vector3 translation, scale;
                m_world.Decompose(out scale, out rotation, out translation);

                // The X, Y and Z components of the Euler vector are taken as pitch, yaw and roll
                // respectively.
                Vector3 euler = EvMathHelper.QuaternionToEuler(rotation);

                m_yaw = euler.Y;
                m_pitch = euler.X;
                m_roll = euler.Z;

                // Non-uniform scale is averaged into one value: a scale of (1, 2, 3) becomes 2,
                // and the next Update applies 2 on every axis.
                m_scale = (scale.X + scale.Y + scale.Z) / 3;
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

        #region Initialization

        public EvTurboObject(ContentManager a_content, EvEngine an_engine)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
            
            m_model = an_engine.CreateModel(MODEL_NAME, a_content, false);
            // Scale starts at 1 because its default of 0 would shrink the model to nothing in
            // Update.
            m_scale = 1;
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            Vector3 position = m_world.Translation;
            Matrix scale;

            Matrix.CreateScale(m_scale, out scale);

            // Scale is multiplied before rotation, so the model is scaled in its own space and
            // then turned. The saved position is written back last because CreateFromYawPitchRoll
            // overwrote the translation with zero.
            Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll, out m_world);

            Matrix.Multiply(ref scale, ref m_world, out m_world);

            m_world.Translation = position;

            m_model.World = m_world;

            base.Update(gameTime);
        }
        #endregion

        #region Methods


        #endregion
        #region IEvDrawableComponent Members

        /// <summary>
        /// Both interface members have empty bodies here.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
            
        }

        public void ResetCounters()
        {
            
        }

        #endregion
    }
}
