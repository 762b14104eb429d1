/*
 * Owns the physics world setup and advances the simulation in fixed time slices. The constructor
 * configures a new PhysicsSystem. Update and RemovePhysicObject work through the static
 * PhysicsSystem.CurrentPhysicsSystem.
 */
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Math;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Calvovio.EvDebug;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using EvSharedStruct;


namespace Calvovio.EvPhysics.EvJPhysics
{
    class EvJPhysic
    {
        public const float INTEGRATION_STEP = 0.004f;

        public bool Pause
        {
            set
            {
                m_update_physics = !value;
            }
        }

        PhysicsSystem m_physics_system = new PhysicsSystem();

        private bool m_update_physics = true;

        public EvJPhysic()
        {
            // Freezing lets bodies that have come to rest be deactivated. This is why other code
            // wakes bodies before setting their velocity.
            m_physics_system.EnableFreezing = true;
            m_physics_system.SolverType = PhysicsSystem.Solver.Normal;
            // The brute-force collision system tests skins against each other without any spatial
            // partitioning.
            m_physics_system.CollisionSystem =
                new CollisionSystemBrute();

            m_physics_system.AllowedPenetration = 0.001f;
            m_physics_system.CollisionTollerance = 0.005f;
        }

        public void Update(GameTime a_game_time)
        {
            float seconds = (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (m_update_physics)
            {
                // For example, a 0.0166 s frame runs four steps of 0.004 s and then one final step
                // of about 0.0006 s. When the time divides exactly, the final step is zero.
                while (seconds >= INTEGRATION_STEP)
                {
                    PhysicsSystem.CurrentPhysicsSystem.Integrate(INTEGRATION_STEP);

                    // The leftover time is always integrated in the same frame and is not carried
                    // over to the next.
                    seconds -= INTEGRATION_STEP;
                }
                PhysicsSystem.CurrentPhysicsSystem.Integrate(seconds);
            }
        }

        internal void RemovePhysicObject(EvJPhysicObject a_physic_object)
        {
            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(a_physic_object.Body);
        }
    }
}
