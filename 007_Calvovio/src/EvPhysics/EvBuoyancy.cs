/*
 * Applies an upward buoyant force at a point on the body, scaled by how far that point sits below
 * a horizontal liquid surface at a given height.
 */
using Microsoft.Xna.Framework;

namespace Calvovio.EvPhysics
{
    public class EvBuoyancy : IEvForce
    {
        private Vector3 m_center_of_buoyancy = Vector3.Zero;
        private float m_max_depth;
        private float m_volume;
        private float m_liquid_height;
        private float m_liquid_density = 1000.0f;

        public EvBuoyancy(Vector3 a_center_of_buoyancy, float a_max_depth, float a_volume, float a_liquid_height, float a_liquid_density)
        {
            m_center_of_buoyancy = a_center_of_buoyancy;
            m_max_depth = a_max_depth;
            m_volume = a_volume;
            m_liquid_height = a_liquid_height;
            m_liquid_density = a_liquid_density;
        }

        void IEvForce.UpdateForce(EvRigidBody a_body, float a_dtime)
        {
            // Calculate the position of the object in the world.
            Vector3 PointWorld = a_body.GetPointInWorldSpace(m_center_of_buoyancy);

            float depth = PointWorld.Y;

            // Check if the object is at high altitude
            if (depth >= m_liquid_height + m_max_depth)
            {
                return;
            }

            Vector3 force = Vector3.Zero;

            if (depth <= m_liquid_height - m_max_depth)
            {
                force.Y = m_liquid_density * m_volume;
                // Applying the force at the body-space centre of buoyancy lets an off-centre point
                // also turn the body.
                a_body.AddForceAtBodyPoint(force, m_center_of_buoyancy);
                return;
            }

            // The force grows linearly from zero at liquid_height + max_depth to its full value at
            // liquid_height - max_depth. For example, height 0, max depth 1, density 1000, volume
            // 2 and the point at Y 0 give 2000 * 1 / 2 = 1000. A zero max depth never reaches this
            // division, because the two checks above cover every depth.
            force.Y = (m_liquid_density * m_volume * (m_max_depth + m_liquid_height - depth) / (2 * m_max_depth));
            a_body.AddForceAtBodyPoint(force, m_center_of_buoyancy);
        }
    }
}
