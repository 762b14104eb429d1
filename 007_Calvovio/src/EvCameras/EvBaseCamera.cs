/*
 * A camera keeps a view and projection matrix, a position, a target point, pitch and yaw, and a
 * damped shake that all derived cameras share. Each frame, Update reads input if UpdateInput is
 * set, wraps yaw, and lets a derived camera place m_position and m_target_position in
 * UpdateInternals. It then builds the view from moving averages of those two points, kept in ring
 * buffers by FilterPosition and FilterTargetPosition. UpdateCameraShake is separate and edits the
 * view matrix that Update has just built, so it has to run after Update in the same frame.
 */
#region #using directives

using System;
using System.Diagnostics;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Microsoft.Xna.Framework;

#endregion

namespace Calvovio.EvCameras
{
    /// <summary>
    /// The base for any camera implementation.
    /// </summary>
    public class EvBaseCamera
    {
        // Booleans
        private bool m_update_input = true;
        // End of Booleans

        // View and Projection Matrices
        protected Matrix m_view_matrix;

        /// <summary>
        /// The inverse of the view, which is the camera's world transform. It is recomputed
        /// wherever m_view_matrix changes: in Initialize, Update and UpdateCameraShake.
        /// </summary>
        protected Matrix m_inv_view_matrix;

        /// <summary>
        /// Built only in Initialize. The frustum in Update uses EvEngine.ProjectionMatrix instead.
        /// </summary>
        protected Matrix m_projection_matrix;
        // End of View and Projection

        // Perspective
        private float m_field_of_view;
        
        protected float m_aspect_ratio;

        protected float m_near_clip_plane;

        protected float m_far_clip_plane;
        // End of Perspective

        // Positions
        protected Vector3 m_position = new Vector3(0.0f, 0.0f, 15.0f);

        /// <summary>
        /// With the default position (0, 0, 15), Initialize looks down -Z at the origin and sets
        /// the distance to 15.
        /// </summary>
        protected Vector3 m_target_position = Vector3.Zero;

        protected Vector3 m_up_vector = Vector3.Up;

        // LookAt properties.
        private EvAvatar m_avatar_target;

        /// <summary>
        /// Pitch and yaw are stored in radians. The Pitch and Yaw properties convert to and from
        /// degrees.
        /// </summary>
        protected float m_pitch;

        protected float m_yaw;

        /// <summary>
        /// These are ±89 degrees. They can be changed through MinPitch and MaxPitch, which have no
        /// getters.
        /// </summary>
        private float m_min_pitch = -MathHelper.ToRadians(89.0f);

        private float m_max_pitch = MathHelper.ToRadians(89.0f);

        /// <summary>
        /// EvLockCamera clamps this to [m_min_distance, m_max_distance] before it uses it as the
        /// orbit radius.
        /// </summary>
        protected float m_distance_to_target = 10.0f;

        protected float m_min_distance = 1.0f;

        protected float m_max_distance = 100000.0f;

        /// <summary>
        /// EvLockCamera adds this to the camera position. EvFPSCamera uses it as a local offset, in
        /// the target's space, for the look point.
        /// </summary>
        private Vector3 m_target_shift = new Vector3(0.0f, 0.0f, 1.0f);

        /// <summary>
        /// The offset from the target to the camera that EvFPSCamera uses. SmoothMove replaces it.
        /// </summary>
        protected Vector3 m_camera_offset = new Vector3(0.0f, 6.0f, 15.0f);
        // End of Positions

        // Springs
        private float m_stiffness = 10000.0f;
        // End of Springs

        // Shake Properties
        private static float m_camera_shake_total_time_elapsed = 1000.0f;

        /// <summary>
        /// The shake fields are static, so one shake is shared by every camera instance. The
        /// elapsed time starts at 1000, above the default duration of 2, so nothing shakes until
        /// StartCameraShake resets it to 0.
        /// </summary>
        private static float m_camera_shake_duration = 2.0f;

        private static float m_camera_shake_pulse = 100.0f;

        private static float m_camera_shake_deadening = 0.01f;

        private static float m_camera_shake_amplitude = 1.0f;

        /// <summary>
        /// A bitmask of SHAKE_ON_* flags. 0 moves no axis.
        /// </summary>
        private static byte m_camera_shake_axis = 0;

        /// <summary>
        /// The flags are distinct bits, so they combine with OR. For example, SHAKE_ON_X |
        /// SHAKE_ON_Z is 5.
        /// </summary>
        public const byte SHAKE_ON_X = 1;

        public const byte SHAKE_ON_Y = 2;

        public const byte SHAKE_ON_Z = 4;

