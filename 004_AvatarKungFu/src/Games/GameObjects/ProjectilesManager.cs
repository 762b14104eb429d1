/*
 * Owns the projectiles that can hit the hero. Spawn takes a projectile from a pool of 30,
 * initializes it and adds it to the active list. Each Update moves every active projectile, tests
 * its swept capsule against the hero, applies damage on a hit, and returns the projectile to the
 * pool on a hit or when it expires. Killing changes the active list, so both loops walk a copied
 * snapshot instead.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvMemory;
using Calvovio.EvGraphics;
namespace AvatarKungFu.Games.GameObjects
{
    class ProjectilesManager
    {
        public Projectile Spawn(
            Vector3 a_speed,
            EvModel a_model,
            Vector3 a_position,
            float a_life_duration,
            Quaternion a_final_rotation,
            float a_radius,
            bool a_is_boomerang,
            float a_damages_done,
            Quaternion a_angular_speed)
        {
            Projectile lprojectile = m_projectiles_pool.Fetch();
            lprojectile.Initialize(
                a_model,
                a_speed,
                a_position,
                a_life_duration,
                a_final_rotation,
                a_radius,
                a_is_boomerang,
                a_damages_done,
                a_angular_speed);
            m_active_projectiles.Add(lprojectile);
            return lprojectile;
        }

        public ProjectilesManager(Hero a_hero)
        {
            m_hero = a_hero;
        }

        public void Kill(Projectile projectile)
        {
            projectile.Kill();
            // The projectile is deactivated, removed from the active list and returned to the
            // pool, in that order.
            m_active_projectiles.Remove(projectile);
            m_projectiles_pool.Return(projectile);
        }

        internal void KillAllProjectiles()
        {
            // The active list is copied first, because removing items from a List while iterating
            // it with foreach throws an InvalidOperationException.
            m_projectiles_to_update_list.Clear();
            foreach (Projectile proj in m_active_projectiles)
            {
                m_projectiles_to_update_list.Add(proj);
            }
            foreach (Projectile proj in m_projectiles_to_update_list)
            {
                proj.Kill();
                m_active_projectiles.Remove(proj);
                m_projectiles_pool.Return(proj);
            }
        }

        public void Update(GameTime a_game_time)
        {
            // A snapshot is used for the same reason: Kill removes entries from
            // m_active_projectiles inside the loop.
            m_projectiles_to_update_list.Clear();
            foreach (Projectile projectile in m_active_projectiles)
            {
                m_projectiles_to_update_list.Add(projectile);
            }

            Vector3 lhit_position;
            foreach (Projectile projectile in m_projectiles_to_update_list)
            {
                projectile.Update(a_game_time);
                // The hit test runs before the lifetime check, so a projectile that expires during
                // the same frame it touches the hero still deals damage. Damage is truncated to an
                // int, so 20.7 becomes 20.
                if (m_hero.CollideWith(projectile.MoveCapsule, out lhit_position))
                {
                    m_hero.OnProjectileHit((int)projectile.DamagesDone, ref lhit_position);
                    Kill(projectile);
                }
                else if(!projectile.IsAlive)
                    Kill(projectile);
            }
        }

        private const int MAX_PROJECTILES_COUNT = 30;
        private Hero m_hero;
        private EvPool<Projectile> m_projectiles_pool = new EvPool<Projectile>(MAX_PROJECTILES_COUNT);
        private List<Projectile> m_active_projectiles = new List<Projectile>(MAX_PROJECTILES_COUNT);
        private List<Projectile> m_projectiles_to_update_list = new List<Projectile>(MAX_PROJECTILES_COUNT);
    }
}
