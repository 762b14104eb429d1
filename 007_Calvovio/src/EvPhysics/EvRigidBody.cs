/*
 * Models one rigid body for the game's physics. The Add methods gather forces and torques, and
 * Integrate turns them into new velocities, position and orientation each step. Integrate then
 * calls CalculateDerivedData to rebuild the transform, the world-space inverse inertia tensor and
 * two sets of eight world-space collision points. A body whose recent motion stays below the
 * world's sleep threshold is put to sleep, and Integrate skips it until something wakes it. When
 * IsStrained is set, CalculateDerivedData also limits the body's roll against a reference vector
 * to sixty degrees, and collision code raises the floor, wood and ball events through the Send
 * methods.
 */
using System;
using Microsoft.Xna.Framework;

using Calvovio.EvHelpers;
using Calvovio.EvDebug;
using Calvovio.EvContentManager;

namespace Calvovio.EvPhysics
{
    public class EvRigidBody
    {
        /// <summary>
        /// Handlers get this body as sender. For wood and ball hits the arguments hold the other
        /// body; for floor hits they hold null.
        /// </summary>
        public delegate void PhysicEventHandler(object a_sender, EvPhysicEventArgs an_argument);
        public event PhysicEventHandler OnBodyCollideFloor;
        public event PhysicEventHandler OnBodyCollideWood;
        public event PhysicEventHandler OnBodyCollideBall;

        // private variables
        private const float FLT_MAX = 3.4028235E+38f;
        /// <summary>
        /// Inverse mass is stored so that zero can mean an immovable body of infinite mass; see
        /// Mass.
        /// </summary>
        private float m_inverse_mass;
        private float m_linear_damping;
        private float m_angular_damping;
        private Vector3 m_position;
        private Quaternion m_orientation = Quaternion.Identity;
        private float m_radius;
        private Vector3 m_velocity;
        private Vector3 m_angular_velocity;
        private Matrix m_inverse_inertia_tensor_matrix = new Matrix();
        private int m_body_number;

        /// <summary>
        /// Shared counter that hands each new body its Number; ResetCounter restarts it at zero.
        /// </summary>
        private static int m_body_count;

        /// <summary>
        /// Recency-weighted average of squared linear speed plus squared angular speed, which
        /// Integrate compares with the world's sleep epsilon.
        /// </summary>
        private float m_motion;
        private bool m_is_awake;
        private bool m_is_on_floor = false;
        private bool m_can_sleep = true;
        private bool m_is_strained = false;
        private Matrix m_transform_matrix;
        private Matrix m_inverse_inertia_tensor_world = new Matrix();
        /// <summary>
        /// Forces and torques gathered by the Add methods. They persist across Integrate calls
        /// until ClearForcesAndTorques zeroes them.
        /// </summary>
        private Vector3 m_forces;
        private Vector3 m_torques;
        /// <summary>
        /// Copies of the forces and torques taken at the start of Integrate. ClearAccumulators
        /// zeroes these, not m_forces or m_torques.
        /// </summary>
        private Vector3 m_accumulated_forces;
        private Vector3 m_accumulated_torques;
        /// <summary>
        /// Base acceleration set through Acceleration; Integrate adds the force term to it each
        /// step.
        /// </summary>
        private Vector3 m_acceleration;
        private Vector3 m_last_frame_acceleration;

        private bool m_is_activated = true;

        // for the collision
        private Vector3 m_half_size;

        // the object has to have 8 points(a parallelepied) for the collision detection
        Vector3[] m_PointsList;
        /// <summary>
        /// Eight world-space points each: the box corners from HalfSize, and a fixed set of points.
        /// Both arrays are recomputed whenever Position is set or CalculateDerivedData runs.
        /// </summary>
        Vector3[] m_CylinderPointsList;

        /// <summary>
        /// Normalized world vector that the body's roll is measured against when IsStrained is set.
        /// </summary>
        private Vector3 m_ref_constraint_vector;

        public EvRigidBody()
        {
            // Numbers are handed out in creation order from the static counter.
            m_body_number = m_body_count;
            m_body_count++;

            m_PointsList = new Vector3[8];
            m_CylinderPointsList = new Vector3[8];
        }

