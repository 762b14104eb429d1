// Stand-in for the JigLibX physics library (penalty kicks), written from its callers: bodies,
// controllers and the physics system, over one Jitter2 world. An immovable body is a Jitter2
// static body; a movable body without gravity (the animated keeper) is a kinematic one.
using System.Collections.Generic;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JBody = Jitter2.Dynamics.RigidBody;

namespace JigLibX.Physics
{
    /// <summary>
    /// A rigid body; its shape is its CollisionSkin.
    /// </summary>
    public class Body
    {
        #region Fields

        private JBody m_body;
        private PhysicsSystem m_system;
        private CollisionSkin m_skin;

        private Vector3 m_position;
        private Matrix m_orientation = Matrix.Identity;
        private Vector3 m_velocity;
        private bool m_immovable;
        private bool m_apply_gravity = true;
        private float m_mass = 1f;
        private Matrix m_inertia;
        private bool m_has_inertia;
        private float m_deactivation_time = -1f;
        private bool m_wake_pending;
        /// <summary>
        /// A velocity set on a body that Jitter2 put (back) to sleep in the same step: retried.
        /// </summary>
        private bool m_velocity_pending;
        /// <summary>
        /// Jitter2 contact pairs (one per pair of shapes) open with each other body: a body made of
        /// several shapes touching this one counts as one contact, and calls back once.
        /// </summary>
        private Dictionary<JBody, int> m_touching = new Dictionary<JBody, int>();

        #endregion

        #region Properties

        public CollisionSkin CollisionSkin
        {
            get { return m_skin; }
            set
            {
                m_skin = value;
                if (m_skin != null)
                    m_skin.Owner = this;
                RebuildShapes();
            }
        }

        /// <summary>
        /// An immovable body never moves (a static body).
        /// </summary>
        public bool Immovable
        {
            get { return m_immovable; }
            set
            {
                m_immovable = value;
                UpdateMotionType();
            }
        }

        /// <summary>
        /// False while asleep, static, or not enabled; true at once after SetActive.
        /// </summary>
        public bool IsActive
        {
            get { return m_body != null && (m_wake_pending || m_body.IsActive); }
        }

        public float Mass
        {
            get { return m_mass; }
            set
            {
                m_mass = value;
                UpdateMass();
            }
        }

        /// <summary>
        /// Inertia tensor about the body origin (which callers keep at the centre of mass).
        /// </summary>
        public Matrix BodyInertia
        {
            get { return m_inertia; }
            set
            {
                m_inertia = value;
                m_has_inertia = true;
                UpdateMass();
            }
        }

        public Vector3 Position
        {
            get { return m_body == null ? m_position : JitterConvert.ToVector3(m_body.Position); }
        }

        /// <summary>
        /// Orientation; setting it keeps the position and the velocities.
        /// </summary>
        public Matrix Orientation
        {
            get { return m_body == null ? m_orientation : JitterConvert.ToMatrix(m_body.Orientation); }
            set
            {
                m_orientation = value;
                if (m_body != null)
                {
                    JQuaternion q = JitterConvert.ToJQuaternion(value);
                    JQuaternion current = m_body.Orientation;
                    if (System.Math.Abs(JQuaternion.Dot(q, current)) < 0.999999f)
                        m_body.Orientation = q;
                }
            }
        }

        public Vector3 Velocity
        {
            get { return m_body == null ? m_velocity : JitterConvert.ToVector3(m_body.Velocity); }
            set
            {
                m_velocity = value;
                if (m_body != null && m_body.MotionType != MotionType.Static)
                {
                    m_body.Velocity = JitterConvert.ToJVector(value);
                    m_velocity_pending = true;
                }
            }
        }

