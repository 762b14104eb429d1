/*
 * Runs a saw hazard through three states: it appears above and to one side of the spawn point,
 * falls to ground level, rolls along Z toward the hero and, once dead, sinks and hides. Spawn
 * picks the side from the hero's position and sets the matching spin, spark offset and spark
 * orientation; the roll direction is fixed when the attack begins. Update advances the state
 * machine and then, unless dead, spins the model by a fixed step, moves the sparks and tests the
 * scaled bounding sphere against the hero, dealing 25 damage and going dead on contact.
 */
using System;
using Microsoft.Xna.Framework;
using Calvovio;
using Calvovio.EvHelpers;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using EvSharedStruct;

namespace AvatarKungFu.Games.GameObjects
{
    /// <summary>
    /// Generic Kamikaze object. Spin on x axis
    /// </summary>
    class NPCObject : NPCBase
    {
        #region CONSTANTS
        static readonly string SAW_FILE_NAME = "scie";

        private const float FALL_SPEED = 3.0f;

        /// <summary>
        /// Spawn lifts the saw 3 units and shifts it 5 units along Z. With FALL_SPEED 3, a saw
        /// spawned at ground level drops from Y=3 to 0 in about one second.
        /// </summary>
        static readonly Vector3 SPAWN_OFFSET = new Vector3(0f, 3f, 0);

        protected const float SAW_SPAWN_DISTANCE_FROM_OFFSET = 5f;

        /// <summary>
        /// the kamikated spins- hence, we need an angular speed 
        /// </summary>
        const float SAW_ANGULAR_SPEED = 0.8166667f / 7;
        /// <summary>
        /// Ground height where falling ends and rolling starts.
        /// </summary>
        const float SAW_ALTITUDE = 0f;

        const float ATTACK_SPEED = 3.44619f;

        /// <summary>
        /// A dead saw sinks to this height before it is hidden.
        /// </summary>
        const float DEAD_SAW_ALTITUDE = -0.7f;

        static readonly Vector3 FX_OFFSET = new Vector3(0f, 0f, 0.5f);

        #endregion
 
        #region Member data

        protected EvModel m_model;
        /// <summary>
        /// Per-update spin step chosen in Spawn; it rotates the model about its X axis.
        /// </summary>
        private Matrix m_angular_matrix = Matrix.Identity;
        protected Vector3 m_fx_offset;
        protected Matrix m_fx_rotation = Matrix.Identity;

        /// <summary>
        /// Collision sphere in model space; it is scaled once in InitModels and moved into world
        /// space for each test.
        /// </summary>
        BoundingSphere m_collision_sphere;

        protected Microsoft.Xna.Framework.Audio.Cue m_3d_sound;

        #endregion


        /// <summary>
        /// Roll direction along Z, +1 or -1, fixed in StateAttackBegin.
        /// </summary>
        float m_attack_dir;

        public override float Direction
        {
            get
            {
                // Points opposite to the hero's direction.
                return -m_manager.Game.HeroDirection;
            }
        }

        public override Vector3 Position
        {
            get { return m_model.Position; }
            set { m_model.Position = value; }
        }


        #region Constructor

        public NPCObject(EvEngine a_engine, SpawnManager a_manager)
            : base(a_engine, a_manager)
        {
            m_npc_type = SpwanConfigSettings.NPCType.SAW;
        }

        #endregion

        #region IEvGameComponent Members

        public override void Initialize()
        {
            CreateStates();
        }

        public override void InitModels()
        {
            m_model = m_engine.CreateModel(SAW_FILE_NAME, m_manager.Game.ContentManager);

            m_hit_particles_system = m_engine.CreateParticleSystem("sparks_saw", m_manager.Game.ContentManager);
            m_hit_particles_emitter = new EvParticlesEmitter(m_hit_particles_system);
            // Parked far below the scene until Spawn places it.
            Position = new Vector3(0f, -1000f, 0);

            //Transform the collision box to fit with the scaliing
            m_collision_sphere = m_model.BoundingSphere;
            // Scales the model's sphere, centre and radius, by 0.7, so a radius of 1 becomes 0.7.
            m_collision_sphere = m_collision_sphere.Transform(Matrix.CreateScale(0.7f));
        }

