/*
 * Runs the rigid-body simulation as a game component. Each Update splits the frame time into fixed
 * integration steps. Each step updates registered forces, integrates active bodies, gathers
 * contacts into a bounded buffer and hands them to the resolver. Bodies live in public per-shape
 * lists. Collision planes and temporary boxes last one frame and are emptied at the end of every
 * Update, so they must be added again before the next one. The contact array and pool are static,
 * so every instance shares them and the newest constructor replaces them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Calvovio.EvMemory;

using Graphics = Microsoft.Xna.Framework.Graphics;

namespace Calvovio.EvPhysics
{
    public class EvPhysicWorld : GameComponent
    {
        public const float VELOCITY_LIMIT = 0.01f;

        public const float BLOCKSIZE = 20.0f;
        public const float INTEGRATION_STEP = 0.016f; // in seconds

        private EvContactsResolver m_resolver;
        /// <summary>
        /// Static and set by each constructor. It sizes the contact array, the contact pool, the
        /// resolver and each contact pass.
        /// </summary>
        private static uint m_max_contacts;

        /// <summary>
        /// A public static field, so a write here changes SleepEpsilon for every world.
        /// </summary>
        public static float m_sleep_epsilon = 30.0f;
        public static float SleepEpsilon { get { return m_sleep_epsilon; } }

        /// <summary>
        /// Counts the contacts from the most recent step, since GenerateContacts resets the count
        /// first.
        /// </summary>
        public uint ContactCount { get { return m_collision_data.m_contacts_count; } }
        public static EvContacts[] m_contacts;
        private static EvPool<EvContacts> m_contact_pool;

        private bool m_game_paused = false;
        /// <summary>
        /// Set this to let the world advance through one more Update and then pause itself.
        /// </summary>
        public bool m_auto_pause = false;

        /// <summary>
        /// These are copied into the collision data at the start of every contact pass. Changes
        /// made through PlaneFriction and PlaneResitution therefore take effect on the next step.
        /// </summary>
        float m_plane_friction = 0.4f;
        float m_plane_restitution = 0.5f;

        private EvCollisionData m_collision_data = new EvCollisionData();
        public List<EvCollisionBox> m_boxes_list = new List<EvCollisionBox>();
        /// <summary>
        /// These boxes last a single Update. Each is tested only against the box whose body equals
        /// its CollidingBody.
        /// </summary>
        public List<EvCollisionBox> m_temporary_boxes_list = new List<EvCollisionBox>();
        /// <summary>
        /// Each plane is tested only against the box that shares its m_body. All planes are
        /// returned to the engine pool at the end of every Update.
        /// </summary>
        public List<EvCollisionPlane> m_collision_planes_list = new List<EvCollisionPlane>();
        public List<EvCollisionCapsule> m_capsules_list = new List<EvCollisionCapsule>();
        public List<EvCollisionSphere> m_balls_list = new List<EvCollisionSphere>();

        private EvGravity m_gravity = new EvGravity();
        public EvAttractBodyForce AttractorForce { get { return m_attractor_force; } }
        private EvAttractBodyForce m_attractor_force = new EvAttractBodyForce();

        public EvFloorDrag DragOnFloor { get { return m_drag_on_floor_force; } }
        private EvFloorDrag m_drag_on_floor_force = new EvFloorDrag();

        public EvFloorDrag DragOnFloorHeavyBall { get { return m_drag_on_floor_force_heavy_ball; } }
        private EvFloorDrag m_drag_on_floor_force_heavy_ball = new EvFloorDrag();

        public EvGravity Gravity { get { return m_gravity; } }

        public EvRepulseBodyForce RepulseBodyForce { get { return m_repulse_body_force; } }
        private EvRepulseBodyForce m_repulse_body_force = new EvRepulseBodyForce();

        private EvForceManager m_forces_manager = new EvForceManager();

        /// <summary>
        /// The heavy-ball drag coefficient is copied once here, at ten times the normal drag's
        /// value, so later changes to DragOnFloor do not carry over.
        /// </summary>
        public EvPhysicWorld(EvEngine an_engine, uint a_max_contacts_count) : base(an_engine.Game)
        {

            m_max_contacts = a_max_contacts_count;

            m_contacts = new EvContacts[m_max_contacts];
            m_contact_pool = new EvPool<EvContacts>((int)m_max_contacts);

            // The resolver receives eight times the contact capacity as its first argument and
            // VELOCITY_LIMIT for both of its limits.
            m_resolver = new EvContactsResolver(m_max_contacts * 8, VELOCITY_LIMIT, VELOCITY_LIMIT);

            // NOTE : 
            // Heavy Object are generally big (and will be drag faster on the floor)
            // To compensate that, we increase its Coefficient
            m_drag_on_floor_force_heavy_ball.FrictionCoefficient = m_drag_on_floor_force.FrictionCoefficient * 10.0f;
        }

        public bool Pause
        {
            get { return m_game_paused; }
            set { m_game_paused = value; }
        }

        public float PlaneFriction
        {
            set { m_plane_friction = value; }
        }

        public float PlaneResitution
        {
            set { m_plane_restitution = value; }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void RenderDebug()
        {
        }

        /// <summary>
        /// Disposes every sphere, box, temporary box and capsule, empties their lists and resets
        /// the rigid-body counter. Collision planes and registered forces are left as they are.
        /// </summary>
        public void RemoveAllBodies()
        {
            foreach (EvCollisionSphere ball in m_balls_list)
                ball.Dispose();
            m_balls_list.Clear();
            foreach (EvCollisionBox box in m_boxes_list)
                box.Dispose();
            m_boxes_list.Clear();
            foreach (EvCollisionBox box in m_temporary_boxes_list)
                box.Dispose();
            m_temporary_boxes_list.Clear();

            foreach (EvCollisionCapsule capsule in m_capsules_list)
                capsule.Dispose();
            m_capsules_list.Clear();

            EvRigidBody.ResetCounter();
        }

        protected override void Dispose(bool disposing)
        {
            foreach (EvCollisionSphere ball in m_balls_list)
                ball.Dispose();
            foreach (EvCollisionBox box in m_boxes_list)
                box.Dispose();
            foreach (EvCollisionCapsule capsule in m_capsules_list)
                capsule.Dispose();
            foreach (EvCollisionBox box in m_temporary_boxes_list)
                box.Dispose();
        }

        /// <summary>
        /// The force manager's UpdateForces runs at the start of every physics step, with that
        /// step's duration.
        /// </summary>
        public void AddForceOnBody(EvRigidBody a_body, IEvForce a_force)
        {
            m_forces_manager.Add(a_body, a_force);
        }

        public void RemoveAllForcesOnBody(EvRigidBody a_body)
        {
            m_forces_manager.RemoveForcesOnBody(a_body);
        }

        /// <summary>
        /// The fixed-step loop keeps each integration step at 0.016 s or less, whatever the frame
        /// rate. Cleanup after the loop runs even while paused, so temporary boxes, planes and
        /// accumulated forces never carry over into the next frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float frameTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (!m_game_paused)
            {
                // Example: a 0.040 s frame runs two 0.016 s steps and then one step for the
                // remaining 0.008 s. A remainder of zero is ignored by StepPhysics.
                while (frameTime >= INTEGRATION_STEP)
                {
                    StepPhysics(INTEGRATION_STEP, gameTime);
                    frameTime -= INTEGRATION_STEP;
                }

                StepPhysics(frameTime, gameTime);
            }

            // This is checked after stepping, so the frame in which m_auto_pause is set still
            // advances before the pause takes hold.
            if (m_auto_pause)
            {
                Pause = true;
                m_auto_pause = false;
            }
            m_temporary_boxes_list.Clear();
            ClearPlaneList();
            ClearForcesAndTorques();
        }

        /// <summary>
        /// Each plane goes back to the engine's pool before the list is cleared, so the objects can
        /// be handed out again next frame.
        /// </summary>
        private void ClearPlaneList()
        {
            foreach(EvCollisionPlane ccpm in m_collision_planes_list)
            {
                EvEngine.ReturnCollisionPlaneInPool(ccpm);
            }
            m_collision_planes_list.Clear();
        }

        /// <summary>
        /// Temporary boxes are already cleared by this point, so they are not included.
        /// </summary>
        private void ClearForcesAndTorques()
        {
            foreach (EvCollisionBox body in m_boxes_list)
                body.ClearForcesAndTorques();
            foreach (EvCollisionSphere body in m_balls_list)
                body.ClearForcesAndTorques();
            foreach (EvCollisionCapsule body in m_capsules_list)
                body.ClearForcesAndTorques();

        }

        /// <summary>
        /// Forces are updated before integration. Contacts are generated only after every body has
        /// been integrated and CalculateInternals has run.
        /// </summary>
        public void StepPhysics(float a_dtime, GameTime a_game_time)
        {
            // Zero or negative durations, such as an empty remainder from Update, do nothing.
            if (a_dtime <= 0.0f)
                return;

            m_forces_manager.UpdateForces(a_dtime);

            foreach (EvCollisionCapsule body in m_capsules_list)
            {
                if (body.Activated)
                    body.m_body.Integrate(a_dtime);
                // Accumulators are cleared even for inactive bodies, so forces applied while a
                // body is off do not build up for when it turns on.
                body.m_body.ClearAccumulators();

                body.CalculateInternals();
            }

            foreach (EvCollisionBox body in m_boxes_list)
            {
                if (body.Activated)
                    body.m_body.Integrate(a_dtime);
                body.m_body.ClearAccumulators();

                body.CalculateInternals();
            }

            foreach (EvCollisionSphere body in m_balls_list)
            {
                if (body.Activated)
                    body.m_body.Integrate(a_dtime);
                body.m_body.ClearAccumulators();

                body.CalculateInternals();
            }

            // The resolver is given only the contacts counted in this pass.
            GenerateContacts(a_game_time);

            m_resolver.ResolveContacts(m_contacts, m_collision_data.m_contacts_count, a_dtime);
        }

        /// <summary>
        /// Fills the static contact array up to m_max_contacts. The inner loops start after i for
        /// sphere-sphere and box-box, so each of those pairs is tested once. When the buffer is
        /// full the method returns early, so pairs visited first, spheres before boxes, take
        /// precedence.
        /// </summary>
        private void GenerateContacts(GameTime a_game_time)
        {
            m_collision_data.Reset(m_max_contacts);


            m_collision_data.m_friction = (float)m_plane_friction;
            m_collision_data.m_restitution = (float)m_plane_restitution;
            // Every contact in this pass shares the same friction, restitution and tolerance.
            m_collision_data.m_tolerance = .1f;

            for (int i  =  0; i < m_balls_list.Count; i++ )
            {
                if (!m_collision_data.HasMoreContacts()) return;
                if (m_balls_list[i].Activated)
                {
                    for (int j = i + 1; j < m_balls_list.Count; j++)
                    {
                        if (!m_collision_data.HasMoreContacts()) return;
                        if (m_balls_list[j].Activated)
                            EvCollisionDetector.SphereAndSphere(m_balls_list[i], m_balls_list[j], ref m_collision_data);
                    }

                    for (int j = 0; j < m_boxes_list.Count; j++ )
                    {
                        if (!m_collision_data.HasMoreContacts()) return;
                        if (m_boxes_list[j].Activated)
                            EvCollisionDetector.BoxAndSphere(m_balls_list[i], m_boxes_list[j], ref m_collision_data);
                    }
                }
            }

            for (int i = 0; i < m_capsules_list.Count; i++)
            {
            }

            for (int i = 0; i < m_boxes_list.Count; i++)
            {
                if (!m_collision_data.HasMoreContacts()) return;
                if (m_boxes_list[i].Activated)
                {
                    for (int j = 0; j < m_collision_planes_list.Count; j++)
                    {
                        // Planes belong to bodies by reference; a plane whose m_body is another
                        // body is skipped.
                        if (m_collision_planes_list[j].m_body == m_boxes_list[i].m_body)
                            EvCollisionDetector.BoxAndQuadrilateral(m_boxes_list[i], m_collision_planes_list[j], ref m_collision_data, a_game_time);
                    }

                    for (int j = 0; j < m_temporary_boxes_list.Count; j++)
                    {
                        if (m_temporary_boxes_list[j].CollidingBody == m_boxes_list[i].m_body)
                            EvCollisionDetector.boxAndBox(m_temporary_boxes_list[j], m_boxes_list[i], ref m_collision_data, a_game_time);
                    }

                    for (int j = i + 1; j < m_boxes_list.Count; j++)
                    {
                        // A box pair is skipped when both bodies have infinite mass.
                        if (m_boxes_list[i].m_body.HasFiniteMass() || m_boxes_list[j].m_body.HasFiniteMass() )
                        EvCollisionDetector.boxAndBox(m_boxes_list[i], m_boxes_list[j], ref m_collision_data, a_game_time);
                    }
                }
            }

        }

        /// <summary>
        /// The contact pool is static, so contacts can be fetched and returned without a world
        /// reference. The pool was created with the capacity given to the latest constructor.
        /// </summary>
        public static EvContacts FetchContact()
        {
            return m_contact_pool.Fetch();
        }

        public static void ReturnContact(EvContacts a_contact)
        {
            m_contact_pool.Return(a_contact);
        }
    }
}
