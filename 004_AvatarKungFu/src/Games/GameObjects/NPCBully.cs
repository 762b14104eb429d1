/*
 * A boss enemy on NPCBase with 1000 starting life, its own animation table and the on-hit reaction
 * turned off. Its attack is a chain of animations driven by callbacks. StateAttackBegin plays
 * animation 19, and EndOfAttackCB advances m_attack_index to chain animation 13 and then, only
 * when the hero is far enough away on Z, animation 36, before returning to standing. OnNPCPunchCB
 * samples one bone at two animation events and reports that segment to the game as an attack that
 * depends on the index. On death it restores its life and plays a level-dependent boss cue.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using EvSharedStruct;

using Calvovio;
using static Calvovio.EvGameEntity.EvAvatar.EvAvatarAnimation;
using Calvovio.EvFiniteStateMachine;


namespace AvatarKungFu.Games.GameObjects
{
    /// <summary>
    /// Boss of the Level yes o yes!
    /// </summary>
    class NPCBully : NPCBase
    {
        /// <summary>
        /// Speed factor applied to the chained animations 13 and 36; the first animation runs at
        /// 1.0.
        /// </summary>
        public const float BULLY_ATTACK_SPEED_FACTOR = 0.70f;
        public const float BULLY_CROUCH_ATTACK_SPEED_FACTOR = 0.70f;

        private static readonly string BULLY_DESC_FILE_NAME = "BlackGuy";

        /// <summary>
        /// Animation indices handed to the base class through m_animation_array in the constructor.
        /// </summary>
        public static readonly int[] NPC_BULLY_ANIMATION_ARRAY = new int[]{0, 4, 9
            , 17, 18, 19,  28 , 29, 13, 36};

        /// <summary>
        /// Position in the current attack chain: 0 while the first animation plays, 1 for the
        /// second and 2 for the third.
        /// </summary>
        private int m_attack_index = 0;

        /// <summary>
        /// Delegates are created once in the constructor, so each callback registration reuses the
        /// same instance instead of making a new one per attack.
        /// </summary>
        private AnimationCallBack _EndOfAttackCB;
        private AnimationCallBack _OnNPCPunchCB;

        public NPCBully(EvEngine a_engine, SpawnManager a_manager)
            : base(a_engine, a_manager)
        {
            m_npc_type = SpwanConfigSettings.NPCType.BULLY;
            this.m_avatar_desc_file_name = BULLY_DESC_FILE_NAME;
            this.m_on_hit_enable = false;
            StartLife = 1000;

            m_animation_array = NPC_BULLY_ANIMATION_ARRAY;

            _EndOfAttackCB = EndOfAttackCB;
            _OnNPCPunchCB = OnNPCPunchCB;
        }

        protected override void StateAttackBegin()
        {
            LookAtHero();
            // Reset so each attack state restarts the chain from the first animation.
            m_attack_index = 0;

            m_avatar.PlayAnimation(19, false, 0.08f);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.ENDING, _EndOfAttackCB);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.SECOND_ATTACK_EFFECT, _OnNPCPunchCB);
            m_avatar.CurrentAnimationSpeedFactor = 1.0f;
        }

        protected override void StateAttackUpdate(GameTime a_game_time)
        {
            LookAtHero();
        }

        protected override void StateAttackEnd()
        {
        }

        protected override void EndOfAttackCB()
        {
            m_attack_index++;

            // Each animation's ENDING callback lands here, so the index counts finished
            // animations.
            if (m_attack_index == 1)
            {
                m_avatar.PlayAnimation(13, false, 0.08f);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.ENDING, _EndOfAttackCB);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.SECOND_ATTACK_EFFECT, _OnNPCPunchCB);

                m_avatar.CurrentAnimationSpeedFactor = BULLY_ATTACK_SPEED_FACTOR;

            }else if(m_attack_index == 2 && Math.Abs(this.Position.Z - m_manager.Game.Hero.Position.Z) > 1.654f)
            {
                // Third animation only when the Z gap exceeds 1.654. For example, the bully at Z 0
                // with the hero at Z 2 gives 2, so 36 plays; with the hero at Z 1 the chain ends.
                m_avatar.PlayAnimation(36, false, 0.08f);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.ENDING, _EndOfAttackCB);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.SECOND_ATTACK_EFFECT, _OnNPCPunchCB);

                m_avatar.CurrentAnimationSpeedFactor = BULLY_ATTACK_SPEED_FACTOR;
            }
            else
            {
                // Reached after a short chain or after the third animation ends at index 3.
                m_FSM.GoToState(m_state_stand);
            }
        }


        protected override void OnNPCPunchCB()
        {
            // Bone 49 is the default, so index 2 also samples bone 49.
            AvatarBone a_bone = (AvatarBone)49;

            switch(m_attack_index)
            {
                case 0: 
                    a_bone = (AvatarBone)49;
                    break;
                case 1:
                    a_bone = (AvatarBone)15;
                    break;
            }

            // The same buffer is filled twice; the first translation is copied into a Vector3
            // before the second call overwrites it.
            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.FIRST_ATTACK_EFFECT, ref m_tmp_bones_transforms);

            Vector3 l_first_hand_position = m_tmp_bones_transforms[(int)a_bone].Translation;

            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.SECOND_ATTACK_EFFECT, ref m_tmp_bones_transforms);

            Vector3 l_second_hand_position = m_tmp_bones_transforms[(int)a_bone].Translation;

            // Index 2 matches no case, so animation 36 reports no attack here.
            switch (m_attack_index)
            {
                case 0://Kick And Punch
                    m_manager.Game.NPCAttack(l_first_hand_position, l_second_hand_position, BaseGame.StrokeType.HIGH_PUNCH, 250, Vector3.Zero);
                    break;
                case 1://Upper kick
                    m_manager.Game.NPCAttack(l_first_hand_position, l_second_hand_position, BaseGame.StrokeType.CROUCH_KICK, 100, Vector3.Zero);
                    break;

            }
        }

        protected override void StateDeadEnd()
        {
            base.StateDeadEnd();
            // Refills life to StartLife.
            this.m_total_life = StartLife;
            // CurrentLevel % 5 picks one of five cues; level 7 gives "Boss2".
            m_engine.SoundManager.Play3DCue("Boss" + ((BaseGame)m_manager.Game).CurrentLevel % 5, this);
 
        }

      
    }
}