        /// <summary>
        /// Belongs to each instance and records whether this camera left the pad vibrating, so the
        /// stop call is sent once when the shake ends.
        /// </summary>
        private bool m_shake_vibration_stopped = true;
        // End of Shake Properties

        // Filters
        public const int FILTER_SIZE = 77;

        /// <summary>
        /// This is 1/60 second. The filters treat a frame within 0.001 s of it as exactly one
        /// frame.
        /// </summary>
        private const float FRAME_TIME = 0.016666668f;
        // End of Filters

        private BoundingFrustum m_frustrum = new BoundingFrustum(Matrix.Identity);

        public float AspectRatio
        {
            get
            {
                return m_aspect_ratio;
            }
        }

        /// <summary>
        /// Setting an avatar clears the model target, and setting Target clears the avatar, so at
        /// most one is set at a time.
        /// </summary>
        /// <summary>
        /// Set for a camera placed by position and target: the offset-on-model camera then keeps
        /// the position it is given.
        /// </summary>
        internal bool FixedPosition { get; set; }

        public EvAvatar AvatarTarget
        {
            get
            {
                return m_avatar_target;
            }
            set
            {
                m_avatar_target = value;
                m_target = null;
            }
        }

        /// <summary>
        /// A get accessor to the protected CameraManager
        /// </summary>
        protected EvCameraManager CameraManager
        {
            get 
            { 
                return m_camera_manager; 
            }
        }

        /// <summary>
        /// There is no clamping here. A value outside the limits is clamped by
        /// EvLockCamera.UpdateInternals.
        /// </summary>
        public float DistanceToTarget
        {
            get
            {
                return m_distance_to_target;
            }
            set
            {
                m_distance_to_target = value;
            }
        }

        /// <summary>
        /// The forward direction of the inverse view, which is the camera's facing direction in
        /// world space.
        /// </summary>
        public Vector3 Forward
        {
            get
            {
                return m_inv_view_matrix.Forward;
            }
        }

        public BoundingFrustum Frustrum
        {
            get
            {
                return m_frustrum;
            }
            protected set
            {
                m_frustrum = value;
            }
        }

        public Matrix InverseView
        {
            get
            {
                return m_inv_view_matrix;
            }
        }

        public float MinPitch
        {
            set
            {
                m_min_pitch = value;
            }
        }

        public float MinDistance
        {
            set
            {
                m_min_distance = value;
            }
        }

        public float MaxDistance
        {
            set 
            { 
                m_max_distance = value; 
            }
        }

        public float MaxPitch
        {
            set
            {
                m_max_pitch = value;
            }
        }

        /// <summary>
        /// The base setter discards the value. Only an override can use it.
        /// </summary>
        public virtual Matrix OffsetBase
        {
            set {}
        }

        /// <summary>
        /// In degrees
        /// </summary>
        public virtual float Pitch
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

        /// <summary>
        /// In degrees.
        /// </summary>
        public virtual float Yaw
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

        /// <summary>
        /// The Position of the Camera.
        /// </summary>
        public Vector3 Position
        {
            get 
            {
                return m_position;
            }
            set 
            {
                m_position = value; 
            }
        }

        private EvModel m_target;

        public EvModel Target
        {
            get 
            {
                return m_target; 
            }
            set
            {
                m_target = value;
                m_avatar_target = null;
            }
        }

        public Vector3 TargetShift
        {
            get
            {
                return m_target_shift;
            }
            set
            {
                m_target_shift = value;
            }
        }

        public Vector3 TargetPosition
        {
            get
            {
                return m_target_position;
            }
            set
            {
                m_target_position = value;
            }
        }

        public Vector3 CameraOffset
        {
            get
            {
                return m_camera_offset;
            }
            set
            {
                m_camera_offset = value;
            }
        }

        private bool m_is_moving = false;
        public bool IsMoving
        {
            get
            {
                return m_is_moving;
            }
            set
            {
                m_is_moving = value;
            }
        }

        public float Stiffness
        {
            get
            {
                return m_stiffness;
            }
            set
            {
                m_stiffness = value;
            }
        }

        /// <summary>
        /// The getter reads the current view matrix, but the setter writes m_up_vector. Only
        /// EvFPSCamera passes that to CreateLookAt, because the base Update always uses Vector3.Up,
        /// so a value set here may not be what is read back.
        /// </summary>
        public Vector3 Up
        {
            get
            {
                return m_view_matrix.Up;
            }
            set
            {
                m_up_vector = value;
            }
        }

