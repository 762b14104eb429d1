/*
 * Pushes a rigid body straight away from a set point, scaled by power and body mass, while the
 * body is nearer than the distance limit.
 */
using Microsoft.Xna.Framework;

namespace Calvovio.EvPhysics
{
    public class EvRepulseBodyForce : IEvForce
    {
        /// <summary>
        /// Defaults are power 100, no distance limit, and a repulsor at the origin.
        /// </summary>
        private float m_repulsor_power = 100;
        private float m_repulsor_distance_limit = float.MaxValue;
        private Vector3 m_repulsor_position;

        public float RepulsorDistanceLimit
        {
            set { m_repulsor_distance_limit = value; }
        }

        public Vector3 RepulsorPosition
        {
            set { m_repulsor_position = value; }
        }

        public float RepulsorPower
        {
            set { m_repulsor_power = value; }
        }

        public void UpdateForce(EvRigidBody a_body, float a_dtime)
        {
            /// Compute repulsion force.
            Vector3 repulsor_to_body = a_body.Position - m_repulsor_position;
            float repulsor_distance = (float) repulsor_to_body.Length();
            // A zero distance is skipped because that direction cannot be normalized; a body at or
            // beyond the limit gets no force.
            if (repulsor_distance > 0 && repulsor_distance < m_repulsor_distance_limit)
            {
                repulsor_to_body.Normalize();
                // After normalizing, the vector has length equal to the power; with power 100 and
                // mass 2, the added force has magnitude 200.
                repulsor_to_body *= m_repulsor_power;

                // apply repulsion force
                if (a_body.HasFiniteMass())
                {
                    /// Wake up the body if it is sleeping.
                    a_body.Awake = true;
                    /// Add the force to the body.
                    a_body.AddForce(repulsor_to_body * a_body.Mass);
                }
            }
        }
    }
}
