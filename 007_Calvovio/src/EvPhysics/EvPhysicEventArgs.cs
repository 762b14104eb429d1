/*
 * Carries the rigid body that a physics event concerns, exposed read-only through Body.
 */
using System;

namespace Calvovio.EvPhysics
{
    public class EvPhysicEventArgs : EventArgs
    {
        private EvRigidBody m_body;

        public EvPhysicEventArgs(EvRigidBody a_body)
        {
            m_body = a_body;
        }

        public EvRigidBody Body { get { return m_body; } }
    }
}
