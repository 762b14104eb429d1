using System.Linq;
using Microsoft.Xna.Framework;

using Calvovio.EvHelpers;

namespace Calvovio.EvPhysics
{
    /// <summary>
    /// Oriented box whose size is kept as half extents along each local axis.
    /// </summary>
    public class EvCollisionBox : EvCollisionPrimitive
    {
        //The half size of the box along each local axis.
        public Vector3 halfSize;
        private EvRigidBody m_colliding_body;

        public EvRigidBody CollidingBody
        {
            get { return m_colliding_body; }
            set { m_colliding_body = value; }
        }

        public EvCollisionBox()
        {
            m_body = new EvRigidBody();
        }

        public void SetState(Vector3 position, Quaternion orientation, Vector3 extents, Vector3 velocity, float mass)
        {
            m_body.Position = position;
            m_body.Orientation = orientation;
            m_body.Velocity = velocity;
            // The half size is kept both here and on the body, so the two copies must be changed
            // together.
            halfSize = extents;
            m_body.HalfSize = halfSize;

            m_body.Mass = mass;

            Matrix tensor = new Matrix();
            // A mass of zero skips the tensor, leaving the body's previous inertia in place.
            if (mass != 0)
            {
                EvMathHelper.SetBlockInertiaTensor(halfSize, mass, ref tensor);
                m_body.InertiaTensor = tensor;
            }

            // Set the damping of the body
            m_body.LinearDamping = 1f;
            m_body.AngularDamping = 1f;

            // Clear all previously made accumulations
            m_body.ClearAccumulators();

            m_body.Awake = true;

            // set the friction of the rigid body
            m_friction = 0.4f;
            // Any friction or restitution set before this call is overwritten with these fixed
            // values.
            m_restitution = 0.2f;
                 
            // Recalculate the transform matrix from the new parameters
            m_body.CalculateDerivedData();

            // Calculates the flat representation....
            CalculateInternals();
        }

        public override float GetVolume()
        {
            // Full edge is twice the half size on each axis; half sizes 1, 2, 3 give 2*4*6 = 48.
            return halfSize.X * 2 * halfSize.Y * 2 * halfSize.Z * 2;
        }
    }
}
