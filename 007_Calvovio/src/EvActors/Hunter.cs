/*
 * Builds a fighter with two guns and two rocket pods from a HunterSettings content file, and
 * drives its weapons and engine trail each frame. The constructor copies camera, physics, weapon
 * and particle settings. LoadContent starts the reactor emitter and caches the trail's base timing
 * values. Update ticks the four projectile managers, adds to both fire timers and rescales the
 * trail by EngineSpeed. MainFire and AuxiliaryFire alternate between the two mounts whenever their
 * millisecond timers exceed the loaded cooldowns, and each rocket shot lowers RocketsNumber. Die
 * and Respawn stop and restart the trail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvovio.EvTracks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Calvovio.EvGraphics.EvParticles;
using System.IO;
using EvSharedStruct;

namespace Calvovio.EvActors
{
    public class Hunter : EvSpaceGameShip
    {
        /// <summary>
        /// Mount offsets in the ship's local space. Each one becomes a world position at fire time
        /// by multiplying a translation matrix by Model.World.
        /// </summary>
        private Vector3 m_laser1, m_laser2;
        private Vector3 m_rocket1, m_rocket2;
        private Vector3 m_reactor_position;

        private EvProjectilesManager<LittleLaser> m_laser_manager1;
        private EvProjectilesManager<LittleLaser> m_laser_manager2;
        private EvProjectilesManager<Rocket> m_rocket_manager1;
        private EvProjectilesManager<Rocket> m_rocket_manager2;

        private EvParticlesSystem m_reactor_trail_system;
        private EvParticlesEmitter m_reactor_emitter;

        /// <summary>
        /// Cooldowns and elapsed timers are both in milliseconds, because Update adds
        /// ElapsedGameTime.TotalMilliseconds to the elapsed values and the fire methods compare the
        /// two directly.
        /// </summary>
        private double m_mainfire_cooldown, m_auxiliaryfire_cooldown;
        private double m_mainfire_elapsed, m_auxiliaryfire_elapsed;
        private int m_firing_laser, m_firing_rocket;

        /// <summary>
        /// Base trail timing values, read from the particle effect in LoadContent. Update
        /// multiplies these cached values, not the live effect values, by EngineSpeed, so the
        /// scaling does not compound from frame to frame.
        /// </summary>
        private float m_particle_lifetime;
        private float m_particle_key1;
        private float m_particle_key2;

        public override double RocketCooldown
        {
            get
            {
                // Fraction of the rocket cooldown that has passed, clamped to 1. With a 2000 ms
                // cooldown and 500 ms elapsed it gives 0.25; once 2000 ms or more have passed it
                // stays at 1.0.
                return Math.Min(m_auxiliaryfire_elapsed / m_auxiliaryfire_cooldown, 1.0);
            }
        }

        public override List<EvSpaceGameShip> Opponents
        {
            get { return base.Opponents; }
            set
            {
                // Pushes the same list into every projectile manager so lasers and rockets test
                // hits against the current opponents. The managers are created in the constructor,
                // and this setter needs them to exist.
                base.Opponents = value;
                m_laser_manager1.Ships = value;
                m_laser_manager2.Ships = value;
                m_rocket_manager1.Ships = value;
                m_rocket_manager2.Ships = value;
            }
        }

        public Hunter(EvEngine an_engine, string a_file_path, ContentManager a_content_manager)
            : base(an_engine, a_content_manager)
        {
            m_firing_laser = 1;
            m_firing_rocket = 1;
            // The settings file sits under ShipSettings in the content directory, combined with
            // the given file name, and every stat below is copied from it.
            HunterSettings Hunterpar = a_content_manager.Load<HunterSettings>(Path.Combine(EvDirectories.ContentDirectory, @"ShipSettings\" + a_file_path));
            InsideCameraPosition = Hunterpar.m_ship_inside_view;
            NearCameraPosition = Hunterpar.m_ship_near_view;
            FarCameraPosition = Hunterpar.m_ship_far_view;
            ZoomPosition = Hunterpar.m_ship_zoom;
            Side = Hunterpar.m_ship_side;
            m_laser_manager1 = new EvProjectilesManager<LittleLaser>(an_engine, 7, Side, a_content_manager);
            m_laser_manager2 = new EvProjectilesManager<LittleLaser>(an_engine, 7, Side, a_content_manager);
            m_rocket_manager1 = new EvProjectilesManager<Rocket>(an_engine, 1, Side, a_content_manager);
            m_rocket_manager2 = new EvProjectilesManager<Rocket>(an_engine, 1, Side, a_content_manager);
            if (Side == "Red")
            {
                Model = Engine.CreateModel("Ships\\frig01", a_content_manager);
            }
            else
            {
                Model = Engine.CreateModel("Ships\\frig02", a_content_manager);
            }
            Life = Hunterpar.m_ship_life;
            MaxRockets = Hunterpar.m_ship_max_rockets;
            Mass = (float)Hunterpar.m_ship_mass;
            Thrust = Hunterpar.m_ship_thrust;
            MaxSpeed = Hunterpar.m_ship_max_speed;
            TurningCoefficient = Hunterpar.m_ship_turning_coefficient;
            m_laser1 = Hunterpar.m_ship_laser1;
            m_laser2 = Hunterpar.m_ship_laser2;
            m_rocket1 = Hunterpar.m_ship_rocket1;
            m_rocket2 = Hunterpar.m_ship_rocket2;
            m_reactor_position = Hunterpar.m_ship_reactor;
            RocketsNumber = MaxRockets;
            m_laser_manager1.FireCooldown = Hunterpar.m_ship_main_fire_cooldown;
            m_laser_manager2.FireCooldown = Hunterpar.m_ship_main_fire_cooldown;
            m_rocket_manager1.FireCooldown = Hunterpar.m_ship_auxiliary_fire_cooldown;
            m_rocket_manager2.FireCooldown = Hunterpar.m_ship_auxiliary_fire_cooldown;
            m_mainfire_cooldown = Hunterpar.m_ship_main_fire_cooldown;
            m_auxiliaryfire_cooldown = Hunterpar.m_ship_auxiliary_fire_cooldown;
            // Starting both timers at the cooldown makes RocketCooldown report 1.0 at once. The
            // fire checks use a strict greater-than, so the first shot still needs one Update with
            // non-zero elapsed time.
            m_mainfire_elapsed = m_mainfire_cooldown;
            m_auxiliaryfire_elapsed = m_auxiliaryfire_cooldown;
            Collision = Engine.AddPhysicObject(Mass, new Vector3(2, 0.8f, 4.5f), new Vector3(Model.Position.X, Model.Position.Y, Model.Position.Z), Quaternion.Identity, Vector3.Zero, true, Vector3.Zero);
            Collision.m_body.AngularDamping = 0.1f;
            m_reactor_trail_system = Engine.CreateParticleSystem(Hunterpar.m_ship_reactor_particles, a_content_manager);
            m_reactor_emitter = new EvParticlesEmitter(m_reactor_trail_system);
            LeakSystem = Engine.CreateParticleSystem("fuite03", a_content_manager);
            ExplosionSystem = Engine.CreateParticleSystem("explosion03", a_content_manager);
            ExplosionEmitter = new EvParticlesEmitter(LeakSystem);
            EngineSound = "moteur01";
            NozzleSound = "tuyere01";
            ExplosionSound = "explosion01";
            TimeForRepair = 600f;
        }

        protected override void LoadContent()
        {
            // Offsetting by the reactor position before applying Model.World puts the emitter at
            // the reactor in world space rather than at the ship's origin.
            Matrix herePortAveyron = Matrix.CreateTranslation(m_reactor_position) * Model.World;
            m_reactor_emitter.Start(herePortAveyron.Translation, new GameTime());

            // These three effect parameters are read once here. If Update ran before LoadContent,
            // the cached values would still be zero and every trail particle would get zero life
            // and key times.
            m_particle_lifetime = m_reactor_trail_system.Settings.m_effect.Parameters["Life"].GetValueSingle();
            m_particle_key1 = m_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].GetValueSingle();
            m_particle_key2 = m_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].GetValueSingle();

            base.LoadContent();
        }

        public override void Update(GameTime a_game_time)
        {
            m_laser_manager1.Update(a_game_time);
            m_laser_manager2.Update(a_game_time);
            m_rocket_manager1.Update(a_game_time);
            m_rocket_manager2.Update(a_game_time);

            // Both timers grow every frame even while the ship is not firing, so a held trigger
            // fires again as soon as the elapsed time exceeds the cooldown.
            m_mainfire_elapsed += a_game_time.ElapsedGameTime.TotalMilliseconds;
            m_auxiliaryfire_elapsed += a_game_time.ElapsedGameTime.TotalMilliseconds;

            m_reactor_emitter.Orientation = Model.World;

            Matrix herePortAveyron = Matrix.CreateTranslation(m_reactor_position) * Model.World;

            m_reactor_emitter.Update(a_game_time, herePortAveyron.Translation);

            // The trail timing scales linearly with EngineSpeed: a cached Life of 2.0 at
            // EngineSpeed 0.5 gives 1.0, so a slower engine gives shorter-lived trail particles.
            m_reactor_trail_system.Settings.m_effect.Parameters["Life"].SetValue(EngineSpeed * m_particle_lifetime);
            m_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].SetValue(EngineSpeed * m_particle_key1);
            m_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].SetValue(EngineSpeed * m_particle_key2);

            base.Update(a_game_time);
        }

        public override void Die(GameTime a_game_time)
        {
            m_reactor_emitter.Stop();

            base.Die(a_game_time);
        }

        public override void Respawn()
        {
            // Restarts the trail at the reactor position taken from the model's world matrix at
            // the time of the call, before the base Respawn runs.
            Matrix herePortAveyron = Matrix.CreateTranslation(m_reactor_position) * Model.World;
            m_reactor_emitter.Start(herePortAveyron.Translation, new GameTime());

            base.Respawn();
        }


        public override void MainFire()
        {
            if (m_mainfire_elapsed > m_mainfire_cooldown)
            {
                // The guns alternate, so calls that pass the cooldown fire mount 1, 2, 1, 2. Each
                // shot resets the shared timer, so the pair together fires one shot per cooldown.
                if (m_firing_laser == 1)
                {
                    Matrix temp_pos = Matrix.CreateTranslation(m_laser1);
                    temp_pos = temp_pos * Model.World;
                    // Each projectile gets a velocity of 1000 units along the negative of the
                    // world Forward vector and takes the ship's world matrix as its orientation.
                    m_laser_manager1.Fire(temp_pos.Translation, Model.World.Forward * (-1000.0f), Model.World);
                    m_firing_laser = 2;
                    m_mainfire_elapsed = 0;
                }
                else
                {
                    Matrix temp_pos = Matrix.CreateTranslation(m_laser2);
                    temp_pos = temp_pos * Model.World;
                    m_laser_manager2.Fire(temp_pos.Translation, Model.World.Forward * (-1000.0f), Model.World);
                    m_firing_laser = 1;
                    m_mainfire_elapsed = 0;
                }
            }
        }

        public override void AuxiliaryFire()
        {
            // A rocket needs both an elapsed cooldown and at least one rocket left. With
            // MaxRockets 4 the pods fire 1, 2, 1, 2, and after that further calls do nothing until
            // RocketsNumber is raised.
            if (m_auxiliaryfire_elapsed > m_auxiliaryfire_cooldown && RocketsNumber > 0)
            {
                if (m_firing_rocket == 1)
                {
                    Matrix temp_pos = Matrix.CreateTranslation(m_rocket1);
                    temp_pos = temp_pos * Model.World;
                    m_rocket_manager1.Fire(temp_pos.Translation, Model.World.Forward * (-500.0f), Model.World);
                    m_firing_rocket = 2;
                    m_auxiliaryfire_elapsed = 0;
                }
                else
                {
                    Matrix temp_pos = Matrix.CreateTranslation(m_rocket2);
                    temp_pos = temp_pos * Model.World;
                    m_rocket_manager2.Fire(temp_pos.Translation, Model.World.Forward * (-500.0f), Model.World);
                    m_firing_rocket = 1;
                    m_auxiliaryfire_elapsed = 0;
                }
                // One rocket is spent per shot, whichever pod fired.
                RocketsNumber--;
            }
        }
    }
}