        #region Accessors & Mutators
        public Vector3 Acceleration
        {
            set { m_acceleration = value; }
        }
        public bool Activated
        {
            get { return m_is_activated; }
            set { m_is_activated = value; }
        }
        public float AngularDamping
        {
            set { m_angular_damping = value; }
        }
        public bool Awake
        {
            get { return m_is_awake; }
            set
            {
                if (value)
                {
                    // Waking seeds the motion average at a thousand times the sleep epsilon, so
                    // the body does not fall straight back asleep. Integrate then caps the average
                    // at ten times the epsilon.
                    m_motion = EvPhysicWorld.m_sleep_epsilon * 1000;
                }
                else
                {
                    // ClearAccumulators runs before m_is_awake changes. So an awake body that is
                    // put to sleep also has its OnFloor flag cleared.
                    ClearAccumulators();
                    m_angular_velocity = Vector3.Zero;
                    m_velocity = Vector3.Zero;
                }

                m_is_awake = value;
            }
        }
        public Vector3 Forces
        {
            get { return m_forces; }
        }
        public int Number
        {
            get { return m_body_number; }
        }        
        public Vector3 HalfSize
        {
            get { return m_half_size; }
            set
            {
                // The bounding radius becomes the largest half extent, so (1, 2, 0.5) gives 2, and
                // on ties the earlier axis wins. The point lists are not rebuilt here.
                m_half_size = value;

                // set the biggest size to the bounding sphere's radius
                if(m_half_size.X >= m_half_size.Y && m_half_size.X >= m_half_size.Z)
                    m_radius = m_half_size.X;
                else if(m_half_size.Y > m_half_size.X && m_half_size.Y >= m_half_size.Z)
                    m_radius = m_half_size.Y;
                else
                    m_radius = m_half_size.Z;
            }
        }
        public Vector3[] PointList
        {
            get { return m_PointsList; }
            set { m_PointsList = value; }
        }
        public Vector3[] CylinderPointList
        {
            get { return m_CylinderPointsList; }
            set { m_CylinderPointsList = value; }
        }
        public bool HasFiniteMass()
        {
            return m_inverse_mass > 0;
        }
        public Matrix InertiaTensor
        {
            // Stores only the inverse, which CalculateDerivedData carries into world space; the
            // original tensor is not kept.
            set { Matrix.Invert(ref value, out m_inverse_inertia_tensor_matrix); }
        }
        public Matrix InverseInertiaTensorWorld
        {
            get { return m_inverse_inertia_tensor_world; }
        }
        public float InverseMass
        {
            get { return m_inverse_mass; }
            set { m_inverse_mass = value; }
        }
        public bool IsStrained
        {
            get { return m_is_strained; }
            set { m_is_strained = value; }
        }
        public Vector3 LastFrameAcceleration
        {
            get {return m_last_frame_acceleration;}
        }
        public float LinearDamping
        {
            set { m_linear_damping = value; }
        }
        public float Mass
        {
            get
            {
                // A zero inverse mass reports the largest float as the mass.
                if(m_inverse_mass == 0)
                    return FLT_MAX;
                
                return 1f / m_inverse_mass;
            }
            set
            {
                // A mass of 4 gives an inverse mass of 0.25. A mass of 0 is stored as inverse 0,
                // which makes HasFiniteMass false and leaves forces without linear effect.
                if(value != 0f)
                    m_inverse_mass = 1f/value;
                else
                    m_inverse_mass = 0f;
            }
        }
        public bool OnFloor
        {
            get { return m_is_on_floor; }
            set { m_is_on_floor = value; }
        }
        public Quaternion Orientation
        {
            get { return m_orientation; }
            set
            {
                // Setting the orientation wakes the body, but Transform reflects the change only
                // after the next CalculateDerivedData.
                Awake = true;
                m_orientation = value;
            }
        }
        public Vector3 Position
        {
            get { return m_position; }
            set
            {
                // Only the translation of the transform is replaced and its current rotation is
                // kept; both point lists are then rebuilt from it.
                m_position = value;
                m_transform_matrix.Translation = value;

                setPointList();
                setCylinderPointList();
            }
        }
        public float Radius
        {
            get { return m_radius; }
        }
        public Vector3 AngularVelocity
        {
            get { return m_angular_velocity; }
            set { m_angular_velocity = value; }
        }
        public Matrix Transform
        {
            get { return m_transform_matrix; }
        }
        public Vector3 Velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }
        #endregion 

