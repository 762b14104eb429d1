using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using EvSharedStruct;

namespace Calvovio.EvGameEntity
{
    /// <summary>
    /// A placed spot of the world file (EvStartingBlockSettings) that the games look up by type
    /// and ID: where a runner starts, a podium step, a pin, a player's waiting spot.
    /// Like EvTurboObject, its world matrix is rebuilt every update from the stored yaw, pitch,
    /// roll and scale, keeping the translation. A visible block shows a model.
    /// </summary>
    public class EvStartingBlock : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        #region Static Fields

        /// <summary>
        /// Model shown for a block that is not hidden.
        /// </summary>
        public static readonly string MODEL_NAME = @"world_commun\starting_block";

        private const float BOUNDING_SPHERE_RADIUS = 1.0f;

        #endregion

        #region Fields

        private EvModel m_model;
        private EvEngine m_engine;
        private Matrix m_world = Matrix.Identity;

        private float m_yaw;
        private float m_pitch;
        private float m_roll;
        private float m_scale = 1;

        #endregion

        #region Properties

        public EvStartingBlockSettings.EvStartingEntityBlockID BlockID { get; set; }

        public EvStartingBlockSettings.EvStartingBlockType BlockType { get; set; }

        public Vector3 Position
        {
            get { return m_world.Translation; }
            set { m_world.Translation = value; }
        }

        public BoundingSphere BoundingSphere
        {
            get
            {
                return m_model != null ? m_model.BoundingSphere : new BoundingSphere(m_world.Translation, BOUNDING_SPHERE_RADIUS);
            }
        }

        /// <summary>
        /// Setting it decomposes the matrix into the stored angles and a uniform scale, as
        /// EvTurboObject does.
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
                Quaternion rotation;
                Vector3 translation, scale;
                m_world.Decompose(out scale, out rotation, out translation);

                Vector3 euler = EvMathHelper.QuaternionToEuler(rotation);

                m_yaw = euler.Y;
                m_pitch = euler.X;
                m_roll = euler.Z;

                m_scale = (scale.X + scale.Y + scale.Z) / 3;
                UpdateWorld();
            }
        }

        /// <summary>
        /// Exposed in degrees and stored in radians.
        /// </summary>
        public float Yaw
        {
            get { return MathHelper.ToDegrees(m_yaw); }
            set { m_yaw = MathHelper.ToRadians(value); }
        }

        public float Pitch
        {
            get { return MathHelper.ToDegrees(m_pitch); }
            set { m_pitch = MathHelper.ToRadians(value); }
        }

        public float Roll
        {
            get { return MathHelper.ToDegrees(m_roll); }
            set { m_roll = MathHelper.ToRadians(value); }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// a_create_model false makes a hidden block, with no model.
        /// </summary>
        public EvStartingBlock(EvEngine an_engine, ContentManager a_content, bool a_loaded_from_editor, bool a_create_model)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
            if (a_create_model)
            {
                m_model = an_engine.CreateModel(MODEL_NAME, a_content, false);
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime a_game_time)
        {
            UpdateWorld();
            base.Update(a_game_time);
        }

        /// <summary>
        /// Rebuilds the world matrix from scale, yaw, pitch and roll, keeping the translation, and
        /// moves the model with it.
        /// </summary>
        private void UpdateWorld()
        {
            Vector3 position = m_world.Translation;
            m_world = Matrix.CreateScale(m_scale) * Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            m_world.Translation = position;
            if (m_model != null)
            {
                m_model.World = m_world;
            }
        }

        /// <summary>
        /// The model is drawn with the world's models.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }

        #endregion
    }
}
