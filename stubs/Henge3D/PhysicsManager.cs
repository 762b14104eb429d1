// Stand-in for the Henge3D physics library (bowling), written from its callers: the physics
// manager, a game component over one Jitter2 world stepped in fixed steps. The tuning values the
// game sets are kept; damping, sleeping thresholds and the step size are handed to Jitter2.
using System.Collections.Generic;
using Jitter2;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace Henge3D.Physics
{
    /// <summary>
    /// Holds the bodies and steps the world.
    /// </summary>
    public class PhysicsManager : GameComponent
    {
        #region Constants

        /// <summary>
        /// At most this many fixed steps per Update; the rest of a long frame is dropped.
        /// </summary>
        private const int MAX_STEPS_PER_UPDATE = 5;

        #endregion

        #region Fields

        private World m_world = new World();
        private List<RigidBody> m_bodies = new List<RigidBody>();
        private float m_time_left;

        #endregion

        #region Properties

        internal World World
        {
            get { return m_world; }
        }

        /// <summary>
        /// The fixed step in seconds (DEFAULT_STEP, 1/60 unless set).
        /// </summary>
        internal float StepSize
        {
            get { return DEFAULT_STEP > 0f ? DEFAULT_STEP : 1f / 60f; }
        }

        public Vector3 Gravity
        {
            get { JVector g = m_world.Gravity; return new Vector3(g.X, g.Y, g.Z); }
            set { m_world.Gravity = new JVector(value.X, value.Y, value.Z); }
        }

        /// <summary>
        /// When true, Update steps the world.
        /// </summary>
        public bool IsIntegratedOnUpdate { get; set; }

        /// <summary>
        /// When true, Update does not step the world.
        /// </summary>
        public bool Pause { get; set; }

        public int MaxPointsPerContact { get; set; }
        public int ContactPoolCapacity { get; set; }
        public int IslandPoolCapacity { get; set; }
        public float AngularErrorTolerance { get; set; }
        public float LinearErrorTolerance { get; set; }
        public float MinRestitution { get; set; }
        public float PenetrationBias { get; set; }
        public float PositionCorrectionFactor { get; set; }
        public int PositionIterations { get; set; }
        public int VelocityIterations { get; set; }
        public float SweepThreshold { get; set; }
        public bool IsContactListSorted { get; set; }
        public bool IsSolverWarmStarted { get; set; }
        public float MaxTimeStep { get; set; }

        /// <summary>
        /// Damping target from 0 to 1, lower damps more: each step multiplies the linear velocity
        /// by 1 - (1 - LinearDamping) x step.
        /// </summary>
        public float LinearDamping { get { return m_linear_damping; } set { m_linear_damping = value; ApplySettings(); } }

        /// <summary>
        /// Damping target from 0 to 1, lower damps more: each step multiplies the angular velocity
        /// by 1 - (1 - AngularDamping) x step.
        /// </summary>
        public float AngularDamping { get { return m_angular_damping; } set { m_angular_damping = value; ApplySettings(); } }

        /// <summary>
        /// A body slower than both thresholds for DeactivationTime seconds falls asleep.
        /// </summary>
        public float ActiveLinearThreshold { get { return m_linear_threshold; } set { m_linear_threshold = value; ApplySettings(); } }
        public float ActiveAngularThreshold { get { return m_angular_threshold; } set { m_angular_threshold = value; ApplySettings(); } }
        public float DeactivationTime { get { return m_deactivation_time; } set { m_deactivation_time = value; ApplySettings(); } }

        /// <summary>
        /// The fixed step in seconds.
        /// </summary>
        public float DEFAULT_STEP { get { return m_step; } set { m_step = value; ApplySettings(); } }

        private float m_linear_damping;
        private float m_angular_damping;
        private float m_linear_threshold = 0.1f;
        private float m_angular_threshold = 0.1f;
        private float m_deactivation_time = 1f;
        private float m_step = 1f / 60f;

        #endregion

        #region Constructors

        public PhysicsManager(Game a_game)
            : base(a_game)
        {
        }

        #endregion

        #region Public methods

        public void Add(RigidBody a_body)
        {
            if (a_body == null || m_bodies.Contains(a_body))
                return;
            m_bodies.Add(a_body);
            a_body.Attach(this);
        }

        public void Remove(RigidBody a_body)
        {
            if (a_body != null && m_bodies.Remove(a_body))
                a_body.Detach();
        }

        public void Clear()
        {
            foreach (RigidBody body in m_bodies)
                body.Detach();
            m_bodies.Clear();
        }

        /// <summary>
        /// Steps the world by the elapsed time in fixed steps (when integrated on update and not paused).
        /// </summary>
        public override void Update(GameTime a_game_time)
        {
            if (IsIntegratedOnUpdate && !Pause)
                Integrate((float)a_game_time.ElapsedGameTime.TotalSeconds);
            base.Update(a_game_time);
        }

        /// <summary>
        /// Steps the world by a_elapsed seconds in fixed steps.
        /// </summary>
        private void Integrate(float a_elapsed)
        {
            float step = StepSize;
            m_time_left += a_elapsed;
            int steps = 0;
            while (m_time_left >= step && steps < MAX_STEPS_PER_UPDATE)
            {
                m_world.Step(step, false);
                RigidBody[] bodies = m_bodies.ToArray();
                foreach (RigidBody body in bodies)
                    body.AfterStep();
                m_time_left -= step;
                steps++;
            }
            if (steps == MAX_STEPS_PER_UPDATE)
                m_time_left = 0f;
        }

        #endregion

        #region Protected methods

        protected override void Dispose(bool a_disposing)
        {
            if (a_disposing)
            {
                Clear();
                m_world.Dispose();
            }
            base.Dispose(a_disposing);
        }

        #endregion

        #region Private methods

        private void ApplySettings()
        {
            foreach (RigidBody body in m_bodies)
                body.ApplySettings();
        }

        #endregion
    }
}