        internal static void ResetCounter()
        {
            // Restarts numbering so the next body created gets Number 0.
            m_body_count = 0;
        }
        internal void RemoveAllPhysicEvent()
        {
            // Drops every subscriber of all three events, whereas RemoveBallEvent clears only the
            // ball event.
            OnBodyCollideFloor = null;
            OnBodyCollideWood = null;
            OnBodyCollideBall = null;
        }
        internal void RemoveBallEvent()
        {
            OnBodyCollideBall = null;
        }
        #region Method
        /// <summary>
        /// Convert a local point to the world reference frame
        /// </summary>
        /// <param name="a_point">The point to convert to the world reference frame</param>
        /// <returns>Returns the point in the world reference frame</returns>
        internal Vector3 GetPointInWorldSpace(Vector3 a_point)
        {
            // Uses the transform as of the last CalculateDerivedData or Position change.
            return Vector3.Transform(a_point, this.m_transform_matrix);
        }

        /// <summary>
        /// Add a force to apply to the body at a given point
        /// </summary>
        /// <param name="a_force">The force to add</param>
        /// <param name="a_point">The point where the force is applied</param>
        public void AddForceAtBodyPoint(Vector3 a_force, Vector3 a_point)
        {
            // The body-space point is first mapped through the current transform, and then
            // AddForceAtPoint computes the lever arm in world space.
            Vector3 pt = GetPointInWorldSpace(a_point);
            AddForceAtPoint(a_force, pt);

            Awake = true;
        }

        /// <summary>
        /// Adds a force to apply to the body at a given point defined in world space
        /// </summary>
        /// <param name="a_force">The force to add</param>
        /// <param name="pt_in_world">The point in the world space</param>
        public void AddForceAtPoint(Vector3 a_force, Vector3 pt_in_world)
        {
            Vector3 pt = pt_in_world;
            // The lever arm runs from the body's position. For example, with the position at the
            // origin, point (1,0,0) and force (0,1,0) add a torque of (0,0,1) along with the force
            // itself.
            pt -= m_position;

            m_forces += a_force;
            m_torques += Vector3.Cross(pt, a_force);

            Awake = true;
        }

        internal void AddTorque(Vector3 a_torque)
        {
            // Adds the torque directly with no linear force, and wakes the body.
            m_torques += a_torque;
            Awake = true;
        }

        internal void ClearForcesAndTorques()
        {
            // Neither Integrate nor ClearAccumulators clears these, so a force applied once keeps
            // acting every step until this runs.
            m_forces = Vector3.Zero;
            m_torques = Vector3.Zero;
        }

        /// <summary>
        /// Add an angular velocity
        /// </summary>
        /// <param name="an_angular_velocity">The angular velocity in radian</param>
        public void AddAngularVelocity(Vector3 an_angular_velocity)
        {
            m_angular_velocity += an_angular_velocity;

            // Only the Y component is clamped to plus or minus 1.75, so a Y of 1.5 plus 0.5
            // becomes 1.75. X and Z are unbounded, and the body is not woken.
            if (m_angular_velocity.Y > MAX_ANGULAR_VELOCITY)
                m_angular_velocity.Y = MAX_ANGULAR_VELOCITY;
            else if (m_angular_velocity.Y < -MAX_ANGULAR_VELOCITY)
                m_angular_velocity.Y = -MAX_ANGULAR_VELOCITY;
        }

        private const float MAX_ANGULAR_VELOCITY = 1.75f;

        /// <summary>
        /// Add a force to apply at the center of mass
        /// </summary>
        /// <param name="a_force">The force to add to the body</param>
        public void AddForce(Vector3 a_force)
        {
            Awake = true;
            m_forces += a_force;
        }

