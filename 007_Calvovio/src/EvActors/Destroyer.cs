/*
 * Builds and runs one ship type from a settings asset that gives its camera positions, side,
 * stats, weapon and reactor offsets and its reactor particle effect. Two projectile managers fire
 * lasers and rockets from muzzle offsets carried into world space by the model's transform, and
 * the Opponents setter hands both managers the same target list. Four reactor emitters share one
 * particle system: LoadContent starts them and caches the effect's base timing values, Update
 * moves them with the ship and rescales those values by engine speed, Die stops them and Respawn
 * restarts them. LoadContent must run before Update, or the cached values stay 0 and every trail
 * gets zero lifetime.
 */
using System.Collections.Generic;
using System.IO;

using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvPhysics;
using EvSharedStruct;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Calvovio.EvActors
{
    /// <summary>
    /// Classe definissant le destroyer (1er vaisseau)
    /// </summary>
    public class Destroyer : EvSpaceGameShip
    {
        #region ATTRIBUTES

        /// <summary>
        /// On utilise un gestionnaire de projectiles différent pour chaque projectile du vaisseau
        /// </summary>
        EvProjectilesManager<BigLaser> m_laser_manager;
        /// <summary>
        /// Rockets get a separate manager so their cooldown and pool stay apart from the laser's.
        /// </summary>
        EvProjectilesManager<Rocket> m_rocket_manager;

        /// <summary>
        /// 2 position particulière à chacune des armes
        /// </summary>
        Vector3 m_laser;
        /// <summary>
        /// Offsets are in model space and are turned into world positions each time they are used.
        /// </summary>
        Vector3 m_rocket;
        Vector3 m_reactor1, m_reactor2, m_reactor3, m_reactor4;

        /// <summary>
        /// Shared by all four reactor emitters, so a change to its effect parameters affects every
        /// trail at once.
        /// </summary>
        EvParticlesSystem m_reactor_trail_system;
        EvParticlesEmitter m_reactor_emitter1;
        EvParticlesEmitter m_reactor_emitter2;
        EvParticlesEmitter m_reactor_emitter3;
        EvParticlesEmitter m_reactor_emitter4;

        #endregion

        #region Particle system animation

        /// <summary>
        /// Base values read once from the effect, kept so Update can scale from them instead of
        /// from values it already scaled.
        /// </summary>
        float m_particle_lifetime;
        float m_particle_key1, m_particle_key2;

        #endregion Particle system animation

        public override double RocketCooldown
        {
            // Fraction of the rocket cooldown that has passed, capped at 1 and cast to double so
            // the ratio is fractional: 300 elapsed of a 1200 cooldown gives 0.25, and 1500 elapsed
            // gives 1.0.
            get { return System.Math.Min((double)m_rocket_manager.FireElapsed / (double)m_rocket_manager.FireCooldown, 1.0f); }
        }

        /// <summary>
        /// Propriété qui permet aux projectiles du vaisseau de connaître les vaisseaux cibles
        /// </summary>
        public override List<EvSpaceGameShip> Opponents
        {
            get 
            {
                return base.Opponents;
            }

            set
            {
                // The base list is stored first so the getter returns the same list the managers
                // receive.
                base.Opponents = value;

                // Both managers get the same list instance, so their projectiles see the same
                // targets as the ship.
                m_laser_manager.Ships = value;
                m_rocket_manager.Ships = value;
            }
        }

            #region CONSTRUCTOR

        /// <summary>
        /// Constructeur du vaisseau.
        /// </summary>
        /// <param name="an_engine">Moteur du jeu</param>
        /// <param name="a_file_path">Fichier des caractéristiques du vaisseau</param>
        /// <param name="a_content_manager">Gestionnaire de contenu</param>
        public Destroyer(EvEngine an_engine, string a_file_path, ContentManager a_content_manager)
            :base (an_engine, a_content_manager)
        {
            // Chargement du modèle contenant les caractéristiques du vaisseau
            DestroyerSettings destroyer_settings = a_content_manager.Load<DestroyerSettings>(Path.Combine(EvDirectories.ContentDirectory, "ShipSettings\\" + a_file_path));

            InsideCameraPosition = destroyer_settings.m_ship_inside_view;
            NearCameraPosition = destroyer_settings.m_ship_near_view;
            FarCameraPosition = destroyer_settings.m_ship_far_view;
            ZoomPosition = destroyer_settings.m_ship_zoom;
            // Side must be set before the managers and model below, which read it; "Red" picks
            // dest01 and any other value picks dest02.
            Side = destroyer_settings.m_ship_side;


            // Création des gestionnaires de projectiles du vaisseau
            m_laser_manager = new EvProjectilesManager<BigLaser>(an_engine, 8, Side, a_content_manager);
            m_rocket_manager = new EvProjectilesManager<Rocket>(an_engine, 2, Side, a_content_manager);

            // Modèle graphique du vaisseau
            if (Side == "Red")
                Model = Engine.CreateModel("Ships\\dest01", a_content_manager);
            else
                Model = Engine.CreateModel("Ships\\dest02", a_content_manager);


            // Caractéristiques propres au vaisseau
            Life = destroyer_settings.m_ship_life;
            MaxRockets = destroyer_settings.m_ship_max_rockets;
            Mass = (float)destroyer_settings.m_ship_mass;
            Thrust = destroyer_settings.m_ship_thrust;
            MaxSpeed = destroyer_settings.m_ship_max_speed;
            TurningCoefficient = destroyer_settings.m_ship_turning_coefficient;
            // These cooldowns also drive RocketCooldown's ratio.
            m_laser_manager.FireCooldown = destroyer_settings.m_ship_main_fire_cooldown;
            m_rocket_manager.FireCooldown = destroyer_settings.m_ship_auxiliary_fire_cooldown;
            
            // The magazine starts full; the base Respawn refills it to MaxRockets as well.
            RocketsNumber = MaxRockets;

            m_laser = destroyer_settings.m_ship_laser;
            m_rocket = destroyer_settings.m_ship_rocket;
            m_reactor1 = destroyer_settings.m_ship_reactor1;
            m_reactor2 = destroyer_settings.m_ship_reactor2;
            m_reactor3 = destroyer_settings.m_ship_reactor3;
            m_reactor4 = destroyer_settings.m_ship_reactor4;

            // Active la physique du vaisseau
            Collision = Engine.AddPhysicObject(
                Mass,
                new Vector3(8, 4, 20),
                new Vector3(Model.Position.X, Model.Position.Y, Model.Position.Z),
                Quaternion.Identity,
                Vector3.Zero,
                true, Vector3.Zero);

            // Set only after AddPhysicObject, because the body exists only once the collision box
            // is created.
            Collision.m_body.AngularDamping = 0.1f;

            // Chargement des systèmes de particules
            m_reactor_trail_system = Engine.CreateParticleSystem(destroyer_settings.m_ship_reactor_particles, a_content_manager);
            // Each emitter has its own position but draws from the shared trail system.
            m_reactor_emitter1 = new EvParticlesEmitter(m_reactor_trail_system);
            m_reactor_emitter2 = new EvParticlesEmitter(m_reactor_trail_system);
            m_reactor_emitter3 = new EvParticlesEmitter(m_reactor_trail_system);
            m_reactor_emitter4 = new EvParticlesEmitter(m_reactor_trail_system);

            LeakSystem = Engine.CreateParticleSystem("fuite01", a_content_manager);
            ExplosionSystem = Engine.CreateParticleSystem("explosion01", a_content_manager);
            // The emitter starts on the leak system; the base Update switches it to
            // ExplosionSystem when the ship explodes, and the base Respawn switches it back to
            // LeakSystem.
            ExplosionEmitter = new EvParticlesEmitter(LeakSystem);

            // Son du vaisseau
            EngineSound = "moteur02";
            NozzleSound = "tuyere02";
            ExplosionSound = "explosion02";

            // Le vaisseau répare un point de dégâts toutes les 720 ms
            TimeForRepair = 720.0;
        }
        #endregion

        #region METHODS

        #region Initialize, Update, Draw et Init_settings

        protected override void LoadContent()
        {
            // Translating by the offset and then applying Model.World carries the reactor point
            // into world space: with an identity world, offset (0,0,10) gives (0,0,10).
            Matrix world_matrix = Matrix.CreateTranslation(m_reactor1) * Model.World;
            m_reactor_emitter1.Start(world_matrix.Translation, new GameTime());

            world_matrix = Matrix.CreateTranslation(m_reactor2) * Model.World;
            m_reactor_emitter2.Start(world_matrix.Translation, new GameTime());

            world_matrix = Matrix.CreateTranslation(m_reactor3) * Model.World;
            m_reactor_emitter3.Start(world_matrix.Translation, new GameTime());

            world_matrix = Matrix.CreateTranslation(m_reactor4) * Model.World;
            m_reactor_emitter4.Start(world_matrix.Translation, new GameTime());

            // Cached here because Update overwrites these same parameters every frame.
            m_particle_lifetime = m_reactor_trail_system.Settings.m_effect.Parameters["Life"].GetValueSingle();
            m_particle_key1 = m_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].GetValueSingle();
            m_particle_key2 = m_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].GetValueSingle();

            base.LoadContent();
        }

        public override void Update(GameTime a_game_time)
        {
            m_laser_manager.Update(a_game_time);
            m_rocket_manager.Update(a_game_time);

            // Orientation is set before Update so new particles are emitted aligned with the hull.
            m_reactor_emitter1.Orientation = Model.World;
            Matrix world_matrix = Matrix.CreateTranslation(m_reactor1) * Model.World;
            m_reactor_emitter1.Update(a_game_time, world_matrix.Translation);

            m_reactor_emitter2.Orientation = Model.World;
            world_matrix = Matrix.CreateTranslation(m_reactor2) * Model.World;
            m_reactor_emitter2.Update(a_game_time, world_matrix.Translation);

            m_reactor_emitter3.Orientation = Model.World;
            world_matrix = Matrix.CreateTranslation(m_reactor3) * Model.World;
            m_reactor_emitter3.Update(a_game_time, world_matrix.Translation);

            m_reactor_emitter4.Orientation = Model.World;
            world_matrix = Matrix.CreateTranslation(m_reactor4) * Model.World;
            m_reactor_emitter4.Update(a_game_time, world_matrix.Translation);


            // change the particle life time with speed_sound (sound effects)
            m_reactor_trail_system.Settings.m_effect.Parameters["Life"].SetValue(EngineSpeed * m_particle_lifetime);
            // Life and both key times are rescaled from their cached values by EngineSpeed: a
            // cached Life of 2.0 at speed 0.5 gives 1.0. The base class keeps the speed at 0.01 or
            // more while the reactor sound plays, and Die sets it to 0.
            m_reactor_trail_system.Settings.m_effect.Parameters["KeyOneTime"].SetValue(EngineSpeed * m_particle_key1);
            m_reactor_trail_system.Settings.m_effect.Parameters["KeyTwoTime"].SetValue(EngineSpeed * m_particle_key2);

            // The base Update copies Collision.Transform into Model.World only after the emitters
            // above were placed, so they follow the previous frame's transform.
            base.Update(a_game_time);
        }

        #endregion

        public override void Die(GameTime a_game_time)
        {
            // The trails are stopped before the base Die marks the ship dead and starts its
            // explosion emitter.
            m_reactor_emitter1.Stop();
            m_reactor_emitter2.Stop();
            m_reactor_emitter3.Stop();
            m_reactor_emitter4.Stop();

            base.Die(a_game_time);
        }

        /// <summary>
        /// Méthode qui replace le vaisseau à sa position initiale après 5 secondes de sa "mort"
        /// </summary>
        public override void Respawn()
        {
            // Model.World still holds the last transform from Update, so the emitters start at the
            // death spot. The spawn pose set by the base Respawn reaches the model on the next
            // Update, and the emitters follow it from then on.
            Matrix world_matrix = Matrix.CreateTranslation(m_reactor1) * Model.World;
            m_reactor_emitter1.Start(world_matrix.Translation, new GameTime());

            world_matrix = Matrix.CreateTranslation(m_reactor2) * Model.World;
            m_reactor_emitter2.Start(world_matrix.Translation, new GameTime());

            world_matrix = Matrix.CreateTranslation(m_reactor3) * Model.World;
            m_reactor_emitter3.Start(world_matrix.Translation, new GameTime());

            world_matrix = Matrix.CreateTranslation(m_reactor4) * Model.World;
            m_reactor_emitter4.Start(world_matrix.Translation, new GameTime());

            base.Respawn();
        }

        #region Utilisation des Armes

        /// <summary>
        /// On instancie une nouvelle Matrice qui permet l'instanciation de Laser avec les bons variables
        /// </summary>
        public override void MainFire()
        {
            // The muzzle offset is turned into world space the same way as the reactor points.
            Matrix world_matrix = Matrix.CreateTranslation(m_laser);
            world_matrix *= Model.World;

            // The velocity is Forward scaled by -1000, pointing opposite XNA's Forward vector;
            // passing Model.World also gives the projectile the ship's orientation.
            m_laser_manager.Fire(world_matrix.Translation, Model.World.Forward * (-1000), Model.World);
        }

        /// <summary>
        /// On instancie une nouvelle Matrice qui permet l'instanciation de Rocket.
        /// </summary>
        public override void AuxiliaryFire()
        {
            // With no rockets left the call does nothing until Respawn refills the magazine.
            if (RocketsNumber > 0)
            {
                Matrix world_matrix = Matrix.CreateTranslation(m_rocket);
                world_matrix *= Model.World;

                // A rocket is used up only when Fire reports success, so a shot refused by the
                // manager costs nothing: with 2 rockets, two accepted shots leave 0.
                if (m_rocket_manager.Fire(world_matrix.Translation, Model.World.Forward * (-500), Model.World))
                    RocketsNumber--;
            }
        }

        #endregion

        #endregion
    }
}