        /// <summary>
        /// When false, Update skips UpdateCameraAccordingToInput but still runs UpdateInternals.
        /// </summary>
        public bool UpdateInput
        {
            set
            {
                m_update_input = value;
            }
        }

        public Matrix ViewMatrix
        {
            get
            {
                return m_view_matrix;
            }
            set
            {
                m_view_matrix = value;
            }
        }

        public Matrix ProjectionMatrix
        {
            get
            {
                return m_projection_matrix;
            }
        }

        private EvCameraManager m_camera_manager;

        public virtual void BeginState()
        {
        }

        /// <summary>
        /// Wraps yaw by at most one full turn per call. For example, 7 rad becomes about 0.717,
        /// while 14 rad only drops to about 7.72. Pitch is left unchanged here.
        /// </summary>
        public void ConstraintYawAndPitch()
        {
            m_yaw = m_yaw > (MathHelper.Pi * 2) ? m_yaw - (MathHelper.Pi * 2) : m_yaw;

            m_yaw = m_yaw < 0 ? m_yaw + (MathHelper.Pi * 2) : m_yaw;
        }

        internal virtual void Initialize(float a_field_of_view, float an_aspect_ratio, float a_near_clip_plane, float a_far_clip_plane, EvCameraManager a_camera_manager)
        {
            // Must be called before Update and UpdateCameraShake, which read the camera manager
            // through CurrentPlayerIndex and CameraManager.
            m_camera_manager = a_camera_manager;
            m_field_of_view = a_field_of_view;
            m_aspect_ratio = an_aspect_ratio;
            m_near_clip_plane = a_near_clip_plane;
            m_far_clip_plane = a_far_clip_plane;

            // Builds a first view from the field defaults, so the camera has valid matrices before
            // its first Update.
            m_view_matrix = Matrix.CreateLookAt(m_position, m_target_position, Vector3.Up);
            m_inv_view_matrix = Matrix.Invert(m_view_matrix);

            // With the defaults, this is the distance from (0, 0, 15) to the origin, which is 15.
            m_distance_to_target = Vector3.Distance(m_position, m_target_position);

            // The field of view is passed straight to CreatePerspectiveFieldOfView, which takes
            // radians.
            m_projection_matrix = Matrix.CreatePerspectiveFieldOfView(m_field_of_view, m_aspect_ratio, m_near_clip_plane, m_far_clip_plane);
        }

        /// <summary>
        /// Calling this method you get a shake on the camera.
        /// </summary>
        /// <param name="a_shake_axis_combination">The Axis of shake,type OR to mix.</param>
        public void StartCameraShake(float a_total_duration, float an_amplitude, float a_pulsation, float a_deadening, byte a_shake_axis_combination)
        {
            // Setting the elapsed time to 0 is what starts the shake. The pulsation needs to be at
            // least as large as the deadening, or the square root in UpdateCameraShake gets a
            // negative argument.
            m_camera_shake_duration = a_total_duration;

            m_camera_shake_total_time_elapsed = 0.0f;

            m_camera_shake_amplitude = an_amplitude;

            m_camera_shake_deadening = a_deadening;

            m_camera_shake_pulse = a_pulsation;

            m_camera_shake_axis = a_shake_axis_combination;
        }

        /******************************************************/
        /******************************************************/
        public virtual void Update(GameTime a_game_timer, PlayerIndex a_player_index)
        {
            // Order matters: input changes yaw, pitch and distance, yaw is wrapped, then
            // UpdateInternals turns them into positions before the view is built.
            if (m_update_input && a_game_timer != null)
            {
                UpdateCameraAccordingToInput(a_game_timer, a_player_index);
            }
            
            ConstraintYawAndPitch();
            
            UpdateInternals(a_game_timer);

            // The view is built from the 77-slot averages, not the raw points, so it trails the
            // real positions by the length of the buffer.
            m_view_matrix = Matrix.CreateLookAt(FilterPosition(m_position, a_game_timer),
                                                FilterTargetPosition(m_target_position, a_game_timer),
                                                Vector3.Up);
            m_inv_view_matrix = Matrix.Invert(m_view_matrix);
            // The frustum comes from the engine's view for this player and the engine's
            // projection, not from the matrices just built.
            m_frustrum.Matrix = EvEngine.GetViewMatrix((int)a_player_index) * EvEngine.ProjectionMatrix;
        }

