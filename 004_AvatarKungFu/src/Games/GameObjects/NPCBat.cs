/*
 * Drives an avatar enemy that fights with a bat attached to an avatar bone, reusing the knife
 * thrower's setup with its own animation table, range and life. While standing it loops an idle
 * animation and calls GetCloseAndAttack, which relies on IsHeroWithinAttackRange. While attacking
 * it plays one of two swings and hooks three animation events: strike start records the bat tip
 * and time, strike end turns the tip's travel into a velocity for the game's hit test, and
 * animation end returns to stand. Update rebuilds the world bat capsule each frame for those
 * callbacks, and nearby hero kicks or jump attacks that face it send it to guard.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio;
using Calvovio.EvHelpers;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvSound;

using EvSharedStruct;

namespace AvatarKungFu.Games.GameObjects
{
    class NPCBat : NPCKnifeThrower
    {
        #region CONSTANTS
        private static readonly string BAT_DESC_FILE_NAME = "BatGuy";
        /// <summary>
        /// Bone the weapon model is mounted on; the constructor hands it and
        /// HANDLING_BAT_BONE_OFFSET to the base as the weapon attachment.
        /// </summary>
        const AvatarBone BONE_HANDLING_BAT = (AvatarBone)49;
        /// <summary>
        /// Rotation followed by translation, in XNA's row-vector order, placing the bat model
        /// relative to the holding bone.
        /// </summary>
        private static readonly Matrix HANDLING_BAT_BONE_OFFSET = Matrix.CreateFromYawPitchRoll(-0.339f, -1.555f, 3.445f) * Matrix.CreateTranslation(0.035f, 0.062f, 0.291f);

        // BAT Strike include Geometric "capsule" which allow to bound an object
        const float BAT_LENGTH = 0.45f;
        /// <summary>
        /// Length and radius shape the capsule built in Initialize: a segment from 0.04 below to
        /// 0.45 above the weapon origin, swept with radius 0.04.
        /// </summary>
        const float BAT_RADIUS = 0.04f;

        // smooth the transition between stand and attack animation
        // The time a new animation needs to blend into the current animation.
        const float DEFAULT_BLEND_TIME_TO_BAT = 0.16f;

        // Speed of the attack animations. 1.0f is a nominal, but other values 
        // can be used to increase/decrease the speed.
        const float BAT_ATTACK_SPEED_FACTOR = 1f;

        //Manage zone of collisions
        static readonly Matrix BAT_OFFSET_FAR =  Matrix.CreateTranslation(0f, 0, 0.7f);
        static readonly Matrix BAT_OFFSET_MIDDLE = Matrix.CreateTranslation(0f, 0, 0.5f);
        static readonly Matrix BAT_OFFSET_NEAR = Matrix.CreateTranslation(0f, 0, 0.3f);
        static readonly Matrix BAT_OFFSET_CLOSE = Matrix.CreateTranslation(0f, 0, 0.1f);

        static Vector3 OFFSET_FAR = new Vector3(0,0,0.9f);
        static Vector3 OFFSET_MIDDLE =new Vector3(0,0,0.7f);
        static Vector3 OFFSET_NEAR = new Vector3(0, 0, 0.5f);
        static Vector3 OFFSET_CLOSE = new Vector3(0, 0, 0.3f);

        /// <summary>
        /// Animation indices handed to the base through m_animation_array; 25, 26, 23 and 24 are
        /// also used directly as the guard, stand and two swing animations.
        /// </summary>
        public static readonly int [] NPC_BAT_ANIMATION_ARRAY = new int [] 
            {
                0, 4, 9, 17, 18, 28, 29, 25, 23, 24, 26
            };
        #endregion

        #region Constructor
        public NPCBat(EvEngine a_engine, SpawnManager a_manager)
            : base(a_engine, a_manager)
        {
            m_npc_type = SpwanConfigSettings.NPCType.BAT;

            m_avatar_desc_file_name = BAT_DESC_FILE_NAME;
             m_weapon_name = "bate";
            m_weapon_offset = HANDLING_BAT_BONE_OFFSET;
            m_weapon_bone =BONE_HANDLING_BAT;

            //zone & collision (animation)
            //Manage zone of collisions
            m_min_attack_range = 1.182f;
            m_max_attack_range = 1.3f;

            StartLife = 300;
            m_on_hit_enable = false; 

            m_guard_animation_index = 25;

            m_animation_array = NPC_BAT_ANIMATION_ARRAY;

            // The delegates are created once here and reused by every StateAttackBegin, rather
            // than being allocated for each swing.
            _EndOfBatStrike = new EvAvatarAnimation.AnimationCallBack(EndOfBatStrike);
            _OnNPCBatStartStrikeCB = new EvAvatarAnimation.AnimationCallBack(OnNPCBatStartStrikeCB);
            _OnNPCBatStrikeCB = new EvAvatarAnimation.AnimationCallBack(OnNPCBatStrikeCB);
        }
        #endregion

        #region Standart Calvovio methods overload (front-end specific)

        protected override void DrawDebugCollisionCapsule(GameTime gameTime)
        {
        }

        #endregion       

        #region Toss Knife animation manipulation

        #region overrided interface

        // Here if the Hero has started a high striking action, we want to compute  if the NPC need to guard itself
        // We will put the NPC in a guard position next state update according if the striking distance is negative
       internal override void HeroHighAttackBegin(Vector3 a_hero_position, BaseGame.StrokeType a_stroke_type)
        {
            // Only kicks and jump punches can trigger a guard; every other stroke type is ignored.
            if ((a_stroke_type == BaseGame.StrokeType.HIGH_KICK) ||
                (a_stroke_type == BaseGame.StrokeType.LOW_KICK) ||
                (a_stroke_type == BaseGame.StrokeType.JUMP_KICK) ||
                (a_stroke_type == BaseGame.StrokeType.JUMP_PUNCH))
            {
                float hero_to_npc_z_distance = a_hero_position.Z - this.Position.Z;
                // The 1.3000001 bound sits just above m_max_attack_range, so a hero at exactly 1.3
                // still counts; an NPC that is dead or already guarding is left alone.
                if (Math.Abs(hero_to_npc_z_distance) < 1.3000001f &&
                    !m_FSM.IsState(m_state_dead) && !m_FSM.IsState(m_state_guard))
                {
                    // The NPC guards only when the hero faces it. For example, hero Z=1 and NPC
                    // Z=2 give -1, and with HeroDirection > 0 the hero points toward the NPC, so
                    // it guards. The same hero facing the other way does nothing.
                    if (hero_to_npc_z_distance < 0 && m_manager.Game.HeroDirection > 0
                        || hero_to_npc_z_distance > 0 && m_manager.Game.HeroDirection < 0)
                    {
                        m_FSM.GoToState(m_state_guard);                       
                    }
                }
            }
        }

       internal override void HeroHighAttackEnd(Vector3 a_hero_position)
        {
            // Releases the guard taken in HeroHighAttackBegin; any other live state keeps running.
            if (!m_FSM.IsState(m_state_dead) )
            {
                if (m_FSM.IsState(m_state_guard))
                {
                    m_FSM.GoToState(m_state_stand); 
                }
            }
        }
        #endregion


        #endregion

        #region StateBat
        #region StandState
        /// <summary>
        /// With d the absolute Z distance, returns 0 when 1.182 &lt; d &lt; 1.3, returns 1 when d ≥
        /// 1.3, and for d ≤ 1.182 returns -1 if the game allows moving away from the hero,
        /// otherwise 0. Example: hero Z=2 and NPC Z=0.5 give d=1.5, so the result is 1.
        /// </summary>
        protected override int IsHeroWithinAttackRange()
        {
            float z_distance = m_manager.Game.HeroPosition.Z - m_avatar.Position.Z;
            z_distance = Math.Abs(z_distance);
            if (z_distance > m_min_attack_range)
            {
                if (z_distance < m_max_attack_range)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                //we check if we can avoid hero
                //current direction
                return m_manager.Game.NPCCanGoForward(Position, (m_avatar.Position.Z - m_manager.Game.HeroPosition.Z) > 0 ? 1 : -1, this) ? -1 : 0;
            }
        }

        protected override void StateStandBegin()
        {
            // Loops animation 26 with a short 0.08 s blend, then clears the end-of-animation
            // callback so EndOfBatStrike cannot fire while standing.
            m_avatar.PlayAnimation(26, true, 0.08f);
            m_avatar.RemoveCurrentAnimationCallback(EvAnimationEventName.EndOfAnimation);
            m_avatar.CurrentAnimationSpeedFactor = BAT_ATTACK_SPEED_FACTOR;
        }

        protected override void StateStandUpdate(GameTime a_game_time)
        {
            GetCloseAndAttack();
        }
        #endregion

        #region StateAttack

        protected override void StateAttackBegin()
        {
            LookAtHero();

            // Picks animation 23 when the random byte is 0, otherwise 24.
            if (EvRandom.GetRandomByte(0, 2) == 0)
            {
                m_avatar.PlayAnimation(23, false, DEFAULT_BLEND_TIME_TO_BAT);
            }
            else
            {
                m_avatar.PlayAnimation(24, false, DEFAULT_BLEND_TIME_TO_BAT);
            }

            // These three hooks drive the strike: the woosh and start sample, then the hit report,
            // then the return to stand.
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.EndOfAnimation, _EndOfBatStrike);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.NPCStartStrike, _OnNPCBatStartStrikeCB);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.NPCEndStrike, _OnNPCBatStrikeCB);

            m_avatar.CurrentAnimationSpeedFactor = BAT_ATTACK_SPEED_FACTOR;
        }
        EvAvatarAnimation.AnimationCallBack _EndOfBatStrike;


        protected void OnNPCBatStartStrikeCB()
        {
            m_engine.SoundManager.Play3DCue("woosh", this);

            // Samples the bat's P1 point and the current time; OnNPCBatStrikeCB uses them as the
            // start of the swing, so it must fire after this callback.
            m_start_strike_bone = m_world_bat_capsule.P1;
            m_time = m_engine.GameTime.TotalGameTime;
        }

        EvAvatarAnimation.AnimationCallBack _OnNPCBatStartStrikeCB;
        Vector3 m_start_strike_bone;
        TimeSpan m_time;

        protected void OnNPCBatStrikeCB()
        {
            Vector3 p1 = m_world_bat_capsule.P1;
            Vector3 p2 = m_world_bat_capsule.P2;


            // Gives the average velocity of P1 over the swing. For example, P1 moving (0,0,0.6) in
            // 0.2 s gives v = (0,0,3) units per second. The capsule segment, this velocity and
            // damage 200 go to NPCAttack as a BAT_HIT.
            Vector3 v = p1 - m_start_strike_bone;
            v /= (float)(m_engine.GameTime.TotalGameTime.TotalSeconds - m_time.TotalSeconds);

            m_manager.Game.NPCAttack(p1, p2, BaseGame.StrokeType.BAT_HIT, 200f, v);
        }

        EvAvatarAnimation.AnimationCallBack _OnNPCBatStrikeCB;

        protected override void StateAttackEnd()
        {
        }
        #endregion

        #region State_Die_:end
        protected override void StateDeadEnd()
        {
            base.StateDeadEnd();
            // Life is refilled and the weapon hidden by EndOfDeathCB is shown again, so a reused
            // instance starts whole.
            m_total_life = StartLife;

            //unhide weapon (knife) (which is hidden during death)
            m_weapon_model.Visible = true;

            // The % operator binds before +, so level 7 plays cue "Boss2"; for non-negative levels
            // the suffix cycles from 0 to 4.
            m_engine.SoundManager.Play3DCue("Boss" + m_manager.Game.CurrentLevel % 5, this);
        }


        protected void EndOfBatStrike()
        {
            // Fired by the EndOfAnimation hook set in StateAttackBegin; it returns the NPC to the
            // looping stand.
            m_FSM.GoToState(m_state_stand);
        }
        #endregion
        #region overridden Callback
        protected override void EndOfDeathCB()
        {
            base.EndOfDeathCB();

            // Hides the bat once the death animation ends; StateDeadEnd shows it again.
            m_weapon_model.Visible = false;        
        }
        #endregion
        #endregion

        #region overridden Update

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Runs after base.Update so the weapon model's World holds this frame's pose; the
            // strike callbacks read the resulting world capsule.
            m_world_bat_capsule = m_body_bat_capsule.Transform(m_weapon_model.World);
        }
        #endregion

        #region BAT collisions management
 
       /// <summary>
       /// The body capsule is fixed in weapon space; the world capsule is its per-frame transform.
       /// </summary>
       EvCapsule m_body_bat_capsule, m_world_bat_capsule;

       #endregion 


        #region Initialize

        public override void Initialize()
        {
            base.Initialize();

            m_body_bat_capsule = new EvCapsule(Vector3.Down * BAT_RADIUS, Vector3.Up * BAT_LENGTH, BAT_RADIUS);
            // The world capsule starts as a copy of the body shape, so it is non-null before the
            // first Update.
            m_world_bat_capsule = new EvCapsule(Vector3.Down * BAT_RADIUS, Vector3.Up * BAT_LENGTH, BAT_RADIUS);
        }

        #endregion         
    }
}
