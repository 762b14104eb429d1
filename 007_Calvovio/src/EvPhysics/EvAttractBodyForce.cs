/*
 * Pulls a rigid body toward a fixed point with a force multiplied by the body's mass, so every
 * body in range gets the same acceleration.
 */
using Microsoft.Xna.Framework;

namespace Calvovio.EvPhysics
{
    public class EvAttractBodyForce : IEvForce
    {
        private Vector3 m_attractor_position;
        private float m_attractor_power = 100f;
        private float m_attractor_distance_limit = float.MaxValue;
        private float m_min_distance_to_attract;

        public EvAttractBodyForce()
        {
        }

        public Vector3 AttractorPos
        {
            set { m_attractor_position = value; }
        }

        public float AttractorPower
        {
            set { m_attractor_power = value; }
        }

        public float AttractorDistanceLimit
        {
            set { m_attractor_distance_limit = value; }
        }

        public float MinDistanceToAttract
        {
            set { m_min_distance_to_attract = value; }
        }

        /// <summary>
        /// Acts only when the distance lies strictly between MinDistanceToAttract and
        /// AttractorDistanceLimit. With the default minimum of zero, a body exactly on the
        /// attractor is skipped and a zero vector is never normalized. For example, a body of mass
        /// 2 at the origin, an attractor at (3,4,0) and power 100 give direction (0.6,0.8,0) and
        /// force (120,160,0). Bodies without finite mass are ignored, and attracted bodies are
        /// woken.
        /// </summary>
        public void UpdateForce(EvRigidBody a_body, float a_dtime)
        {
            Vector3 attractor = m_attractor_position - a_body.Position;
            float distance = (float)attractor.Length();
            if (distance > m_min_distance_to_attract && distance < m_attractor_distance_limit)
            {
                attractor.Normalize();
                attractor *= m_attractor_power;
                if (a_body.HasFiniteMass())
                {
                    a_body.Awake = true;
                    a_body.AddForce(attractor * a_body.Mass);
                }
            }
        }
    }
}
