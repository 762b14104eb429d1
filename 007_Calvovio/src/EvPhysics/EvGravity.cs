/*
 * Pulls each finite-mass body down with a force of gravity times the body's mass, defaulting to
 * gravity coefficient × force coefficient.
 */
using Microsoft.Xna.Framework;
using Calvovio.EvHelpers;

namespace Calvovio.EvPhysics
{
    public class EvGravity : IEvForce
    {
        /// <summary>
        /// Downward, with magnitude 10 × 16 = 160.
        /// </summary>
        private Vector3 m_gravity = Vector3.Down * WipeZeroHelper.m_gravity_coefficient * WipeZeroHelper.m_force_coefficient;

        public Vector3 Gravity
        {
            // Write-only; replaces the acceleration for later UpdateForce calls.
            set { m_gravity = value; }
        }
        #region Public Methods
        public void UpdateForce(EvRigidBody a_body, float a_dtime)
        {
            if (a_body.HasFiniteMass())
            {
                // Scaling by mass gives every body the same acceleration, applied at the body's
                // origin.
                a_body.AddForceAtBodyPoint(m_gravity * 1.0f * a_body.Mass, Vector3.Zero);
            }
        }
        #endregion
    }
}