        /// <summary>
        /// Add a velocity to the body
        /// </summary>
        /// <param name="a_velocity">The velocity to add</param>
        public void AddVelocity(Vector3 a_velocity)
        {
            // Unlike the force methods, this does not wake the body, so a sleeping body is not
            // moved by the new velocity until it wakes.
            m_velocity += a_velocity;
        }

        /// <summary>
        /// Clears the accumulated forces and torques.
        /// This method is usually called after integratiion.
        /// </summary>
        public void ClearAccumulators()
        {
            // Integrate refills these from m_forces and m_torques at its start, so clearing them
            // does not remove applied forces.
            m_accumulated_forces = Vector3.Zero;
            m_accumulated_torques = Vector3.Zero;

            // Floor contact is cleared each time for an awake body, so collision code must set
            // OnFloor again every step for it to stay true.
            if (m_is_awake)
            {
                m_is_on_floor = false;
            }
        }

        /// <summary>
        /// Last clamped roll angle; its sign picks which limit the roll is clamped to when it goes
        /// out of range.
        /// </summary>
        private float m_old_angle;
        /// <summary>
        /// The roll limit is pi/3, sixty degrees either side.
        /// </summary>
        private const float m_limit = (float)Math.PI / 3f;

        /// <summary>
        /// calculates transform matrix and aligned inertia tensor from position and orientation
        /// </summary>
        public void CalculateDerivedData()
        {
            // Renormalizing keeps scale from a non-unit quaternion out of the rotation matrix.
            m_orientation.Normalize();

            float angle;
            Matrix.CreateFromQuaternion(ref m_orientation, out m_transform_matrix);
            m_transform_matrix.Translation = m_position;

            if (m_is_strained)
            {

                // Both vectors are brought into body space and flattened onto the body's XY plane,
                // so the angle measured is the roll about the body's Z axis.
                Vector3 up = Vector3.TransformNormal(m_transform_matrix.Up, Matrix.Invert(m_transform_matrix));
                Vector3 vector_constraint = Vector3.TransformNormal(m_ref_constraint_vector, Matrix.Invert(m_transform_matrix));
                vector_constraint.Z = 0;
                up.Z = 0;

                vector_constraint.Normalize();
                up.Normalize();

                // Acos yields 0 to pi, so the sign is recovered below from the cross product.
                angle = (float)Math.Acos(Vector3.Dot(vector_constraint, up));// calculates the angle between up in body refential and the constraint vector in body refential
                angle = MathHelper.WrapAngle(angle);

                Vector3 cross;
                Vector3.Cross(ref up, ref m_ref_constraint_vector, out cross);
                // used to known the sens of the rotation, cause the angle between 2 vector is always positive
                if (Vector3.Dot(m_transform_matrix.Forward, cross) < 0)//works too "if (up.Z < 0)" but this is more general
                    angle = -angle;

                // Example: a roll of 70 degrees (1.222 rad) after a positive previous angle gives
                // a ratio of 1.047 - 1.222 = -0.175. This rotates the body back by about 10
                // degrees to the limit. The side clamped to follows the previous frame's sign, not
                // the current one.
                if(angle > m_limit || angle < -m_limit)
                {
                    float ratio;
                    if (m_old_angle < 0)
                    {
                        ratio = (-m_limit) - angle;
                        angle = -m_limit;
                        // Accumulated torques are discarded whenever the roll is clamped.
                        m_torques = Vector3.Zero;
                    }
                    else
                    {
                        ratio = m_limit - angle;
                        angle = m_limit;
                        m_torques = Vector3.Zero;
                    }

                    // Create a delta quaternion of orientation, rotates the orientation in the opposite sense of the rotation
                    Quaternion delta_orientation = Quaternion.CreateFromAxisAngle(m_transform_matrix.Backward, ratio);

                    m_orientation *= delta_orientation;
                    m_orientation.Normalize();
                }

                // Stores the clamped value so the next frame's choice of side uses it.
                m_old_angle = angle;
            }

            // The transform is rebuilt after the strain step because the orientation may have been
            // corrected.
            Matrix.CreateFromQuaternion(ref m_orientation, out m_transform_matrix);
            m_transform_matrix.Translation = m_position;

            // The world inverse inertia tensor follows the new rotation; Integrate uses it on its
            // next step to turn torque into angular acceleration.
            EvMathHelper.TransformInertiaTensor(out m_inverse_inertia_tensor_world, ref m_inverse_inertia_tensor_matrix, ref m_transform_matrix);
            
            setPointList();
            setCylinderPointList();            
        }

