/*
 * Keeps body and force pairs and applies each force to its body once per UpdateForces call, in the
 * order they were added.
 */
using Henge3D.Physics;
using Henge3D;
using System.Collections.Generic;
using Henge3D.Physics.Forces;
using Henge3D.Collision;

    //--------------------------------------------------------------------------
namespace Calvovio.EvPhysics
{
    class EvForceManager
    {
        private List<EvManagedForce> m_forces_list = new List<EvManagedForce>();

        public void Add(EvRigidBody a_rigid_body, IEvForce a_force)
        {
            m_forces_list.Add(new EvManagedForce(a_rigid_body, a_force));
        }

        public void RemoveForcesOnBody(EvRigidBody a_body)
        {
            // The predicate reads this static field, so it is set just for the RemoveAll call and
            // cleared after. Every pair whose body equals a_body is dropped, and a body with
            // several forces loses them all.
            m_predicate_body = a_body;
            m_forces_list.RemoveAll(ForceOnBody);
            m_predicate_body = null;
        }

        public void UpdateForces(float an_elapsed_time)
        {
            // Forces must not be added or removed from inside UpdateForce, since the list is being
            // enumerated.
            foreach (EvManagedForce force in m_forces_list)
                force.m_force.UpdateForce(force.m_rigid_body, an_elapsed_time);
        }

        static EvRigidBody m_predicate_body = null;
        private static bool ForceOnBody(EvManagedForce a_force)
        {
            if (a_force.m_rigid_body == m_predicate_body) return (true);
            return (false);
        }

        class EvManagedForce
        {
            public EvRigidBody m_rigid_body;
            public IEvForce m_force;

            public EvManagedForce(EvRigidBody a_body, IEvForce a_force)
            {
                m_rigid_body = a_body;
                m_force = a_force;
            }
        }
    }
}
