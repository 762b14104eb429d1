/*
 * Moves one reusable projectile in a straight line, checks it against a list of ships and marks it
 * for removal when its lifetime runs out or it hits. Fire resets position, velocity, age and
 * flags, so the same instance can be launched again. Update advances it, damages at most one ship
 * per frame, starts the impact effect and sound, and sets the flag exposed through ToRemove.
 * Subclasses set the model, damage and lifetime, and can replace the effect and sounds through the
 * setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvSound;
using Microsoft.Xna.Framework.Content;

namespace Calvovio.EvActors
{
    public class EvProjectile : DrawableGameComponent, EvIAudioEmitter
    {
        private EvModel m_model;
        private Vector3 m_velocity;
        private Vector3 m_old_position;

        private double m_damages;
        private double m_lifetime;
        private double m_time_alive;

        private EvEngine m_engine;

        private List<EvSpaceGameShip> m_ships;

        /// <summary>
        /// Set on expiry or on a hit, and cleared only by Fire.
        /// </summary>
        private bool m_to_remove;

        private EvParticlesSystem m_system;
        private EvParticlesEmitter m_emitter;

        String m_fire_sound;
        String m_impact_sound;

        public EvModel Model
        {
            get { return this.m_model; }
            set { this.m_model = value; }
        }

        public double Damages
        {
            get { return this.m_damages; }
            set { this.m_damages = value; }
        }

        public double Lifetime
        {
            get { return this.m_lifetime; }
            set { this.m_lifetime = value; }
        }

        public double TimeAlive
        {
            get { return this.m_time_alive; }
            set { this.m_time_alive = value; }
        }

        public EvEngine Engine
        {
            get { return this.m_engine; }
            set { this.m_engine = value; }
        }

        public List<EvSpaceGameShip> Ships
        {
            set { this.m_ships = value; }
        }

        public Boolean ToRemove
        {
            get { return this.m_to_remove; }
        }

        public EvParticlesSystem System
        {
            set { m_system = value; m_emitter.System = value; }
        }

        public String FireSound
        {
            set { m_fire_sound = value;}
        }

        public String ImpactSound
        {
            set { m_impact_sound = value; }
        }

        public Vector3 Position
        {
            get { return m_model.Position; }
        }

        public Vector3 Forward
        {
            get { return m_model.World.Forward; }
        }

        public Vector3 Up
        {
            get { return m_model.World.Up; }
        }

        public Vector3 Velocity
        {
            get { return m_velocity; }
        }

        /// <summary>
        /// Defaults to the impact01 effect and the laser sounds. Subclasses can replace these
        /// through System, FireSound and ImpactSound after this runs. Model, damage and lifetime
        /// are not set here, so a subclass must set Model before Update, Fire or Dispose is called.
        /// </summary>
        public EvProjectile(EvEngine an_engine, String a_side, ContentManager a_content)
            : base(an_engine.Game)
        {
            m_time_alive = 0;
            m_ships = new List<EvSpaceGameShip>();
            m_system = an_engine.CreateParticleSystem("impact01",a_content);
            m_emitter = new EvParticlesEmitter(m_system);
            m_impact_sound = "laserHit01";
            m_fire_sound = "laser01";
        }

        /// <summary>
        /// Builds an axis-aligned box from the minimum and maximum coordinates of the ship's
        /// collision points, then checks whether the projectile's position lies strictly inside it.
        /// PointList must hold at least one point. A position exactly on a face counts as a miss:
        /// with X from -6 to 6, an X of 5.9 passes but 6 does not.
        /// </summary>
        public Boolean TestCollision(EvShip a_ship)
        {
            var X_max = a_ship.Collision.m_body.PointList.ElementAt(0).X;
            var Y_max = a_ship.Collision.m_body.PointList.ElementAt(0).Y;
            var Z_max = a_ship.Collision.m_body.PointList.ElementAt(0).Z;

            var X_min = a_ship.Collision.m_body.PointList.ElementAt(0).X;
            var Y_min = a_ship.Collision.m_body.PointList.ElementAt(0).Y;
            var Z_min = a_ship.Collision.m_body.PointList.ElementAt(0).Z;

            for (var i = 1; i < a_ship.Collision.m_body.PointList.Length; i++)
            {
                var point = a_ship.Collision.m_body.PointList.ElementAt(i).X;

                if (X_max < point)
                    X_max = point;
                else if (X_min > point)
                    X_min = point;

                point = a_ship.Collision.m_body.PointList.ElementAt(i).Y;

                if (Y_max < point)
                    Y_max = point;
                else if (Y_min > point)
                    Y_min = point;

                point = a_ship.Collision.m_body.PointList.ElementAt(i).Z;

                if (Z_max < point)
                    Z_max = point;
                else if (Z_min > point)
                    Z_min = point;
            }

            if (Model.Position.X < X_max && Model.Position.X > X_min &&
                Model.Position.Y < Y_max && Model.Position.Y > Y_min &&
                Model.Position.Z < Z_max && Model.Position.Z > Z_min)
                return true;
            return false;
        }

        public override void Update(GameTime a_game_time)
        {
            // Age is kept in milliseconds, so Lifetime is in milliseconds too. An expired
            // projectile returns before moving or testing for hits.
            m_time_alive += a_game_time.ElapsedGameTime.TotalMilliseconds;
            if (m_time_alive > m_lifetime)
            {
                m_to_remove = true;
                return;
            }

            // Velocity is applied per second: at 1000 units, a 16 ms frame moves the projectile 16
            // units.
            m_model.Position += m_velocity * (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (m_ships.Count > 0)
            {
                Boolean already_damage = false;
                for (var i = 0; i < m_ships.Count && !already_damage; i++)
                {
                    if (m_ships[i].Alive == false)
                        continue;
                    else if ((m_ships[i].Position - m_model.Position).Length() < 500 && this.TestCollision(m_ships[i]))
                    {
                        m_ships[i].GetDamages(m_damages, a_game_time);
                        // m_old_position still holds the previous frame's position here, so the
                        // impact effect starts where the projectile was before this step.
                        m_emitter.Start(m_old_position, a_game_time);
                        Engine.SoundManager.Play3DCue(m_impact_sound, this);
                        // already_damage ends the loop, so a projectile damages only the first
                        // live ship it overlaps. The method still runs to its end, so the emitter
                        // is updated this frame.
                        already_damage = true;
                        m_to_remove = true;
                        continue;
                    }
                }
            }

            m_old_position = Model.Position;
            m_emitter.Orientation = Model.World;
            m_emitter.Update(a_game_time, m_model.Position);
        }

        protected override void Dispose(bool disposing)
        {
            m_model.Visible = false ;
            m_emitter.Stop();
        }

        public virtual void Fire(Vector3 a_position, Vector3 a_velocity, Matrix an_orientation)
        {
            this.Model.World = an_orientation;
            this.Model.Position = a_position;
            // The old position starts at the launch point, so a hit in the first frame places the
            // impact effect there.
            m_old_position = a_position;
            m_velocity = a_velocity;
            m_time_alive = 0;
            m_to_remove = false;
            m_model.Visible = true;
            this.Engine.SoundManager.Play3DCue(m_fire_sound, this);
        }
    }
}