        internal void SetVectorConstraintReferentiel(Vector3 a_referentiel_vector)
        {
            m_ref_constraint_vector = a_referentiel_vector;
            // Normalized so that the roll angle depends only on direction.
            m_ref_constraint_vector.Normalize();
        }

        /// <summary>
        /// The Conditional attributes remove calls to these methods from builds where DEBUG is not
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        void DebugDrawConstraints(ref Vector3 body_up, ref Vector3 constraint_vector_body)
        {
            EvDebugOptions.GetOption("Physics.DebugDrawConstraints");
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DrawDebugRollWithRoad(float an_angle)
        {
        }
        public void setPointList()
        {
            // In the corner index, bit 0 is the X sign, bit 1 the Z sign and bit 2 the Y sign, so
            // index 0 is (-,-,-) and index 7 is (+,+,+).
            m_PointsList[0] = Vector3.Transform(new Vector3(-m_half_size.X,
                                                            -m_half_size.Y,
                                                            -m_half_size.Z), m_transform_matrix);
            m_PointsList[1] = Vector3.Transform(new Vector3(m_half_size.X,
                                                            -m_half_size.Y,
                                                            -m_half_size.Z), m_transform_matrix);
            m_PointsList[2] = Vector3.Transform(new Vector3(-m_half_size.X,
                                                            -m_half_size.Y,
                                                            m_half_size.Z), m_transform_matrix);
            m_PointsList[3] = Vector3.Transform(new Vector3(m_half_size.X,
                                                            -m_half_size.Y,
                                                            m_half_size.Z), m_transform_matrix);
            m_PointsList[4] = Vector3.Transform(new Vector3(-m_half_size.X,
                                                            m_half_size.Y,
                                                            -m_half_size.Z), m_transform_matrix);
            m_PointsList[5] = Vector3.Transform(new Vector3(m_half_size.X,
                                                            m_half_size.Y,
                                                            -m_half_size.Z), m_transform_matrix);
            m_PointsList[6] = Vector3.Transform(new Vector3(-m_half_size.X,
                                                            m_half_size.Y,
                                                            m_half_size.Z), m_transform_matrix);
            m_PointsList[7] = Vector3.Transform(new Vector3(m_half_size.X,
                                                            m_half_size.Y,
                                                            m_half_size.Z), m_transform_matrix);
        }
        public void setCylinderPointList()
        {
                // These body-space points are fixed and do not depend on HalfSize. Indices 0 to 3
                // form a diamond at X of plus or minus 3 and Z of plus or minus 4.4 on the plane Y
                // = -0.4, ordered -X, +Z, +X, -Z. Indices 4 to 7 repeat it at Y = 0.4.
                m_CylinderPointsList[0] = Vector3.Transform(new Vector3(-3.0f,
                                                                        -0.4f,
                                                                        0.0f), m_transform_matrix);
                m_CylinderPointsList[1] = Vector3.Transform(new Vector3(0.0f,
                                                                        -0.4f,
                                                                        4.4f), m_transform_matrix);
                m_CylinderPointsList[2] = Vector3.Transform(new Vector3(3.0f,
                                                                        -0.4f,
                                                                        0.0f), m_transform_matrix);
                m_CylinderPointsList[3] = Vector3.Transform(new Vector3(0.0f,
                                                                        -0.4f,
                                                                        -4.4f), m_transform_matrix);
                m_CylinderPointsList[4] = Vector3.Transform(new Vector3(-3.0f,
                                                                        0.4f,
                                                                        0.0f), m_transform_matrix);
                m_CylinderPointsList[5] = Vector3.Transform(new Vector3(0.0f,
                                                                        0.4f,
                                                                        4.4f), m_transform_matrix);
                m_CylinderPointsList[6] = Vector3.Transform(new Vector3(3.0f,
                                                                        0.4f,
                                                                        0.0f), m_transform_matrix);
                m_CylinderPointsList[7] = Vector3.Transform(new Vector3(0.0f,
                                                                        0.4f,
                                                                        -4.4f), m_transform_matrix);
        }
        /// <summary>
        /// Integrate the body
        /// </summary>
        public void Integrate(float a_dtime)
        {
            // A sleeping body is not moved; the force and torque methods wake it first.
            if (!m_is_awake)
                return;

            // 1. Integrate the position and linear velocity

            m_last_frame_acceleration = m_acceleration;
            // Linear acceleration is the set Acceleration plus force times inverse mass, so a
            // force of (0,10,0) on a mass of 2 adds (0,5,0). An immovable body gets only the set
            // acceleration.
            m_accumulated_forces = m_forces;
            EvMathHelper.AddScaledVector(ref m_accumulated_forces, m_inverse_mass, ref m_last_frame_acceleration);

            // estimate angular acceleration
            m_accumulated_torques = m_torques;
            Vector3 temp_angular_acceleration;
            // Torque becomes angular acceleration through the world-space inverse inertia tensor
            // from the last CalculateDerivedData.
            Vector3.Transform(ref m_accumulated_torques, ref m_inverse_inertia_tensor_world, out temp_angular_acceleration);

            // Velocity is updated before position, so the position step below already uses this
            // step's velocity.
            EvMathHelper.AddScaledVector(ref m_last_frame_acceleration, a_dtime, ref m_velocity);

            // calculate angular velocity
            EvMathHelper.AddScaledVector(ref temp_angular_acceleration, a_dtime, ref m_angular_velocity);

            // Impose drag
            m_velocity *= (float) Math.Pow(m_linear_damping, a_dtime);
            // Both dampings are raised to the time step: a damping of 0.9 over dt 0.5 scales by
            // about 0.949. A damping of 0 stops the motion, and 1 leaves it undamped.
            m_angular_velocity *= (float)Math.Pow(m_angular_damping, a_dtime);

            // then calculate position and orientation
            EvMathHelper.AddScaledVector(ref m_velocity, a_dtime, ref m_position);
            EvMathHelper.AddScaledVector(ref m_orientation, ref m_angular_velocity, a_dtime, out m_orientation);

            // calculates transform matrix for given position and orientation
            CalculateDerivedData();

            // Sleep check
            if (m_can_sleep)
            {
                // Squared linear speed plus squared angular speed, so a velocity of (3,0,0) with
                // no spin gives 9.
                float current_motion = Vector3.Dot(m_velocity, m_velocity) + Vector3.Dot(m_angular_velocity, m_angular_velocity);
                // At 60 steps per second the bias is 0.5^(1/60), about 0.9885, so the weight on
                // past motion halves each second.
                float bias = (float)Math.Pow(0.5f, a_dtime);
                m_motion = bias * m_motion + (1 - bias) * current_motion;

                // When the average drops under the threshold the body sleeps, which also zeroes
                // its velocities and accumulators.
                if (m_motion < EvPhysicWorld.SleepEpsilon)
                {
                    Awake = false;
                }
                else if (m_motion > 10 * EvPhysicWorld.SleepEpsilon)
                {
                    // The cap keeps a fast-moving body from taking long to fall asleep once it
                    // stops.
                    m_motion = 10 * EvPhysicWorld.SleepEpsilon;
                }
            }

        }

        public void SendOnCollideFloorEvent()
        {
            // A floor hit involves no other body, so the argument holds null.
            EvPhysicEventArgs args = new EvPhysicEventArgs(null);
            if (OnBodyCollideFloor != null)
                OnBodyCollideFloor(this, args);
        }
        public void SendOnCollideBallEvent(EvRigidBody a_body)
        {
            // Ball and wood subscribers receive the other body involved in the hit.
            EvPhysicEventArgs args = new EvPhysicEventArgs(a_body);
            if (OnBodyCollideBall != null)// avoid having a null object
                OnBodyCollideBall(this, args);
        }
        public void SendOnCollideWoodEvent(EvRigidBody a_body)
        {
            EvPhysicEventArgs args = new EvPhysicEventArgs(a_body);
            if (OnBodyCollideWood != null)// avoid having a null object
                OnBodyCollideWood(this, args);
        }
        #endregion
    }
}