        #endregion

        #region Create States

        #region CreateStates()
       
        protected override void CreateStates()
        {
            m_FSM = new EvFSMTemplate<NPCBase>((NPCBase)this);

            m_state_stand = new EvStateTemplate<NPCBase>();
            m_state_stand.Set(
                (NPCBase)this,
                new EvStateTemplate<NPCBase>.PFNSTATE(StateStandBegin),
                new EvStateTemplate<NPCBase>.PFNSTATET(StateStandUpdate),
                new EvStateTemplate<NPCBase>.PFNSTATE(StateStateEnd),
                "STATE OBJECT SPAWNING/STANDING");

            m_state_attack = new EvStateTemplate<NPCBase>();
            m_state_attack.Set(
                (NPCBase)this,
                new EvStateTemplate<NPCBase>.PFNSTATE(StateAttackBegin),
                new EvStateTemplate<NPCBase>.PFNSTATET(StateAttackUpdate),
                new EvStateTemplate<NPCBase>.PFNSTATE(StateAttackEnd),
                "STATE OBJECT ATTACKING");

            m_state_dead = new EvStateTemplate<NPCBase>();
            m_state_dead.Set(
                (NPCBase)this,
                new EvStateTemplate<NPCBase>.PFNSTATE(StateDeadBegin),
                new EvStateTemplate<NPCBase>.PFNSTATET(StateDeadUpdate),
                new EvStateTemplate<NPCBase>.PFNSTATE(StateDeadEnd),
                "STATE OBJECT OFF");
        }

        #endregion

        #region StateStand
        protected override void StateStandBegin()
        {
            m_3d_sound = m_engine.SoundManager.Play3DCue("saw", this);           
        }

        protected override  void StateStandUpdate(GameTime a_game_time)
        {
            Vector3 pos = m_model.Position;
            // Falls at 3 units per second until at or below ground, then snaps to ground and
            // starts attacking.
            if (pos.Y > SAW_ALTITUDE)
            {
                pos.Y -= FALL_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                pos.Y = SAW_ALTITUDE;
                m_FSM.GoToState(m_state_attack);
            }

            m_model.Position = pos;

        }


        protected override  void StateStateEnd()
        { }
        #endregion

        #region StateAttack
        protected  override void StateAttackBegin()
        {
            m_hit_particles_emitter.Start(m_model.Position, m_engine.GameTime);
            
            // Direction toward the hero at the start of the attack; the saw keeps it even after
            // the hero passes.
            m_attack_dir = ((m_manager.Game.Hero.Position.Z - this.Position.Z) >= 0f) ? 1f : -1f;
    
        }

        #region StateAttackUpdate
        protected override  void StateAttackUpdate(GameTime a_game_time)
        {
            // A saw more than 8 units from the hero along Z ends.
            if (Math.Abs(m_manager.Game.Hero.Position.Z - this.Position.Z) > 4 * 2f)
            {
                m_FSM.GoToState(m_state_dead);
            }
            else
            {
                Vector3 p = this.Position;
                // At 60 updates per second, for example, the saw advances about 0.057 units per
                // update.
                p.Z += ATTACK_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds * m_attack_dir;
                this.Position = p;

            } 
        }
        #endregion

        protected override  void StateAttackEnd()
        { }
        
        #endregion

        #region StateDead

        protected override  void StateDeadBegin()
        {
            // Stops the looping saw cue only while it is still alive and playing, then drops the
            // reference.
            if (m_3d_sound != null && !m_3d_sound.IsDisposed && m_3d_sound.IsPlaying)
            {
                m_3d_sound.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                m_3d_sound = null;
            }

            m_hit_particles_emitter.Stop();
        }

