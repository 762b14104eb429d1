/*
 * Runs a fixed pipe hazard on a timed loop instead of the saw's fall and roll. It rests with
 * steam, prepares with different steam, then fires and burns the hero, each phase lasting 1.3 s
 * before the next. The three phases share one countdown, m_time_remaining, which each phase's
 * Begin resets. Spawn places the pipe at a fixed offset and enters rest; Update advances the state
 * machine and, unless dead, keeps all three emitters oriented and placed at the pipe's effect
 * offset. Death hides the pipe and stops every emitter.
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
    class NPCPipeObject : NPCObject
    {
        #region CONSTANTS
        static readonly string PIPE_FILE_NAME = "pipe_standart";

        /// <summary>
        /// Rest, prepare and fire each last 1.3 s, so one full cycle takes about 3.9 s.
        /// </summary>
        const float AT_REST_DURATION = 1.3f;
        const float PREPARING_DURATION = 1.3f;
        const float FIRING_DURATION = 1.3f;
        /// <summary>
        /// Spawn shifts the pipe 1.42 units along -X from the given position.
        /// </summary>
        static readonly Vector3 DEFAULT_OFFSET = new Vector3(-1.42f, 0, 0);    
        #endregion
 
        #region Member data

        float m_time_remaining;
        /// <summary>
        /// Prepare phase between rest and fire; it is built in Initialize because CreateStates only
        /// makes the stand, attack and dead states.
        /// </summary>
        EvStateTemplate<NPCBase> m_intermediate_state;

        EvParticlesSystem m_fire_particles_system;
        EvParticlesEmitter m_fire_particles_emitter;
        #endregion


        /// <summary>
        /// The hero takes fire damage only within 0.5 units of the pipe along Z.
        /// </summary>
        const float DAMAGES_DISTANCE = 0.5f;

        #region Constructor

        public NPCPipeObject(EvEngine a_engine, SpawnManager a_manager)
            : base(a_engine, a_manager)
        {
            m_npc_type = SpwanConfigSettings.NPCType.PIPE;
        }

        #endregion

        #region IEvGameComponent Members

        public override void Initialize()
        {
            CreateStates();

            // The prepare phase has its own Begin, Update and End handlers: StateStandUpdate
            // enters it, and it hands over to the attack state.
            m_intermediate_state = new EvStateTemplate<NPCBase>();
            m_intermediate_state.Set(
                (NPCBase)this,
                new EvStateTemplate<NPCBase>.PFNSTATE(StatePrepareAttackBegin),
                new EvStateTemplate<NPCBase>.PFNSTATET(StatePrepareAttackUpdate),
                new EvStateTemplate<NPCBase>.PFNSTATE(StatePrepareAttackEnd),
                "STATE OBJECT SPAWNING/STANDING");

            // Effect origin and orientation are set here only; this class's Spawn leaves them
            // alone, unlike the saw's.
            m_fx_offset = new Vector3(0.25f, 1f, 0.25f);

            m_fx_rotation = Matrix.CreateRotationY(MathHelper.ToRadians(180.0f));
        }

        public override void InitModels()
        {
            m_model = m_engine.CreateModel(PIPE_FILE_NAME, m_manager.Game.ContentManager);

            m_hit_particles_system = m_engine.CreateParticleSystem("vapeur_repos", m_manager.Game.ContentManager);
            m_hit_particles_emitter = new EvParticlesEmitter(m_hit_particles_system);

            m_hit_guard_particles_system = m_engine.CreateParticleSystem("vapeur_prepa", m_manager.Game.ContentManager);
            m_hit_guard_particles_emitter = new EvParticlesEmitter(m_hit_guard_particles_system);

            m_fire_particles_system = m_engine.CreateParticleSystem("vapeur_explosion", m_manager.Game.ContentManager);
            m_fire_particles_emitter = new EvParticlesEmitter(m_fire_particles_system);

            // Parked far below the scene until Spawn.
            this.Position = new Vector3(0f, -1000f, 0);
        }

        #endregion

        #region Create States

        #region StateStand

        protected override  void StateStandBegin()
        {
            m_time_remaining = AT_REST_DURATION;
            // Starts the resting steam and resets the shared countdown.
            m_hit_particles_emitter.Start(m_model.Position + m_fx_offset, m_engine.GameTime);   
        }

        #region StateStandUpdate
        protected override  void StateStandUpdate(GameTime a_game_time)
        {
            m_time_remaining -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            // For example, with 1.3 s left at 60 updates per second, the switch comes on about the
            // 79th update.
            if (m_time_remaining < 0f)
            {
                m_FSM.GoToState(m_intermediate_state);
            }
        }
        #endregion

        /// <summary>
        /// Leaving rest stops the resting steam.
        /// </summary>
        protected override  void StateStateEnd()
        {
            m_hit_particles_emitter.Stop();    
        }
        
        #endregion

        #region StateAttack
        protected  override void StateAttackBegin()
        {
              // Drops any cue still playing, so only one cue reference is kept.
              if (m_3d_sound != null && !m_3d_sound.IsDisposed && m_3d_sound.IsPlaying)
            {
                m_3d_sound.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                m_3d_sound = null;
            }

            m_time_remaining = FIRING_DURATION;
            m_fire_particles_emitter.Start(this.Position + m_fx_offset, m_engine.GameTime);

            // The fire sound plays only when the hero is within 24 units along Z.
            if (Math.Abs(this.Position.Z - m_manager.Game.Hero.Position.Z) < (4 * 6 * 1f))
            {
                m_3d_sound = m_engine.SoundManager.Play3DCue("fire flaming", this);
            }
         }

        #region StateAttackUpdate
        protected override  void StateAttackUpdate(GameTime a_game_time)
        {
            Vector3 orientatation = m_model.Position + m_fx_offset;
            // Damage of 10/12 (about 0.83) is dealt on every update in range, not per second; the
            // pipe's effect point is passed as the hit origin.
            if (Math.Abs(m_manager.Game.HeroPosition.Z - this.Position.Z) < DAMAGES_DISTANCE)
            {
                m_manager.Game.Hero.OnHit(BaseGame.StrokeType.FIRE_HIT, 10f / 12f, ref orientatation);
            }

            m_time_remaining -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            if (m_time_remaining < 0f)
            {
                // Firing returns to rest, restarting the cycle.
                m_FSM.GoToState(m_state_stand);
            }
        }
        #endregion

        protected override  void StateAttackEnd()
        {
            // Stops the flames and the fire sound on leaving the fire phase.
            m_fire_particles_emitter.Stop();

            if (m_3d_sound != null && !m_3d_sound.IsDisposed && m_3d_sound.IsPlaying)
            {
                m_3d_sound.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                m_3d_sound = null;
            }
        }
        
        #endregion

        #region StateDead
        protected override  void StateDeadBegin()
        {
            // All emitters stop and the pipe hides at once, so StateDeadUpdate has nothing left to
            // do.
            m_hit_particles_emitter.Stop(false);
            m_hit_guard_particles_emitter.Stop(false);
            m_fire_particles_emitter.Stop(false);
            m_model.Visible = false;
            base.Visible = false;
        }

        protected override  void StateDeadUpdate(GameTime a_game_time)
        {}

        protected override  void StateDeadEnd()
        {
            // Shows the pipe again and refills life so the instance can be reused.
            m_model.Visible = true;
            base.Visible = true;
            m_total_life = StartLife;
        }
        #endregion

        #endregion

        #region Spawn
        //Args: position where to appear, 
        internal override NPCBase Spawn(Vector3 a_position)
        {

                // Unlike the saw there is no side choice: the pipe always takes the same offset,
                // then rests.
                m_model.Position = a_position + DEFAULT_OFFSET;

            m_FSM.GoToState(m_state_stand);

            return this;
        }

        #endregion

        #region Update & rendering

        public override void Update(GameTime gameTime)
        {
            m_FSM.Update(gameTime);
            if (!m_FSM.IsState(m_state_dead))
            {
                // Each emitter follows the model's world orientation combined with the 180° Y turn
                // in m_fx_rotation.
                m_hit_particles_emitter.Orientation = m_model.World * m_fx_rotation;
                m_hit_particles_emitter.Update(gameTime, m_model.Position + m_fx_offset);

                m_hit_guard_particles_emitter.Orientation = m_model.World * m_fx_rotation;
                m_hit_guard_particles_emitter.Update(gameTime, m_model.Position + m_fx_offset);

                m_fire_particles_emitter.Orientation = m_model.World * m_fx_rotation;
                m_fire_particles_emitter.Update(gameTime, m_model.Position + m_fx_offset);
            }
        }

        #endregion

        #region intermediate state for prepare attacking
        protected  void StatePrepareAttackBegin()
        {
            // Starts the preparing steam and resets the shared countdown.
            m_hit_guard_particles_emitter.Start(m_model.Position + m_fx_offset, m_engine.GameTime);     
            m_time_remaining = PREPARING_DURATION;
        }

        protected  void StatePrepareAttackUpdate(GameTime a_game_time)
        {
            m_time_remaining -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            if (m_time_remaining < 0f)
            {
                // Once the prepare time runs out, the pipe fires.
                m_FSM.GoToState(m_state_attack);
            }
        }

        protected  void StatePrepareAttackEnd()
        {
            m_hit_guard_particles_emitter.Stop(false);        
        }
		#endregion

    }
}
