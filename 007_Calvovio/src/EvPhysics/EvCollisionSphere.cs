using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Calvovio.EvHelpers;

namespace Calvovio.EvPhysics
{
    /// <summary>
    /// Sphere described by its radius around the body's position.
    /// </summary>
    public class EvCollisionSphere: EvCollisionPrimitive
    {
        // Radius of the sphere
        public float m_radius;
        
        /// <summary>
        /// Creates its own body, so the body exists before SetState writes to it.
        /// </summary>
        public EvCollisionSphere()
        {
            m_body = new EvRigidBody();
        }

        public override void RenderDebug(bool a_fill_mode)
        {
            Color lSphereColor = Color.Blue;

            if ( m_body.Awake )
            {
                lSphereColor = Color.Red;
            }
        }

        // Initializes everything
        public void SetState(float mass, float radius,
                                Vector3 position, Quaternion orientation,
                                Vector3 velocity,
                                float a_linear_damping, float a_friction, float a_restitution)
        {
            // Set the position and orientation of the rigid body...
            m_body.Position = position;
            m_body.Orientation = orientation;

            // Sets radius of the sphere
            m_radius = radius;

            // Set the mass of the sphere
            m_body.Mass = mass;

            // Set the inertia tensor of the sphere for angular forces.
            Matrix lSphereInertiaTensor;
            // Solid sphere moment, two fifths m r squared on every axis; mass 5, radius 2 gives
            // 0.4*5*4 = 8.
            float lNum = 0.4f * mass * radius * radius;
            EvMathHelper.SetInertiaTensorCoeffs(out lSphereInertiaTensor, lNum, lNum, lNum);
            m_body.InertiaTensor = lSphereInertiaTensor;

            // Set the damping of the body
            m_body.LinearDamping = a_linear_damping; 
            // Angular damping is fixed at 0.5 regardless of the linear damping passed in.
            m_body.AngularDamping = 0.5f;

            // Clear all previously made accumulations
            m_body.ClearAccumulators();

            // Set the velocity
            m_body.Velocity = velocity;

            // Recalculate the transform matrix for the offset of where to render this sphere
            m_body.Awake = true;
            // Derived data is rebuilt only after position, orientation and velocity are all set,
            // so the cached transform reflects the new state.
            m_body.CalculateDerivedData();

            // Set the friction of the rigid body
            m_friction = a_friction;
            m_restitution = a_restitution;

            // Recalculates any offset...
            CalculateInternals();
        }

        public void SetRandom(float mass, float radius, int coeff)
        {
            // The seed fixes the sequence, so the same coeff always places the sphere at the same
            // spot with the same velocity.
            Random rnd = new Random(coeff);
            SetState(mass, radius,
                     new Vector3((float)rnd.NextDouble() * 15f * radius, (float)rnd.NextDouble() * 10f * radius, (float)rnd.NextDouble() * 25f * radius),
                     Quaternion.Identity,
                     new Vector3((float)rnd.NextDouble() * 25f, (float)rnd.NextDouble() * 25f, (float)rnd.NextDouble() * 25f),
                     0.95f, 0.7f, 0.5f);
        }
    }
}
