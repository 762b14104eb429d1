// Stand-in for the Henge3D physics library (bowling), written from its callers: the rigid body.
// While the body is in a PhysicsManager, a Jitter2 body does the work; before that (and after
// removal) its pose and velocities are kept here. Position is the body's origin; the Jitter2 body
// sits at the centre of mass.
using System.Collections.Generic;
using Henge3D.Pipeline;
using Jitter2;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;
using JBody = Jitter2.Dynamics.RigidBody;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace Henge3D.Physics
{
    /// <summary>
    /// Collision handler: a_sender is the body whose event fires, a_other the body it touches.
    /// The stand-in ignores the return value.
    /// </summary>
    public delegate bool CollisionEventHandler(RigidBody a_sender, RigidBody a_other);

    /// <summary>
    /// Surface of a body: elasticity (restitution) and roughness (friction).
    /// </summary>
    public class Material
    {
        public float Elasticity { get; private set; }
        public float Roughness { get; private set; }

        public Material(float a_elasticity, float a_roughness)
        {
            Elasticity = a_elasticity;
            Roughness = a_roughness;
        }
    }

    /// <summary>
    /// A body's collision parts and its material.
    /// </summary>
    public class BodySkin
    {
        #region Fields

        private RigidBody m_owner;
        private List<Part> m_parts = new List<Part>();
        private Material m_default_material = new Material(0f, 0.5f);

        #endregion

        #region Properties

        public IList<Part> Parts
        {
            get { return m_parts.AsReadOnly(); }
        }

        /// <summary>
        /// Material of the whole body (Jitter2 keeps one friction and restitution per body).
        /// </summary>
        public Material DefaultMaterial
        {
            get { return m_default_material; }
            set
            {
                m_default_material = value;
                m_owner.ApplyMaterial();
            }
        }

        #endregion

        #region Constructors

        internal BodySkin(RigidBody a_owner)
        {
            m_owner = a_owner;
        }

        #endregion

        #region Public methods

        public void Add(Part a_part)
        {
            a_part.m_owner = m_owner;
            m_parts.Add(a_part);
            m_owner.AddShape(a_part);
        }

        #endregion
    }

    /// <summary>
    /// Contact constraint between two bodies (only the engine's debug drawing names it; the stand-in lists none).
    /// </summary>
    public class Constraint
    {
    }

    /// <summary>
    /// Contact points of a touching pair (debug drawing only).
    /// </summary>
    public class ContactConstraint : Constraint
    {
        public int Count { get; private set; }
        public ContactPoint[] Points { get; private set; }
    }

    /// <summary>
    /// One contact point (debug drawing only).
    /// </summary>
    public struct ContactPoint
    {
        public Vector3 OffsetA;
        public float PositionImpulse;
    }

    /// <summary>
    /// A rigid body made of convex parts.
    /// </summary>
    public class RigidBody
    {
        #region Fields

        private BodySkin m_skin;
        private PhysicsManager m_manager;
        private JBody m_body;

        private Vector3 m_position;
        private Quaternion m_orientation = Quaternion.Identity;
        private Vector3 m_linear_velocity;
        private Vector3 m_angular_velocity;
        private bool m_frozen;
        private bool m_active = true;
        private bool m_wake_pending;

        /// <summary>
        /// Set to inactive since the last step: Jitter2 puts the body to sleep only at the next step,
        /// and moving it before then would wake it.
        /// </summary>
        private bool m_sleep_pending;

        /// <summary>
        /// Centre of mass in the body's local frame, and the mass properties when the model gives them.
        /// </summary>
        private Vector3 m_center_of_mass;
        private float m_mass;
        private Matrix m_inertia;

        private static readonly Constraint[] s_no_contacts = new Constraint[0];

        #endregion

        #region Events

        /// <summary>
        /// Raised every step while this (awake) body touches another one.
        /// </summary>
        public event CollisionEventHandler OnCollision;

        #endregion

        #region Properties

        public BodySkin Skin
        {
            get { return m_skin; }
        }

        /// <summary>
        /// Contact constraints (debug drawing only): the stand-in lists none.
        /// </summary>
        public IEnumerable<Constraint> Contacts
        {
            get { return s_no_contacts; }
        }

        public Vector3 Position
        {
            get
            {
                if (m_body == null)
                    return m_position;
                return ToVector3(m_body.Position) - Vector3.Transform(m_center_of_mass, Orientation);
            }
        }

        public Quaternion Orientation
        {
            get
            {
                if (m_body == null)
                    return m_orientation;
                JQuaternion q = m_body.Orientation;
                return new Quaternion(q.X, q.Y, q.Z, q.W);
            }
        }

        public Vector3 LinearVelocity
        {
            get { return m_body == null ? m_linear_velocity : ToVector3(m_body.Velocity); }
            set
            {
                m_linear_velocity = value;
                if (m_body != null && m_body.MotionType != MotionType.Static)
                    m_body.Velocity = ToJVector(value);
            }
        }

        public Vector3 AngularVelocity
        {
            get { return m_body == null ? m_angular_velocity : ToVector3(m_body.AngularVelocity); }
            set
            {
                m_angular_velocity = value;
                if (m_body != null && m_body.MotionType != MotionType.Static)
                    m_body.AngularVelocity = ToJVector(value);
            }
        }

        /// <summary>
        /// False while asleep or frozen. Setting true wakes the body (it reads true at once);
        /// setting false puts it to sleep.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (m_frozen || m_sleep_pending)
                    return false;
                if (m_body == null)
                    return m_active;
                return m_wake_pending || m_body.IsActive;
            }
            set
            {
                m_active = value;
                m_wake_pending = value && !m_frozen;
                m_sleep_pending = !value && !m_frozen;
                if (m_body != null && !m_frozen)
                    m_body.SetActivationState(value);
            }
        }

        #endregion

        #region Constructors

        public RigidBody()
        {
            m_skin = new BodySkin(this);
        }

        /// <summary>
        /// A body with the parts, mass properties and material that the content processor put in the model.
        /// </summary>
        public RigidBody(RigidBodyModel a_model)
            : this()
        {
            m_mass = a_model.Mass;
            m_center_of_mass = a_model.CenterOfMass;
            m_inertia = a_model.Inertia;
            foreach (Part part in a_model.CreateParts())
                m_skin.Add(part);
            m_skin.DefaultMaterial = a_model.Material;
        }

        #endregion

        #region Public methods

        public void SetWorld(Vector3 a_position)
        {
            SetWorld(a_position, Orientation);
        }

        public void SetWorld(float a_scale, Vector3 a_position, Quaternion a_orientation)
        {
            SetWorld(a_position, a_orientation);
        }

        /// <summary>
        /// Moves the body; a sleeping body stays asleep, velocities are kept.
        /// </summary>
        public void SetWorld(Vector3 a_position, Quaternion a_orientation)
        {
            m_position = a_position;
            m_orientation = a_orientation;
            if (m_body != null)
            {
                bool was_active = IsActive;
                m_body.Orientation = new JQuaternion(a_orientation.X, a_orientation.Y, a_orientation.Z, a_orientation.W);
                m_body.Position = ToJVector(a_position + Vector3.Transform(m_center_of_mass, a_orientation));
                if (!was_active && !m_frozen)
                    m_body.SetActivationState(false);
            }
        }

        /// <summary>
        /// Makes the body static and inactive.
        /// </summary>
        public void Freeze()
        {
            m_frozen = true;
            m_wake_pending = false;
            m_sleep_pending = false;
            m_linear_velocity = Vector3.Zero;
            m_angular_velocity = Vector3.Zero;
            if (m_body != null)
                m_body.MotionType = MotionType.Static;
        }

        /// <summary>
        /// Makes the body dynamic and awake again.
        /// </summary>
        public void Unfreeze()
        {
            m_frozen = false;
            m_active = true;
            m_wake_pending = true;
            m_sleep_pending = false;
            if (m_body != null)
                m_body.MotionType = MotionType.Dynamic;
        }

        /// <summary>
        /// Adds a torque for the next step.
        /// </summary>
        public void ApplyTorque(ref Vector3 a_torque)
        {
            if (m_body != null && !m_frozen)
            {
                m_body.Torque += ToJVector(a_torque);
                m_body.SetActivationState(true);
                m_sleep_pending = false;
            }
        }

        /// <summary>
        /// Adds a_impulse at a_offset from the centre of mass (world axes).
        /// </summary>
        public void ApplyImpulse(ref Vector3 a_impulse, ref Vector3 a_offset)
        {
            if (m_body != null && !m_frozen)
            {
                JVector at = m_body.Position + ToJVector(a_offset);
                m_body.ApplyImpulse(ToJVector(a_impulse), at, true);
                m_wake_pending = true;
                m_sleep_pending = false;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// A point given in the body's local frame, in world space.
        /// </summary>
        internal Vector3 LocalToWorld(Vector3 a_point)
        {
            return Position + Vector3.Transform(a_point, Orientation);
        }

        /// <summary>
        /// Creates the Jitter2 body in a_manager's world from the parts and the state kept so far.
        /// </summary>
        internal void Attach(PhysicsManager a_manager)
        {
            m_manager = a_manager;
            m_body = a_manager.World.CreateRigidBody();
            m_body.Tag = this;
            foreach (Part part in m_skin.Parts)
                m_body.AddShape(part.CreateShape(-m_center_of_mass), MassInertiaUpdateMode.Preserve);
            UpdateMass();
            m_body.Orientation = new JQuaternion(m_orientation.X, m_orientation.Y, m_orientation.Z, m_orientation.W);
            m_body.Position = ToJVector(m_position + Vector3.Transform(m_center_of_mass, m_orientation));
            ApplyMaterial();
            ApplySettings();
            if (m_frozen)
            {
                m_body.MotionType = MotionType.Static;
            }
            else
            {
                m_body.Velocity = ToJVector(m_linear_velocity);
                m_body.AngularVelocity = ToJVector(m_angular_velocity);
                if (!m_active)
                    m_body.SetActivationState(false);
            }
        }

        /// <summary>
        /// Takes the body out of its world, keeping its pose and velocities.
        /// </summary>
        internal void Detach()
        {
            if (m_body == null)
                return;
            m_position = Position;
            m_orientation = Orientation;
            m_linear_velocity = LinearVelocity;
            m_angular_velocity = AngularVelocity;
            m_active = IsActive;
            m_manager.World.Remove(m_body);
            m_body = null;
            m_manager = null;
        }

        internal void AddShape(Part a_part)
        {
            if (m_body == null)
                return;
            m_body.AddShape(a_part.CreateShape(-m_center_of_mass), MassInertiaUpdateMode.Preserve);
            UpdateMass();
        }

        internal void ApplyMaterial()
        {
            if (m_body == null)
                return;
            m_body.Friction = m_skin.DefaultMaterial.Roughness;
            m_body.Restitution = MathHelper.Clamp(m_skin.DefaultMaterial.Elasticity, 0f, 1f);
        }

        /// <summary>
        /// Damping and sleeping thresholds from the manager's settings.
        /// </summary>
        internal void ApplySettings()
        {
            if (m_body == null)
                return;
            float step = m_manager.StepSize;
            m_body.Damping = (MathHelper.Clamp((1f - m_manager.LinearDamping) * step, 0f, 1f),
                              MathHelper.Clamp((1f - m_manager.AngularDamping) * step, 0f, 1f));
            m_body.DeactivationThreshold = (m_manager.ActiveAngularThreshold, m_manager.ActiveLinearThreshold);
            m_body.DeactivationTime = System.TimeSpan.FromSeconds(m_manager.DeactivationTime);
        }

        /// <summary>
        /// Called by the manager after each step.
        /// </summary>
        internal void AfterStep()
        {
            m_wake_pending = false;
            m_sleep_pending = false;
            if (OnCollision == null || m_body == null || !m_body.IsActive)
                return;
            foreach (Arbiter arbiter in m_body.Contacts)
            {
                JBody other = arbiter.Body1 == m_body ? arbiter.Body2 : arbiter.Body1;
                RigidBody other_body = other.Tag as RigidBody;
                if (other_body != null)
                    OnCollision(this, other_body);
            }
        }

        #endregion

        #region Private methods

        private void UpdateMass()
        {
            if (m_mass > 0f)
            {
                JSymmetricMatrix inertia = new JSymmetricMatrix(
                    m_inertia.M11, m_inertia.M12, m_inertia.M13,
                    m_inertia.M22, m_inertia.M23, m_inertia.M33);
                m_body.SetMassInertia(inertia, m_mass, false);
            }
            else if (m_body.Shapes.Count > 0)
            {
                m_body.SetMassInertia();
            }
        }

        private static JVector ToJVector(Vector3 a_v)
        {
            return new JVector(a_v.X, a_v.Y, a_v.Z);
        }

        private static Vector3 ToVector3(JVector a_v)
        {
            return new Vector3(a_v.X, a_v.Y, a_v.Z);
        }

        #endregion
    }
}
