using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Calvovio.EvHelpers;

namespace Calvovio.EvPhysics
{
    /// <summary>
    /// Capsule stored as a radius plus a length; the debug end cap runs along the body's backward
    /// axis.
    /// </summary>
    public class EvCollisionCapsule : EvCollisionPrimitive
    {
        private float m_length;
        private float m_radius;

        public EvCollisionCapsule(float a_radius, float a_length)
        {
            m_radius = a_radius;
            m_length = a_length;
            m_body = new EvRigidBody();
        }

        public override void RenderDebug(bool a_fill_mode)
        {
            Color lCapsuleColor = Color.Blue;

            if ( m_body.Awake )
            {
                lCapsuleColor = Color.Red;
            }

            Vector3 lStartCap = m_body.Position;
            // The end cap is the position moved length units along the body's backward direction.
            Vector3 lEndCap = m_body.Position + ( m_body.Transform.Backward * m_length );
        }

        public void SetState( float a_mass, Vector3 a_position, Quaternion a_orientation, Vector3 a_acceleration, Vector3 a_velocity, float a_linear_damping, float a_angular_damping, float a_friction, float a_restituion )
        {
            // Accelerate
            m_body.Acceleration = a_acceleration;

            // Sets the position and orientation
            m_body.Position = a_position;
            m_body.Orientation = a_orientation;

            m_body.Velocity = a_velocity;

            // Set the mass of the rigid body
            m_body.Mass = a_mass;

            // Sets the moment of inertia for the capsule
            float dItx = 0.4f * a_mass * (m_radius * m_radius);
            // Uses the solid sphere formula for the radius alone, so the length does not change
            // the inertia. A mass of zero keeps whatever tensor the body already had.
            if ( a_mass != 0 ) 
            {
			    Matrix inertialTensor;
			    EvMathHelper.SetInertiaTensorCoeffs(out inertialTensor, dItx, dItx, dItx);
			    m_body.InertiaTensor = inertialTensor;
            }
			

			//Set the damping of the body
			m_body.LinearDamping = a_linear_damping;
			m_body.AngularDamping = a_angular_damping;

            // Clear all previously made accumulations
            m_body.ClearAccumulators();

            // Wake up the capsule, so the engine simulates it...
            m_body.Awake = true;

            // Sets the friction of the rigid body
            m_friction = a_friction;
            // Friction and restitution come from the caller, unlike the box which fixes them.
            m_restitution = a_restituion;

            // Recalculate the transform with te position and orientation 
            m_body.CalculateDerivedData();

            // Recalculate final collision primitive...
            CalculateInternals();
        }
    }
}
