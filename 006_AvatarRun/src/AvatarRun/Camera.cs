using System;
using Microsoft.Xna.Framework;

namespace AvatarRun
{
    /// <summary>
    /// A player's chase camera. MoveTo gives the place to reach each frame and Update eases
    /// Position toward it; the camera looks along +Z at the runner's plane (Z = 0), lowered by the
    /// height passed to MoveTo. A shake jitters the view by shakeAmount.
    /// </summary>
    public class Camera
    {
        #region Constants
        /// <summary>
        /// Largest easing speed, in fractions of the remaining distance per second.
        /// </summary>
        const float MaxCameraSpeed = 8.0f;

        /// <summary>
        /// Largest shake offset, in units, at shakeAmount 1.
        /// </summary>
        const float ShakeSize = 0.05f;
        #endregion

        #region Fields
        /// <summary>
        /// Easing speed. It grows back to its maximum after being set to 0, so a new run starts
        /// with a gentle move.
        /// </summary>
        public float cameraSpeed = MaxCameraSpeed;

        /// <summary>
        /// Shake strength: 0 is still, 1 is the full shake.
        /// </summary>
        public float shakeAmount;

        Vector3 m_position = Vector3.Zero;
        Vector3 m_moveTarget = Vector3.Zero;
        Vector3 m_target = Vector3.Zero;
        float m_up;
        bool m_following;
        Vector3 m_shake = Vector3.Zero;
        Random m_random = new Random();

        float m_fieldOfView = MathHelper.PiOver4;
        float m_aspectRatio = 16.0f / 9.0f;
        float m_nearPlane = 1.0f;
        float m_farPlane = 100.0f;
        #endregion

        #region Properties
        /// <summary>
        /// Where the camera is. Setting it does not change where it is moving to.
        /// </summary>
        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// The point looked at.
        /// </summary>
        public Vector3 Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public float AspectRatio
        {
            get { return m_aspectRatio; }
            set { m_aspectRatio = value; }
        }

        public float NearPlane
        {
            get { return m_nearPlane; }
            set { m_nearPlane = value; }
        }

        public float FarPlane
        {
            get { return m_farPlane; }
            set { m_farPlane = value; }
        }

        /// <summary>
        /// The unit vector from the camera toward its target.
        /// </summary>
        public Vector3 Direction
        {
            get
            {
                Vector3 l_direction = m_target - m_position;
                if (l_direction.LengthSquared() == 0)
                {
                    return Vector3.Forward;
                }
                return Vector3.Normalize(l_direction);
            }
        }

        public Vector3 Up
        {
            get { return Vector3.Up; }
        }

        public Matrix View
        {
            get { return Matrix.CreateLookAt(m_position + m_shake, m_target + m_shake, Vector3.Up); }
        }

        public Matrix Projection
        {
            get { return Matrix.CreatePerspectiveFieldOfView(m_fieldOfView, m_aspectRatio, m_nearPlane, m_farPlane); }
        }

        public BoundingFrustum Frustum
        {
            get { return new BoundingFrustum(View * Projection); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the place to ease to. The look target lies at the runner's plane, a_up below the
        /// camera.
        /// </summary>
        public void MoveTo(Vector3 a_position, float a_up)
        {
            m_moveTarget = a_position;
            m_up = a_up;
            m_following = true;
        }

        /// <summary>
        /// Ends the current move where the camera is now, so it does not ease in from an old place.
        /// </summary>
        public void forceFinishMove()
        {
            m_moveTarget = m_position;
            if (m_following)
            {
                m_target = new Vector3(m_position.X, m_position.Y - m_up, 0);
            }
        }

        /// <summary>
        /// Eases toward the MoveTo place and renews the shake.
        /// </summary>
        public void Update(GameTime a_gameTime)
        {
            float l_seconds = (float)a_gameTime.ElapsedGameTime.TotalSeconds;
            cameraSpeed = Math.Min(cameraSpeed + MaxCameraSpeed * l_seconds, MaxCameraSpeed);
            if (m_following)
            {
                m_position = Vector3.Lerp(m_position, m_moveTarget, Math.Min(cameraSpeed * l_seconds, 1.0f));
                m_target = new Vector3(m_position.X, m_position.Y - m_up, 0);
            }
            m_shake.X = ((float)m_random.NextDouble() * 2 - 1) * ShakeSize * shakeAmount;
            m_shake.Y = ((float)m_random.NextDouble() * 2 - 1) * ShakeSize * shakeAmount;
        }
        #endregion
    }
}