        /// <summary>
        /// A movable body without gravity is moved only by its velocity (kinematic).
        /// </summary>
        public bool ApplyGravity
        {
            get { return m_apply_gravity; }
            set
            {
                m_apply_gravity = value;
                UpdateMotionType();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds the body to the current physics system.
        /// </summary>
        public void EnableBody()
        {
            PhysicsSystem.CurrentPhysicsSystem.AddBody(this);
        }

        /// <summary>
        /// Wakes the body.
        /// </summary>
        public void SetActive()
        {
            if (m_body == null || m_body.MotionType == MotionType.Static)
                return;
            m_body.SetActivationState(true);
            m_wake_pending = true;
        }

        public void SetBodyInertia(float a_xx, float a_yy, float a_zz)
        {
            BodyInertia = Matrix.CreateScale(a_xx, a_yy, a_zz);
        }

        /// <summary>
        /// Puts the body at a_position with a_orientation and stops it.
        /// </summary>
        public void MoveTo(Vector3 a_position, Matrix a_orientation)
        {
            m_position = a_position;
            m_orientation = a_orientation;
            m_velocity = Vector3.Zero;
            if (m_body != null)
            {
                m_body.Orientation = JitterConvert.ToJQuaternion(a_orientation);
                m_body.Position = JitterConvert.ToJVector(a_position);
                if (m_body.MotionType != MotionType.Static)
                {
                    m_body.Velocity = JVector.Zero;
                    m_body.AngularVelocity = JVector.Zero;
                }
            }
        }

        /// <summary>
        /// Seconds of rest before the body falls asleep.
        /// </summary>
        public void SetDeactivationTime(float a_seconds)
        {
            m_deactivation_time = a_seconds;
            if (m_body != null)
                m_body.DeactivationTime = System.TimeSpan.FromSeconds(a_seconds);
        }

        /// <summary>
        /// Moves a local wireframe to the body's pose.
        /// </summary>
        public void TransformWireframe(VertexPositionColor[] a_wireframe)
        {
            Matrix world = Orientation * Matrix.CreateTranslation(Position);
            for (int i = 0; i < a_wireframe.Length; i++)
                a_wireframe[i].Position = Vector3.Transform(a_wireframe[i].Position, world);
        }

        #endregion

        #region Internal methods

        internal JBody JitterBody
        {
            get { return m_body; }
        }

        internal void Attach(PhysicsSystem a_system)
        {
            m_system = a_system;
            m_body = a_system.World.CreateRigidBody();
            m_body.Tag = this;
            m_body.BeginCollide += OnBeginCollide;
            m_body.EndCollide += OnEndCollide;
            m_body.Orientation = JitterConvert.ToJQuaternion(m_orientation);
            m_body.Position = JitterConvert.ToJVector(m_position);
            if (m_deactivation_time >= 0f)
                m_body.DeactivationTime = System.TimeSpan.FromSeconds(m_deactivation_time);
            RebuildShapes();
            UpdateMotionType();
            if (m_body.MotionType != MotionType.Static)
                m_body.Velocity = JitterConvert.ToJVector(m_velocity);
        }

        internal void Detach()
        {
            if (m_body == null)
                return;
            m_position = Position;
            m_orientation = Orientation;
            m_velocity = Velocity;
            m_body.BeginCollide -= OnBeginCollide;
            m_body.EndCollide -= OnEndCollide;
            m_touching.Clear();
            m_system.World.Remove(m_body);
            m_body = null;
            m_system = null;
        }

        /// <summary>
        /// Jitter2 can put a body to sleep in the very step that a new velocity and SetActive
        /// reach it (its rest timer had run out): it is woken again with that velocity.
        /// </summary>
        internal void BeforeStep()
        {
            if (m_velocity_pending && m_body != null && !m_body.IsActive)
            {
                m_body.SetActivationState(true);
                m_body.Velocity = JitterConvert.ToJVector(m_velocity);
            }
        }

        internal void AfterStep()
        {
            if (m_body == null || m_body.IsActive)
                m_velocity_pending = false;
            m_wake_pending = m_velocity_pending;
        }

        /// <summary>
        /// Makes the Jitter2 shapes again from the skin's primitives.
        /// </summary>
        internal void RebuildShapes()
        {
            if (m_body == null)
                return;
            m_body.ClearShapes(MassInertiaUpdateMode.Preserve);
            if (m_skin == null || m_skin.Primitives.Count == 0)
                return;
            float restitution = 0f;
            float friction = 0f;
            for (int i = 0; i < m_skin.Primitives.Count; i++)
            {
                m_body.AddShape(m_skin.Primitives[i].CreateShape(), MassInertiaUpdateMode.Preserve);
                float r, f;
                MaterialTable.GetProperties(m_skin.Materials[i], out r, out f);
                restitution = System.Math.Max(restitution, r);
                friction = System.Math.Max(friction, f);
            }
            m_body.Restitution = restitution;
            m_body.Friction = friction;
            UpdateMass();
        }

        #endregion

        #region Private methods

        private void UpdateMotionType()
        {
            if (m_body == null)
                return;
            if (m_immovable)
                m_body.MotionType = MotionType.Static;
            else if (!m_apply_gravity)
                m_body.MotionType = MotionType.Kinematic;
            else
                m_body.MotionType = MotionType.Dynamic;
        }

        private void UpdateMass()
        {
            if (m_body == null || m_mass <= 0f)
                return;
            if (m_has_inertia)
            {
                JSymmetricMatrix inertia = new JSymmetricMatrix(
                    m_inertia.M11, m_inertia.M12, m_inertia.M13,
                    m_inertia.M22, m_inertia.M23, m_inertia.M33);
                m_body.SetMassInertia(inertia, m_mass, false);
            }
            else if (m_body.Shapes.Count > 0)
            {
                m_body.SetMassInertia(m_mass);
            }
        }

        /// <summary>
        /// A new contact: the callbacks of this body's skin, once.
        /// </summary>
        private void OnBeginCollide(Arbiter a_arbiter)
        {
            if (m_skin == null)
                return;
            JBody other = a_arbiter.Body1 == m_body ? a_arbiter.Body2 : a_arbiter.Body1;
            int pairs;
            m_touching.TryGetValue(other, out pairs);
            m_touching[other] = pairs + 1;
            if (pairs > 0)
                return;
            Body other_body = other.Tag as Body;
            if (other_body != null)
                m_skin.RaiseCallback(other_body.CollisionSkin);
        }

        private void OnEndCollide(Arbiter a_arbiter)
        {
            JBody other = a_arbiter.Body1 == m_body ? a_arbiter.Body2 : a_arbiter.Body1;
            int pairs;
            if (m_touching.TryGetValue(other, out pairs))
            {
                if (pairs <= 1)
                    m_touching.Remove(other);
                else
                    m_touching[other] = pairs - 1;
            }
        }

        #endregion
    }

    /// <summary>
    /// Something updated before every integration step (a body driver).
    /// </summary>
    public abstract class Controller
    {
        /// <summary>
        /// Registers the controller with the current physics system.
        /// </summary>
        public void EnableController()
        {
            PhysicsSystem.CurrentPhysicsSystem.AddController(this);
        }

        public abstract void UpdateController(float a_dt);
    }

    /// <summary>
    /// The world: bodies, controllers and a collision system, stepped by Integrate.
    /// </summary>
    public class PhysicsSystem
    {
        #region Nested types

        public enum Solver
        {
            Fast,
            Normal,
            Combined,
            Accumulated,
        }

        /// <summary>
        /// Skips pairs that never collide: two non-dynamic bodies, and non-collidable skins.
        /// </summary>
        private class PairFilter : IBroadPhaseFilter
        {
            public bool Filter(IDynamicTreeProxy a_proxy_a, IDynamicTreeProxy a_proxy_b)
            {
                RigidBodyShape shape_a = a_proxy_a as RigidBodyShape;
                RigidBodyShape shape_b = a_proxy_b as RigidBodyShape;
                if (shape_a == null || shape_b == null)
                    return true;
                JBody a = shape_a.RigidBody;
                JBody b = shape_b.RigidBody;
                if (a.MotionType != MotionType.Dynamic && b.MotionType != MotionType.Dynamic)
                    return false;
                Body body_a = a.Tag as Body;
                Body body_b = b.Tag as Body;
                if (body_a == null || body_b == null || body_a.CollisionSkin == null || body_b.CollisionSkin == null)
                    return true;
                return !body_a.CollisionSkin.NonCollidables.Contains(body_b.CollisionSkin)
                    && !body_b.CollisionSkin.NonCollidables.Contains(body_a.CollisionSkin);
            }
        }

        #endregion

        #region Fields

        private static PhysicsSystem s_current;

        private World m_world = new World();
        private List<Body> m_bodies = new List<Body>();
        private List<Controller> m_controllers = new List<Controller>();

        #endregion

        #region Properties

        /// <summary>
        /// The last physics system made.
        /// </summary>
        public static PhysicsSystem CurrentPhysicsSystem
        {
            get { return s_current; }
            set { s_current = value; }
        }

        internal World World
        {
            get { return m_world; }
        }

        /// <summary>
        /// Lets resting bodies fall asleep.
        /// </summary>
        public bool EnableFreezing
        {
            get { return m_world.AllowDeactivation; }
            set { m_world.AllowDeactivation = value; }
        }

        public Solver SolverType { get; set; }

        public CollisionSystem CollisionSystem { get; set; }

        public float AllowedPenetration { get; set; }

        public float CollisionTollerance { get; set; }

        public Vector3 Gravity
        {
            get { return JitterConvert.ToVector3(m_world.Gravity); }
            set { m_world.Gravity = JitterConvert.ToJVector(value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A new world with gravity -9.81 on Y; it becomes the current physics system.
        /// </summary>
        public PhysicsSystem()
        {
            m_world.Gravity = new JVector(0f, -9.81f, 0f);
            m_world.BroadPhaseFilter = new PairFilter();
            s_current = this;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the controllers, then steps the world by a_dt seconds (nothing for a_dt of 0).
        /// </summary>
        public void Integrate(float a_dt)
        {
            if (a_dt <= 1e-6f)
                return;
            foreach (Controller controller in m_controllers.ToArray())
                controller.UpdateController(a_dt);
            foreach (Body body in m_bodies)
                body.BeforeStep();
            m_world.Step(a_dt, false);
            foreach (Body body in m_bodies)
                body.AfterStep();
        }

        public void RemoveBody(Body a_body)
        {
            if (a_body != null && m_bodies.Remove(a_body))
                a_body.Detach();
        }

        #endregion

        #region Internal methods

        internal void AddBody(Body a_body)
        {
            if (m_bodies.Contains(a_body))
                return;
            m_bodies.Add(a_body);
            a_body.Attach(this);
        }

        internal void AddController(Controller a_controller)
        {
            if (!m_controllers.Contains(a_controller))
                m_controllers.Add(a_controller);
        }

        #endregion
    }
}