        public void UpdateCameraShake(GameTime a_game_timer, bool a_vibrate_paddle)
        {
            // A shake lasts while the static elapsed time is below the duration. Each call adds
            // the frame time at the end, whether or not a shake is running.
            if (m_camera_shake_total_time_elapsed < m_camera_shake_duration)
            {
                // The damped angular frequency, sqrt(pulse² - deadening²). With the defaults of
                // 100 and 0.01 it is almost exactly 100 rad/s.
                float m_camera_deadening_time = (float)Math.Sqrt(m_camera_shake_pulse * m_camera_shake_pulse - m_camera_shake_deadening * m_camera_shake_deadening);

                // A damped sine, e^(-deadening·t)·sin(ω·t). It stays in [-1, 1] while the
                // deadening is 0 or more.
                float m_camera_y_current_movement = (float)Math.Exp(-m_camera_shake_deadening * m_camera_shake_total_time_elapsed) * (float)Math.Sin(m_camera_deadening_time * m_camera_shake_total_time_elapsed);

                float m_camera_shake_move = m_camera_y_current_movement * m_camera_shake_amplitude;

                if (a_vibrate_paddle)
                {
                    m_shake_vibration_stopped = false;

                    // Maps the [-1, 1] movement to a [0, 1] motor strength. For example, -1 gives
                    // 0, 0 gives 0.5 and 1 gives 1.
                    EvGamePadsManager.GetGamePad(m_camera_manager.CurrentPlayerIndex).SetVibration(m_camera_y_current_movement / 2 + 0.5f, m_camera_y_current_movement / 2 + 0.5f, 1.0f);
                }

                // Add a combination of bytes for let that test the axis
                if ((m_camera_shake_axis & SHAKE_ON_X) == SHAKE_ON_X)
                {
                    // M41, M42 and M43 are the view's translation row, so the shake moves the
                    // scene along camera-space axes without rotating it.
                    m_view_matrix.M41 += m_camera_shake_move;
                }

                if ((m_camera_shake_axis & SHAKE_ON_Y) == SHAKE_ON_Y)
                {
                    m_view_matrix.M42 += m_camera_shake_move;
                }

                if ((m_camera_shake_axis & SHAKE_ON_Z) == SHAKE_ON_Z)
                {
                    m_view_matrix.M43 += m_camera_shake_move;
                }

                // Keeps the inverse view in step with the shaken view, so Forward and InverseView
                // match it.
                m_inv_view_matrix = Matrix.Invert(m_view_matrix);
                m_frustrum.Matrix = EvEngine.GetViewMatrix((int)m_camera_manager.CurrentPlayerIndex) * EvEngine.ProjectionMatrix;
            }
            else
            {
                // Stops the pad once at the end of a shake that vibrated it.
                if (!m_shake_vibration_stopped)
                {
                    EvGamePadsManager.GetGamePad(m_camera_manager.CurrentPlayerIndex).SetVibration(0.0f, 0.0f, 0.0f);

                    m_shake_vibration_stopped = true;
                }

                // Prevent Overflow
                if (m_camera_shake_total_time_elapsed > 1000.0f)
                {
                    // Caps the idle counter at 1000 so it stops growing. The line after the cap
                    // adds one frame again, so it settles just above 1000, which is still above
                    // the duration of any shake.
                    m_camera_shake_total_time_elapsed = 1000.0f;
                }
            }

            m_camera_shake_total_time_elapsed += (float)a_game_timer.ElapsedGameTime.TotalSeconds;
        }

        /******************************************************/
        /******************************************************/
        protected virtual void UpdateCameraAccordingToInput(GameTime a_game_timer, PlayerIndex a_player_index) {}

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method are dropped from builds without DEBUG
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        protected virtual void UpdateTuneDebug(GameTime a_game_timer) {}

        /// <summary>
        /// $SI$
        /// </summary>
        public virtual void UpdateInternals(GameTime a_game_time) {}

        /// <summary>
        /// Trying to create a filter so that can move in a more smoothly way. Never
        /// demonstrated to be usefull in this type of camera.
        /// </summary>
        public Vector3[] m_filter_pos_array = new Vector3[FILTER_SIZE];

        /// <summary>
        /// The next slot to write in m_filter_pos_array. It always stays in [0, FILTER_SIZE).
        /// </summary>
        public int m_current_filter_pos_position = 0;