        protected override  void StateDeadUpdate(GameTime a_game_time)
        {
            Vector3 pos = m_model.Position;
            // Sinks at fall speed to -0.7, then hides both the model and the component.
            if (pos.Y <= DEAD_SAW_ALTITUDE)
            {
                pos.Y = DEAD_SAW_ALTITUDE;
                m_model.Visible = false;
                Visible = false;
            }
            else
            {
                pos.Y -= FALL_SPEED * (float)a_game_time.ElapsedGameTime.TotalSeconds;
            }
            m_model.Position = pos;

        }

        protected override  void StateDeadEnd()
        {
            // Undoes the hiding so the instance can be spawned again with full life.
            m_model.Visible = true;
            Visible = true;
            m_total_life = StartLife;
        }
        #endregion

        #endregion

        #region Spawn
        //Args: position where to appear, 
        internal override NPCBase Spawn(Vector3 a_position)
        {     
            Vector3 offset = SPAWN_OFFSET;
            // With the hero at a lower Z, the saw appears 5 units lower in Z with negative spin
            // and mirrored sparks; otherwise the reverse. For example, hero Z=0 and spawn Z=4 give
            // saw Z=-1, 3 units above the spawn height.
            if (m_manager.Game.HeroPosition.Z - a_position.Z < 0)
            {
                offset.Z -= SAW_SPAWN_DISTANCE_FROM_OFFSET;
                m_fx_offset = -FX_OFFSET;
                m_fx_rotation = Matrix.CreateRotationY(MathHelper.PiOver2);
                m_angular_matrix = Matrix.CreateRotationX(-SAW_ANGULAR_SPEED);
            }
            else
            {
                offset.Z += SAW_SPAWN_DISTANCE_FROM_OFFSET;
                m_fx_offset = FX_OFFSET;
                m_fx_rotation = Matrix.CreateRotationY(-MathHelper.PiOver2);
                m_angular_matrix = Matrix.CreateRotationX(SAW_ANGULAR_SPEED);
            }

            m_model.Position = a_position + offset;

            m_FSM.GoToState(m_state_stand);

            return this;
        }

        #endregion

        #region Update & rendering

        public override void Update(GameTime gameTime)
        {
            m_FSM.Update(gameTime);
            // Spin, sparks and collision run only while the saw is not dead.
            if (!m_FSM.IsState(m_state_dead))
            {
                // First, we want to rotate the saw and then to move it!
                Vector3 position = m_model.Position;

                // The fixed step applies once per Update, not once per second: about 0.117 radians
                // (0.8166667/7) each call. The position is reapplied afterwards so the spin leaves
                // the location unchanged.
                m_model.World = m_angular_matrix * m_model.World;
                m_model.Position = position;

                m_hit_particles_emitter.Orientation = m_fx_rotation;
                m_hit_particles_emitter.Update(gameTime, m_model.Position + m_fx_offset);

                Vector3 hit_normale;
                // A hit sends the saw to dead at once, and dead saws skip this test, so each spawn
                // damages the hero at most once.
                if (m_manager.Game.Hero.CollideWith(m_collision_sphere.Transform(m_model.World), out hit_normale))
                {
                    m_manager.Game.Hero.OnSawHit(25f, ref hit_normale);
                    m_FSM.GoToState(m_state_dead);
                }
            }
        }

        #endregion

        #region Turn to face hero
        /// <summary>
        /// Empty: the saw never turns toward the hero.
        /// </summary>
        protected override  void TurnToFaceHero(bool a_face_hero)
        {}
        #endregion

        #region IEvFxEntity Members

        public override Matrix World
        {
            get { return m_model.World ; }
        }

        public override Vector3 Forward
        {
            get { return m_model.World.Forward; }
        }
        #endregion
    }
}
