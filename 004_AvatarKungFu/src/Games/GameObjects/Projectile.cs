/*
 * A pooled projectile that moves in a straight line each frame. It either spins by an angular
 * quaternion or takes a fixed rotation, and it tracks a capsule from its previous to its current
 * position for swept hit tests. Initialize must run before Update or Kill, because it supplies the
 * model. The lifetime counts down. A boomerang, when its time runs out, reverses its speed and
 * gets a fresh 2.27 s once, then expires normally. Kill hides the model and makes IsAlive false.
 */
#define DEBUG

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using Calvovio.EvMemory;
using Calvovio.EvDebug;

namespace AvatarKungFu.Games.GameObjects
{
    class Projectile
    {
        public bool IsAlive
        {
            get
            {
                // A boomerang counts as alive whatever its remaining time, until it turns or is
                // killed.
                return (m_is_boomerang || (m_life_duration > 0.0f));
            }
        }

        public bool IsGoingBack
        {
            get
            {
                // This is true for any non-boomerang projectile with time left, which includes a
                // boomerang after it has turned.
                return (!m_is_boomerang && (m_life_duration > 0.0f));
            }
        }

        public EvCapsule MoveCapsule
        {
            get
            {
                return m_move_capsule;
            }
        }

        public float DamagesDone
        {
            get
            {
                return m_damages_done;
            }
        }

        public const int DAMAGES = 20;

        public const float BOOMERANG_LIFE_DURATION = 2.27f;

        private Quaternion m_intial_rotation;
        private Quaternion m_final_rotation;

        private float m_life_duration;
        private EvModel m_model;
        private EvCapsule m_move_capsule;
        private Vector3 m_previous_position;
        private float m_radius;

        private Vector3 m_speed;
        private bool m_is_boomerang;
        private float m_damages_done;
        private Quaternion m_angular_speed;

        public Projectile()
        {

        }

        public void Initialize(
            EvModel a_model,
            Vector3 a_speed,
            Vector3 a_position,
            float a_life_duration,
            Quaternion a_final_rotation,
            float a_radius,
            bool a_is_boomerang,
            float a_damages_done,
            Quaternion a_angular_speed)
        {
            m_model = a_model;
            m_model.Visible = true;
            Vector3 lposition, lscale;
            // The capsule starts from the translation in the model's current World matrix, while
            // m_previous_position takes a_position.
            m_model.World.Decompose(out lscale, out m_intial_rotation, out lposition);

            m_speed = a_speed;
            m_previous_position = a_position;
            m_life_duration = a_life_duration;
            m_final_rotation = a_final_rotation;
            m_radius = a_radius;

            // The initial capsule runs a_radius units along +Z from the model's position.
            m_move_capsule = new EvCapsule(lposition, lposition + Vector3.UnitZ * a_radius, m_radius);
            m_is_boomerang = a_is_boomerang;
            m_damages_done = a_damages_done;
            m_angular_speed = a_angular_speed;
        }

        public void Kill()
        {
            // A negative lifetime with the boomerang flag cleared makes IsAlive false.
            m_life_duration = -1.0f;
            m_model.Visible = false;
            m_is_boomerang = false;
        }

        public void Update(GameTime a_game_time)
        {
            m_previous_position = m_model.Position;
            m_life_duration -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            
            // A non-identity angular speed is multiplied onto the world matrix once per Update and
            // is not scaled by elapsed time. Otherwise the world becomes the bare final rotation,
            // which has no translation; the position is then set on the next line from the value
            // saved above.
            if (m_angular_speed != Quaternion.Identity)
                m_model.World = m_model.World * Matrix.CreateFromQuaternion(m_angular_speed);
            else
                m_model.World = Matrix.CreateFromQuaternion(m_final_rotation);

            // The position advances by elapsed seconds times speed. For example, speed (0, 0, 5)
            // over 0.016 s moves it 0.08 along Z.
            m_model.Position = m_previous_position + (float)a_game_time.ElapsedGameTime.TotalSeconds * m_speed;

            // The capsule covers the whole step taken this frame, so a fast projectile cannot skip
            // past the hero between frames.
            m_move_capsule.P1 = m_previous_position;
            m_move_capsule.P2 = m_model.Position;

            // For example, a boomerang with 1.0 s of life turns after a little over 1 s: it gets
            // 2.27 s, its speed is reversed and it is no longer a boomerang, so it dies when that
            // time runs out.
            if ((m_life_duration < 0.0f) && m_is_boomerang)
            {
                m_life_duration = BOOMERANG_LIFE_DURATION;
                m_is_boomerang = false;
                m_speed = -m_speed;
            }
        }

        [Conditional("DEBUG")]
        private void DebugDrawMoveCapsule()
        {
            if (EvDebugOptions.GetOption("Render.DebugDrawProjectiles") == false)
                return;
        }
    }
}
