/*
 * Keeps a fixed pool of projectiles of one type, built once in the constructor and moved between a
 * live list and a dead list. Fire takes the first dead projectile once the cooldown has passed.
 * Update advances live ones and puts those flagged for removal at the end of the dead list, so
 * reuse runs first in first out. Times are in milliseconds, because Update adds ElapsedGameTime in
 * milliseconds.
 */
using Calvovio.EvCars;
using Calvovio.EvScreens;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Calvovio.EvActors
{
    public class EvProjectilesManager<T> where T : EvProjectile
    {
        EvEngine m_engine;

        private List<T> m_projectiles;
        private List<T> m_dead_projectiles;

        private double m_fire_cooldown;
        public double FireCooldown
        {
            get { return m_fire_cooldown; }
            // Setting the cooldown also sets the elapsed time to it, so the next Fire waits only
            // until more time is added, since Fire needs elapsed strictly greater than the
            // cooldown.
            set { m_fire_cooldown = value; m_fire_elapsed = m_fire_cooldown; }
        }

        private double m_fire_elapsed;
        public double FireElapsed
        {
            get { return m_fire_elapsed; }
            set { m_fire_elapsed = value; }
        }

        public List<EvSpaceGameShip> Ships
        {
            set
            {
                // Both lists are updated so pooled projectiles already hold the ship list when
                // they are fired later.
                foreach (T missile in m_projectiles)
                    missile.Ships = value;

                foreach (T missile in m_dead_projectiles)
                    missile.Ships = value;
            }

        }

        public T Create(EvEngine an_engine, string a_side, ContentManager a_content)
        {
            // T must have a public constructor taking exactly EvEngine, string and ContentManager;
            // otherwise GetConstructor returns null and the Invoke call fails.
            System.Reflection.ConstructorInfo ci = typeof(T).GetConstructor(new Type[] { typeof(EvEngine), typeof(string), typeof(ContentManager) });

            T m = (T)ci.Invoke(new object[] { an_engine, a_side, a_content });
            return m;
        }

        public EvProjectilesManager(EvEngine an_engine, int a_nb_projectiles, string a_side, ContentManager a_content)
        {
            m_engine = an_engine;

            m_projectiles = new List<T>();
            m_dead_projectiles = new List<T>();
            for (int i = 0; i < a_nb_projectiles; ++i)
            {
                T m = Create(m_engine, a_side, a_content);
                m.Dispose(); // the projectile must still contain all references in its constructor.
                m_dead_projectiles.Add(m);
            }
        }

        public void Update(GameTime a_game_time)
        {
            m_fire_elapsed += a_game_time.ElapsedGameTime.TotalMilliseconds;

            if (m_projectiles.Count > 0)
            {
                // Removals are gathered first because changing m_projectiles inside its own
                // foreach would throw.
                List<T> toRemove = new List<T>();
                foreach (T projectile in m_projectiles)
                {
                    projectile.Update(a_game_time);

                    if (projectile.ToRemove == true)
                        toRemove.Add(projectile);
                }

                foreach (T projectile in toRemove)
                {
                    m_dead_projectiles.Add(projectile);
                    m_projectiles.Remove(projectile);

                    projectile.Dispose();
                }
            }
        }

        public bool Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            // Example: with a 250 ms cooldown and 16 ms frames, a shot sets elapsed to 0 and the
            // next shot succeeds after the sixteenth Update, at 256 ms.
            if ((m_dead_projectiles.Count > 0) && (m_fire_elapsed > m_fire_cooldown))
            {
                EvProjectile projectile = (EvProjectile)(m_dead_projectiles.ElementAt(0));
                m_projectiles.Add(m_dead_projectiles.ElementAt(0));
                m_dead_projectiles.RemoveAt(0);
                projectile.Fire(a_position, a_velocity, an_orientation);

                m_fire_elapsed = 0;
                return true;
            }

            return false;
        }
    }
}
