/*
 * Builds a cruiser ship from a settings asset and drives its weapons and engine trails. The
 * constructor loads the settings and creates nine laser projectile managers, one rocket manager,
 * the model, the physics body and three reactor emitters. LoadContent starts the emitters and
 * records the trail effects' base timings, which Update then rescales by EngineSpeed on every
 * frame. MainFire and AuxiliaryFire turn local mount offsets into world points through the model's
 * world matrix. Die stops the reactor trails and Respawn restarts them. The Opponents setter hands
 * the target list on to every projectile manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using EvSharedStruct;

using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;

using System.IO;

namespace Calvovio.EvActors
{
    public class Cruiser : EvSpaceGameShip
    {
        /// <summary>
        /// One manager per gun mount: a single big laser, four medium lasers on each side, and the
        /// rocket launcher. Each mount has its own manager even where the projectile type is the
        /// same, so each keeps its own projectiles and its own FireCooldown value.
        /// </summary>
        private EvProjectilesManager<BigLaser> m_main_laser_manager;
        private EvProjectilesManager<MediumLaser> m_left_laser_manager1;
        private EvProjectilesManager<MediumLaser> m_left_laser_manager2;
        private EvProjectilesManager<MediumLaser> m_left_laser_manager3;
        private EvProjectilesManager<MediumLaser> m_left_laser_manager4;
        private EvProjectilesManager<MediumLaser> m_right_laser_manager1;
        private EvProjectilesManager<MediumLaser> m_right_laser_manager2;
        private EvProjectilesManager<MediumLaser> m_right_laser_manager3;
        private EvProjectilesManager<MediumLaser> m_right_laser_manager4;
        private EvProjectilesManager<Rocket> m_rocket_manager;

        /// <summary>
        /// Mount and reactor offsets in model space, copied once from the settings asset in the
        /// constructor. Each use multiplies a translation by Model.World, so they follow the ship.
        /// For example, an offset of (0, 0, 10) on a ship whose world matrix is a pure translation
        /// to (100, 0, 0) becomes the world point (100, 0, 10).
        /// </summary>
        private Vector3 m_main_laser;
        private Vector3 m_left_laser1;
        private Vector3 m_left_laser2;
        private Vector3 m_left_laser3;
        private Vector3 m_left_laser4;
        private Vector3 m_right_laser1;
        private Vector3 m_right_laser2;
        private Vector3 m_right_laser3;
        private Vector3 m_right_laser4;
        private Vector3 m_rocket;
        private Vector3 m_big_reactor;
        private Vector3 m_little_reactor1;
        private Vector3 m_little_reactor2;

        /// <summary>
        /// The little reactor system is shared by both little emitters, so the parameter changes
        /// made in Update affect both of those trails at once.
        /// </summary>
        private EvParticlesSystem m_big_reactor_trail_system;
        private EvParticlesSystem m_little_reactor_trail_system;
        private EvParticlesEmitter m_big_reactor_emitter;
        private EvParticlesEmitter m_little_reactor_emitter1;
        private EvParticlesEmitter m_little_reactor_emitter2;

        // Save the settings for changing their values according to the engine speed.
        private float m_big_particle_lifetime;
        /// <summary>
        /// These hold the effect values as they stand in LoadContent. Update writes EngineSpeed
        /// times these values back into the same parameters. They must therefore be captured before
        /// the first Update, or the scaling would compound from frame to frame.
        /// </summary>
        private float m_big_particle_key1;
        private float m_big_particle_key2;
        private float m_little_particle_lifetime;
        private float m_little_particle_key1;
        private float m_little_particle_key2;

        public override double RocketCooldown
        {
            get
            {
                // Ratio of the rocket manager's FireElapsed to its FireCooldown, capped at 1, so
                // the gauge reads full once the elapsed time reaches or passes the cooldown.
                return (Math.Min(m_rocket_manager.FireElapsed / m_rocket_manager.FireCooldown, 1));
            }
        }

        public override List<EvSpaceGameShip> Opponents
        {
            get
            {
                return base.Opponents;
            }

            set
            {
                // The base keeps the list for the ship, and the same list is then passed to all
                // ten projectile managers, so every gun is given the same opponents. The managers
                // used here are the ones created in the constructor.
                base.Opponents = value;
                m_main_laser_manager.Ships = value;
                m_left_laser_manager1.Ships = value;
                m_left_laser_manager2.Ships = value;
                m_left_laser_manager3.Ships = value;
                m_left_laser_manager4.Ships = value;
                m_right_laser_manager1.Ships = value;
                m_right_laser_manager2.Ships = value;
                m_right_laser_manager3.Ships = value;
                m_right_laser_manager4.Ships = value;
                m_rocket_manager.Ships = value;
            }
        }

        public Cruiser(EvEngine an_engine, String a_file_path, ContentManager a_content_manager)
            :base(an_engine, a_content_manager)
        {
            // The asset name is ShipSettings\ plus the given file path, under the content
            // directory. It is loaded first because every later step reads from model_settings.
            CruiserSettings model_settings = a_content_manager.Load<CruiserSettings>(Path.Combine(EvDirectories.ContentDirectory, @"ShipSettings\" + a_file_path));

            // Camera publics variables.
            this.InsideCameraPosition = model_settings.m_ship_inside_view;
            this.NearCameraPosition = model_settings.m_ship_near_view;
            this.FarCameraPosition = model_settings.m_ship_far_view;
            this.ZoomPosition = model_settings.m_ship_zoom;
            // Side is set before the managers are created because each manager receives this.Side.
            // It also chooses the model below.
            this.Side = model_settings.m_ship_side;

            m_main_laser_manager = new EvProjectilesManager<BigLaser>(an_engine, 1, this.Side, a_content_manager);
            m_left_laser_manager1 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_left_laser_manager2 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_left_laser_manager3 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_left_laser_manager4 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_right_laser_manager1 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_right_laser_manager2 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_right_laser_manager3 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_right_laser_manager4 = new EvProjectilesManager<MediumLaser>(an_engine, 2, this.Side, a_content_manager);
            m_rocket_manager = new EvProjectilesManager<Rocket>(an_engine, 3, this.Side, a_content_manager);

            // Only the exact string "Red" selects crui01; any other side value, including other
            // spellings of it, gets crui02.
            if (Side == "Red")
                this.Model = this.Engine.CreateModel(@"Ships\crui01", a_content_manager);
            else
                this.Model = this.Engine.CreateModel(@"Ships\crui02", a_content_manager);

            this.Life = model_settings.m_ship_life;
            this.MaxRockets = model_settings.m_ship_max_rockets;
            this.Mass = (float)model_settings.m_ship_mass;
            this.Thrust = model_settings.m_ship_thrust;
            this.MaxSpeed = model_settings.m_ship_max_speed;
            this.TurningCoefficient = model_settings.m_ship_turning_coefficient;

            // All nine laser mounts take the main fire cooldown value; only the rocket manager
            // takes the auxiliary one.
            this.m_main_laser_manager.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_left_laser_manager1.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_left_laser_manager2.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_left_laser_manager3.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_left_laser_manager4.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_right_laser_manager1.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_right_laser_manager2.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_right_laser_manager3.FireCooldown = model_settings.m_ship_main_fire_cooldown;
            this.m_right_laser_manager4.FireCooldown = model_settings.m_ship_main_fire_cooldown;

            this.m_rocket_manager.FireCooldown = model_settings.m_ship_auxiliary_fire_cooldown;

            // Set after MaxRockets so the ship starts with a full rocket load.
            this.RocketsNumber = this.MaxRockets;
            this.m_main_laser = model_settings.m_ship_main_laser;
            this.m_left_laser1 = model_settings.m_ship_left_laser1;
            this.m_left_laser2 = model_settings.m_ship_left_laser2;
            this.m_left_laser3 = model_settings.m_ship_left_laser3;
            this.m_left_laser4 = model_settings.m_ship_left_laser4;
            this.m_right_laser1 = model_settings.m_ship_right_laser1;
            this.m_right_laser2 = model_settings.m_ship_right_laser2;
            this.m_right_laser3 = model_settings.m_ship_right_laser3;
            this.m_right_laser4 = model_settings.m_ship_right_laser4;
            this.m_rocket = model_settings.m_ship_rocket;
            this.m_big_reactor = model_settings.m_ship_big_reactor;
            this.m_little_reactor1 = model_settings.m_ship_little_reactor1;
            this.m_little_reactor2 = model_settings.m_ship_little_reactor2;

            // The collision body is a box of fixed size (12, 15, 45) placed at the model's current
            // position with no rotation, so Model must already exist at this point. Its size does
            // not come from the settings asset, while the mass is the one just read from it.
            this.Collision = this.Engine.AddPhysicObject(Mass, new Vector3(12, 15, 45), new Vector3(Model.Position.X, Model.Position.Y, Model.Position.Z),
                Quaternion.Identity, Vector3.Zero, true, Vector3.Zero);

            Collision.m_body.AngularDamping = 0.1f;
            this.m_big_reactor_trail_system = this.Engine.CreateParticleSystem( model_settings.m_ship_big_reactor_trail_system, a_content_manager);
            this.m_little_reactor_trail_system = this.Engine.CreateParticleSystem( model_settings.m_ship_little_reactor_trail_system, a_content_manager);
            this.m_big_reactor_emitter = new EvParticlesEmitter(this.m_big_reactor_trail_system);
            this.m_little_reactor_emitter1 = new EvParticlesEmitter(this.m_little_reactor_trail_system);
            this.m_little_reactor_emitter2 = new EvParticlesEmitter(this.m_little_reactor_trail_system);

            // The leak and explosion effects, the three sound cue names and the repair time are
            // fixed here rather than read from the settings asset.
            this.LeakSystem = this.Engine.CreateParticleSystem("fuite02",a_content_manager);
            this.ExplosionSystem = this.Engine.CreateParticleSystem("explosion02",a_content_manager);
            this.ExplosionEmitter = new EvParticlesEmitter(LeakSystem);

            this.EngineSound = "moteur03";
            this.NozzleSound = "tuyere03";
            this.ExplosionSound = "explosion03";
            this.TimeForRepair = 600;
        }

        /// <summary>
        /// Starts the three reactor trails at their current world points. It then records each
        /// trail effect's Life, KeyOneTime and KeyTwoTime, before base.LoadContent runs. Once
        /// Update starts writing these parameters, this record is the only copy of the unscaled
        /// values.
        /// </summary>
        protected override void LoadContent()
        {
            var transform_matrix = Matrix.CreateTranslation(m_big_reactor) * this.Model.World;
            // A new GameTime carries zero times; Respawn starts the emitters the same way.
            this.m_big_reactor_emitter.Start(transform_matrix.Translation, new GameTime());

            transform_matrix = Matrix.CreateTranslation(m_little_reactor1) * this.Model.World;
            this.m_little_reactor_emitter1.Start(transform_matrix.Translation, new GameTime());

            transform_matrix = Matrix.CreateTranslation(m_little_reactor2) * this.Model.World;
            this.m_little_reactor_emitter2.Start(transform_matrix.Translation, new GameTime());

            this.m_big_particle_lifetime = this.m_big_reactor_trail_system.Settings.m_effect.Parameters["Life"].GetValueSingle();
            this.m_big_particle_key1 = this.m_big_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].GetValueSingle();
            this.m_big_particle_key2 = this.m_big_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].GetValueSingle();

            this.m_little_particle_lifetime = this.m_little_reactor_trail_system.Settings.m_effect.Parameters["Life"].GetValueSingle();
            this.m_little_particle_key1 = this.m_little_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].GetValueSingle();
            this.m_little_particle_key2 = this.m_little_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].GetValueSingle();

            base.LoadContent();
        }

        /// <summary>
        /// Advances every projectile manager, moves the reactor emitters to the ship's current
        /// world transform and rescales the trail timings. base.Update is called last, so the
        /// emitters use Model.World as it is before the base update runs.
        /// </summary>
        public override void Update(GameTime a_game_time)
        {
            m_main_laser_manager.Update(a_game_time);
            m_right_laser_manager1.Update(a_game_time);
            m_right_laser_manager2.Update(a_game_time);
            m_right_laser_manager3.Update(a_game_time);
            m_right_laser_manager4.Update(a_game_time);
            m_left_laser_manager1.Update(a_game_time);
            m_left_laser_manager2.Update(a_game_time);
            m_left_laser_manager3.Update(a_game_time);
            m_left_laser_manager4.Update(a_game_time);

            m_rocket_manager.Update(a_game_time);

            m_big_reactor_emitter.Orientation = Model.World;
            var transform_matrix = Matrix.CreateTranslation(m_big_reactor) * Model.World;
            m_big_reactor_emitter.Update(a_game_time, transform_matrix.Translation);

            m_little_reactor_emitter1.Orientation = Model.World;
            transform_matrix = Matrix.CreateTranslation(m_little_reactor1) * Model.World;
            m_little_reactor_emitter1.Update(a_game_time, transform_matrix.Translation);

            m_little_reactor_emitter2.Orientation = Model.World;
            transform_matrix = Matrix.CreateTranslation(m_little_reactor2) * Model.World;
            m_little_reactor_emitter2.Update(a_game_time, transform_matrix.Translation);

            // The trails scale with the engine: a base Life of 2 with EngineSpeed 0.5 becomes 1,
            // and EngineSpeed 0 makes all three values 0. The two key times scale by the same
            // factor, so their proportion to Life stays fixed.
            this.m_big_reactor_trail_system.Settings.m_effect.Parameters["Life"].SetValue(this.EngineSpeed * this.m_big_particle_lifetime);
            this.m_big_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].SetValue(this.EngineSpeed * this.m_big_particle_key1);
            this.m_big_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].SetValue(this.EngineSpeed * this.m_big_particle_key2);

            this.m_little_reactor_trail_system.Settings.m_effect.Parameters["Life"].SetValue(this.EngineSpeed * this.m_little_particle_lifetime);
            this.m_little_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].SetValue(this.EngineSpeed * this.m_little_particle_key1);
            this.m_little_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].SetValue(this.EngineSpeed * this.m_little_particle_key2);

            base.Update(a_game_time);
        }

        /// <summary>
        /// Stops the three reactor trails before the base death handling; the projectile managers
        /// are left as they are.
        /// </summary>
        public override void Die(GameTime a_game_time)
        {
            m_big_reactor_emitter.Stop();
            m_little_reactor_emitter1.Stop();
            m_little_reactor_emitter2.Stop();
            base.Die(a_game_time);
        }

        /// <summary>
        /// Restarts the trails the same way LoadContent does. Their points are computed from
        /// Model.World as it stands before base.Respawn runs.
        /// </summary>
        public override void Respawn()
        {
            var transform_matrix = Matrix.CreateTranslation(m_big_reactor) * this.Model.World;
            this.m_big_reactor_emitter.Start(transform_matrix.Translation, new GameTime());

            transform_matrix = Matrix.CreateTranslation(m_little_reactor1) * this.Model.World;
            this.m_little_reactor_emitter1.Start(transform_matrix.Translation, new GameTime());

            transform_matrix = Matrix.CreateTranslation(m_little_reactor2) * this.Model.World;
            this.m_little_reactor_emitter2.Start(transform_matrix.Translation, new GameTime());

            base.Respawn();
        }

        /// <summary>
        /// Fires one shot from each of the nine laser mounts per call. Each manager gets the
        /// mount's world point, a velocity of Model.World.Forward times -1000 and the ship's world
        /// matrix as the orientation. XNA's Forward is the negative Z axis, so the velocity points
        /// along the model's positive Z axis with length 1000. The Fire results are ignored here,
        /// unlike in AuxiliaryFire.
        /// </summary>
        public override void MainFire()
        {
            var transform_matrix = Matrix.CreateTranslation(m_main_laser) * this.Model.World;
            m_main_laser_manager.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_left_laser1) * this.Model.World;
            m_left_laser_manager1.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_left_laser2) * this.Model.World;
            m_left_laser_manager2.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_left_laser3) * this.Model.World;
            m_left_laser_manager3.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_left_laser4) * this.Model.World;
            m_left_laser_manager4.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_right_laser1) * this.Model.World;
            m_right_laser_manager1.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_right_laser2) * this.Model.World;
            m_right_laser_manager2.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_right_laser3) * this.Model.World;
            m_right_laser_manager3.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

            transform_matrix = Matrix.CreateTranslation(m_right_laser4) * this.Model.World;
            m_right_laser_manager4.Fire(transform_matrix.Translation, this.Model.World.Forward * -1000, this.Model.World);

        }

        /// <summary>
        /// Launches one rocket from the rocket mount at half the laser speed (Forward times -500),
        /// but only if any rockets remain. The count drops only when the manager's Fire returns
        /// true, so a refused launch costs nothing. With RocketsNumber at 0, Fire is not called at
        /// all.
        /// </summary>
        public override void AuxiliaryFire()
        {
            if (this.RocketsNumber > 0)
            {
                // Same local-to-world step as for the lasers, written as two statements.
                var transform_matrix = Matrix.CreateTranslation(m_rocket);
                transform_matrix *= this.Model.World;

                if (m_rocket_manager.Fire(transform_matrix.Translation, this.Model.World.Forward * -500, this.Model.World))
                {
                    this.RocketsNumber--;
                }
            }
        }
    }
}
