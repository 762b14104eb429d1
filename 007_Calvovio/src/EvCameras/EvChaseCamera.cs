/*
 * Moves a camera toward a point held at CameraOffset in the target's local frame through a damped
 * spring, so it trails the target instead of snapping to it. Each UpdateInternals call runs in a
 * fixed order: refresh the aim point (or ease it in after InterpolateFrom), recompute the desired
 * spot, then integrate velocity and position for the frame. Update runs that step before it builds
 * the look-at view, its inverse and the frustum, so all three use the new position.
 */
using System;
using Microsoft.Xna.Framework;

namespace Calvovio.EvCameras
{
    class EvChaseCamera : EvBaseCamera
    {
        #region Fields

        Vector3 m_desired_position;
        /// <summary>
        /// Divided by mass 20, damping takes 30 × velocity × dt off the velocity each step; at dt =
        /// 1/60 that is half the velocity per frame, before the Stiffness pull is added.
        /// </summary>
        float m_damping = 600.0f;
        float mass = 20.0f;
        Vector3 m_velocity;

        bool m_interpolate_target;
        Vector3 m_target_starting_position;
        float m_interpolation_duration;
        float m_elapsed_time;

        #endregion

        #region Public Methods
        /// <summary>
        /// Starts an eased move of the aim point from a_starting_position to the target over
        /// a_duration seconds, with the elapsed clock reset to zero.
        /// </summary>
        public void InterpolateFrom(Vector3 a_starting_position, float a_duration)
        {
            m_target_starting_position = a_starting_position;
            m_interpolation_duration = a_duration;
            m_interpolate_target = true;
            m_elapsed_time = 0.0f;

            m_desired_position = m_position;
        }

        #endregion

        #region EvBaseCamera Overriding

        public override float Pitch
        {
            set
            {
                base.Pitch = value;
            }
            get {
                // Angle in radians, from 0 to π, between the view's forward axis and world
                // forward, taken as the arc cosine of their dot product.
                return (float) Math.Acos(Vector3.Dot(m_view_matrix.Forward, Vector3.Forward));
            }
        }

        public override void Update(GameTime a_game_timer, PlayerIndex a_player_index)
        {
            UpdateInternals(a_game_timer);

            m_view_matrix = Matrix.CreateLookAt(m_position, m_target_position, m_up_vector);
            m_inv_view_matrix = Matrix.Invert(m_view_matrix);
            Frustrum = new BoundingFrustum(m_view_matrix * EvEngine.ProjectionMatrix);
        }

        public override void UpdateInternals(GameTime a_game_time)
        {
            float dt = (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (Target != null)
            {
                UpdateTargetPosition(a_game_time);
            }
            UpdatePositions(a_game_time);

            Vector3 displacement = m_position - m_desired_position;

            // Hooke's law pull toward the desired spot plus a drag against the current velocity.
            Vector3 springAcceleration = -Stiffness * (displacement) -
                                          m_damping * m_velocity;

            Vector3 acceleration = springAcceleration / mass;

            // Velocity is updated before position, so the new velocity already moves the camera
            // this frame.
            m_velocity += acceleration * dt;

            m_position += m_velocity * dt;

            base.UpdateInternals(a_game_time);
        }

        private void UpdatePositions(GameTime a_game_time)
        {
            if (Target != null)
            {
                Matrix transform = Matrix.CreateTranslation(CameraOffset);
                // Translating by the offset and then by the target's world matrix turns the offset
                // with the target: offset (0, 5, 10) on a target at the origin turned 180° about Y
                // gives (0, 5, -10).
                transform = transform * Target.World;
                m_desired_position = transform.Translation;
            }
            else
            {
                Matrix transform = Matrix.CreateTranslation(m_target_position);
                // Without a target the offset is added to the last aim point with no rotation.
                m_desired_position = Vector3.Transform(CameraOffset, transform);
            }
        }

        public void UpdateTargetPosition(GameTime a_game_time)
        {
            if (!m_interpolate_target)
            {
                m_target_position = Target.Position;
                // The aim point is the target's local point (0, offset Y, 0), so it rises along
                // the target's own up axis and replaces the plain position read just above.
                Vector3 new_target_position = new Vector3(0.0f, CameraOffset.Y, 0.0f);
                new_target_position = Vector3.Transform(new_target_position, Target.World);
                m_target_position = new_target_position;
            }
            else
            {
                m_elapsed_time += (float)a_game_time.ElapsedGameTime.TotalSeconds;

                if (m_elapsed_time >= m_interpolation_duration)
                {
                    m_interpolate_target = false;
                    // Once the blend time is used up the aim snaps to the target's position; from
                    // the next frame the raised point is used again.
                    m_target_position = Target.Position;
                }
                else
                {
                    // The elapsed fraction of the duration is used as the blend amount, so the
                    // blend finishes when the duration ends.
                    m_target_position = Vector3.SmoothStep(m_target_starting_position, Target.Position, m_elapsed_time / m_interpolation_duration);
                }
            }
        }


        public override float Yaw
        {
            set
            {
                base.Yaw = value;
            }
            get
            {
                // Computed the same way as Pitch, so both return the same angle.
                return (float)Math.Acos(Vector3.Dot(m_view_matrix.Forward, Vector3.Forward));
            }
        }
        #endregion
    }
}
