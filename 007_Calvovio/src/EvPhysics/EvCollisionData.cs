using Henge3D;

namespace Calvovio.EvPhysics
{
    /// <summary>
    /// Hold information for 2 bodies -> persistent data
    /// </summary>
    internal class EvCollisionData
    {
        /// <summary>
        /// Remaining contact space
        /// </summary>
        public uint m_contacts_left;

        /// <summary>
        /// How many contacts used?
        /// </summary>
        public uint m_contacts_count;
        
        ///<summary>
        ///  Friction between the two geometries.
        ///</summary>
        public float m_friction;

        ///<summary>
        ///  Restitution between the two geometries.
        ///</summary>
        public float m_restitution;

        ///<summary>
        ///  Tolerance of the the two geometries.
        ///</summary>
        public float m_tolerance;

        /// <summary>
        /// Method that returns of there's more contacts
        /// </summary>
        /// <returns>if it has more room for contacts</returns>
        public bool HasMoreContacts()
        {
            // The pair is full when the count reaches zero, and AddContacts does not check this,
            // so callers must.
            return m_contacts_left != 0;
        }

        /// <summary>
        /// Raz contacts
        /// </summary>
        /// <param name="a_max_contacts">How many max contacts</param>
        public void Reset(uint a_max_contacts)
        {
            // Contacts are handed back to the world pool before the counters are cleared, so they
            // can be reused.
            for (int i = 0; i < m_contacts_count; ++i)
            {
                EvPhysicWorld.ReturnContact(EvPhysicWorld.m_contacts[i]);
            }
            m_contacts_left = a_max_contacts;
            m_contacts_count = 0;
        }

        /// <summary>
        /// Add a contact point to the array
        /// </summary>
        /// <param name="a_contact">contact</param>
        public void AddContacts(EvContacts a_contact)
        {
            // The contact is written into the shared world array indexed by this pair's count, so
            // callers must keep the count below its length.
            EvPhysicWorld.m_contacts[m_contacts_count] = a_contact;
            // Decrementing the unsigned count from zero wraps to uint.MaxValue instead of going
            // negative.
            --m_contacts_left;
            ++m_contacts_count;
        }

        /// <summary>
        /// Debug draw contacts
        /// </summary>
        /// <param name="a_contact">Contact info</param>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugDrawContact(EvContacts a_contact)
        {
            EvDebug.EvDebugOptions.GetOption("Physics.DrawContacts");
        }
    }

}