        /// <summary>
        /// Writes the new position into a ring buffer and returns the average of all 77 slots.
        /// Until every slot has been written once, the zero-initialised slots are part of that
        /// average.
        /// </summary>
        public Vector3 FilterPosition(Vector3 a_current_position, GameTime a_game_time)
        {
            float multiplier = (float)a_game_time.ElapsedGameTime.TotalSeconds;

            // A normal 1/60 s frame writes exactly one slot.
            if (EvMathHelper.IsEqualWithSpecifiedEpsilon(multiplier, FRAME_TIME, 0.001f))
            {
                m_filter_pos_array[m_current_filter_pos_position] = a_current_position;

                m_current_filter_pos_position++;

                if (m_current_filter_pos_position >= m_filter_pos_array.Length)
                {
                    m_current_filter_pos_position = 0;
                }
            }
            else
            {
                // The number of whole frames the elapsed time covers. For example, 0.05 s gives 3
                // lerped slots plus the current one, and 0.008 s gives 0, so only the current one
                // is written.
                long framesDelayed = (long)(multiplier / FRAME_TIME);

                // Read from the slot about to be overwritten, which is the oldest sample in the
                // ring, so the gap is filled from that sample and not from the latest one.
                Vector3 past_position = m_filter_pos_array[m_current_filter_pos_position];
                for (int i = 0; i < framesDelayed; ++i)
                {
                    // Fractions 0, 1/n, …, (n-1)/n. The first slot written is the old sample
                    // itself.
                    m_filter_pos_array[m_current_filter_pos_position] = Vector3.Lerp(past_position, a_current_position, (1.0f / framesDelayed) * i);

                    m_current_filter_pos_position++;

                    if (m_current_filter_pos_position >= m_filter_pos_array.Length)
                    {
                        m_current_filter_pos_position = 0;
                    }
                }

                // The current position always takes the newest slot after any interpolated ones.
                m_filter_pos_array[m_current_filter_pos_position] = a_current_position;

                m_current_filter_pos_position++;

                if (m_current_filter_pos_position >= m_filter_pos_array.Length)
                {
                    m_current_filter_pos_position = 0;
                }
            }

            Vector3 love;
            love = Vector3.Zero;

            // Every slot has the same weight, so the result is a plain moving average over 77
            // frames, about 1.3 s at 60 fps.
            foreach (Vector3 slot in m_filter_pos_array)
            {
                love += slot;
            }

            return love / m_filter_pos_array.Length;
        }

        /// <summary>
        /// Trying to create a filter so that can move in a more smoothly way. Never
        /// demonstrated to be usefull in this type of camera.
        /// </summary>
        public Vector3[] m_filter_target_array = new Vector3[FILTER_SIZE];

        public int m_current_filter_target_position = 0;

        /// <summary>
        /// The same ring-buffer average as FilterPosition, on a separate buffer and index for the
        /// target point.
        /// </summary>
        public Vector3 FilterTargetPosition(Vector3 a_current_position, GameTime a_game_time)
        {
            float multiplier = (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (EvMathHelper.IsEqualWithSpecifiedEpsilon(multiplier, FRAME_TIME, 0.001f))
            {
                m_filter_target_array[m_current_filter_target_position] = a_current_position;

                m_current_filter_target_position++;

                if (m_current_filter_target_position >= m_filter_target_array.Length)
                {
                    m_current_filter_target_position = 0;
                }
            }
            else
            {
                long framesDelayed = (long)(multiplier / FRAME_TIME);

                Vector3 past_position = m_filter_target_array[m_current_filter_target_position];
                for (int i = 0; i < framesDelayed; ++i)
                {
                    m_filter_target_array[m_current_filter_target_position] = Vector3.Lerp(past_position, a_current_position, (1.0f / framesDelayed) * i);

                    m_current_filter_target_position++;

                    if (m_current_filter_target_position >= m_filter_target_array.Length)
                    {
                        m_current_filter_target_position = 0;
                    }
                }

                m_filter_target_array[m_current_filter_target_position] = a_current_position;

                m_current_filter_target_position++;

                if (m_current_filter_target_position >= m_filter_target_array.Length)
                {
                    m_current_filter_target_position = 0;
                }
            }

            Vector3 love;
            love = Vector3.Zero;

            foreach (Vector3 slot in m_filter_target_array)
            {
                love += slot;
            }

            return love / m_filter_target_array.Length;
        }

        /// <summary>
        /// Sets a new offset and marks the camera as moving. EvFPSCamera reads IsMoving to decide
        /// whether to ease toward the position derived from the offset.
        /// </summary>
        public void SmoothMove(Vector3 a_position)
        {
            m_is_moving = true;

            m_camera_offset = a_position;
        }

        public override string ToString()
        {
            // Yaw and Pitch go through the virtual properties, so the base class prints degrees
            // and an override prints whatever it returns.
            string samplePrint = String.Format(" Yaw: {0}, Pitch: {1} Distance: {2}, TargetShift: {3}", Yaw.ToString(), Pitch.ToString(), m_distance_to_target.ToString(), m_target_shift.ToString());

            return samplePrint;
        }
    }
}
