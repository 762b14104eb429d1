/*
 * Wraps an engine-created model as a game component whose placement is a world matrix plus
 * separate yaw, pitch, roll and scale values. The angle and scale setters only store values.
 * Update rebuilds the world matrix from them each frame, keeps its translation, and hands the
 * result to the model. Setting World goes the other way, decomposing the matrix back into angles
 * and an averaged scale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using EvSharedStruct;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;

namespace Calvovio.EvGameEntity
{
    public class EvHeightMapObject : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        EvModel m_model;
        EvEngine m_engine;
        /// <summary>
        /// Only the translation part survives Update; the rotation and scale parts are rebuilt from
        /// the fields below.
        /// </summary>
        Matrix m_world = Matrix.Identity;
        /// <summary>
        /// Stored in radians; the Yaw, Pitch and Roll properties convert to and from degrees.
        /// </summary>
        float m_yaw, m_pitch, m_roll;
        float m_scale;

        public String ModelName
        {
            get { return m_model.ModelName; }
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
            get { return m_model.BoundingSphere; }
        }

        public EvHeightMapObject(string a_model_name, ContentManager a_content, EvEngine an_engine, bool a_loaded_from_editor)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
            m_model = an_engine.CreateModel(a_model_name, a_content, a_loaded_from_editor);
            // Starts at 1 because a scale of 0 would collapse the model to a point on the first
            // Update.
            m_scale = 1;
        }
        /// <summary>
        /// Writes straight into the matrix translation, which Update saves and restores, so
        /// position persists across frames.
        /// </summary>
        [ContentSerializerIgnoreAttribute]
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
            get { return m_world; }
            set
            {
                m_world = value;
                Quaternion iq;
                Vector3 ip, i_scale;
                m_world.Decompose(out i_scale, out iq, out ip);
                Vector3 ia = EvMathHelper.QuaternionToEuler(iq);
                m_yaw = ia.Y;
                m_pitch = ia.X;
                m_roll = ia.Z;
                // Non-uniform scale collapses to its mean: (1, 2, 3) becomes 2, and the next
                // Update applies a uniform scale of 2.
                m_scale = ((float)i_scale.X + (float)i_scale.Y + (float)i_scale.Z) / 3;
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

        public override void Update(GameTime gameTime)
        {
            Vector3 ipos = m_world.Translation;
            Matrix iscale;
            Matrix.CreateScale(m_scale, out iscale);
            Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll, out m_world);
            // Scale comes before rotation. CreateFromYawPitchRoll reset the translation, so the
            // saved position is put back next.
            Matrix.Multiply(ref iscale, ref m_world, out m_world);
            m_world.Translation = ipos;
            m_model.World = m_world;
            base.Update(gameTime);
        }

        /// <summary>
        /// The height map's model is drawn with the world's models.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }

        public void ResetCounters()
        {
        }
    }
}
