/*
 * Owns a list of particle systems and drives them as one game component. It initializes, updates
 * and disposes them, and draws the visible ones for a given split-screen index. A system added
 * before Initialize waits for that call, while one added afterwards is initialized at once.
 * Updates stop entirely while the engine's world is paused, but drawing continues.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

namespace Calvovio.EvGraphics.EvParticles
{
    class EvParticlesSystemManager : DrawableGameComponent
    {
        /// <summary>
        /// Set by Initialize so that AddSystem knows whether a new system must be initialized
        /// immediately.
        /// </summary>
        private bool m_is_init = false;
        private EvEngine m_engine;
        private List<EvParticlesSystem> m_particles_system_list = new List<EvParticlesSystem>();

        internal EvParticlesSystemManager(EvEngine an_engine)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
        }

        internal void AddSystem(EvParticlesSystem a_system)
        {
            m_particles_system_list.Add(a_system);
            if (m_is_init)
            {
                a_system.Initialize();
            }
        }

        public override void Initialize()
        {
            
            foreach (EvParticlesSystem system in m_particles_system_list)
            {
                system.Initialize();
            }
            m_is_init = true;
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // While the world is paused, neither the systems nor the base component are updated.
            if (m_engine.PauseWorld == false)
            {
                foreach (EvParticlesSystem system in m_particles_system_list)
                {
                    system.Update(gameTime);
                }
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Takes a split-screen index, so it is a separate method rather than an override of Draw;
        /// systems whose Visible is false are skipped.
        /// </summary>
        public void Draw(GameTime gameTime, int a_split_screen_index)
        {
            foreach (EvParticlesSystem system in m_particles_system_list)
            {
                if (system.Visible == true)
                {
                    system.Draw(gameTime, a_split_screen_index);
                }
            }
            base.Draw(gameTime);
        }



        /// <summary>
        /// Null entries are skipped, and the list is cleared afterwards, so the manager holds no
        /// systems once disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            for (int i = 0; i < m_particles_system_list.Count; i++)
            {
                if (m_particles_system_list[i] != null)
                {
                    m_particles_system_list[i].Dispose();
                }

            }
            m_particles_system_list.Clear();
            base.Dispose(disposing);
        }
    }
}
