/*
 * A female enemy. Each new instance takes the next of four avatar description files in rotation,
 * using a counter shared by all instances. Its attack is a single animation played at 0.7 speed.
 * When the impact event fires, the right ankle's movement from the attack-begin pose to the impact
 * pose is sent to the game as a high kick dealing 10 damage. It raises its guard against certain
 * hero strokes when the hero is close and facing it, and it drops the guard when the hero's attack
 * ends.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using EvSharedStruct;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework;
using static Calvovio.EvGameEntity.EvAvatar.EvAvatarAnimation;
using Calvovio.EvHelpers;
using Calvovio.EvFiniteStateMachine;

namespace AvatarKungFu.Games.GameObjects
{
    class NPCBaseB : NPCBase
    {
        private static readonly string DESC_FILE_NAME = "girl_0";
        /// <summary>
        /// Static, so it keeps counting across every girl spawned and is never reset here.
        /// </summary>
        private static int m_girl_count = 0;
        public static readonly int[] NPC_BASE_B_ANIMATION_ARRAY = new int[] { 0, 4, 9, 17, 18, 11, 28, 29, 37 };
        private AnimationCallBack _EndOfAttackCB;
        private AnimationCallBack _OnNPCPunchCB;

        private const float B_ATTACK_SPEED_FACTOR = 0.7f;

        public NPCBaseB(Calvovio.EvEngine a_engine, SpawnManager a_manager) : base(a_engine, a_manager)
        {
            m_npc_type =  SpwanConfigSettings.NPCType.NORMAL_GIRL;
            // The suffix cycles from 0 to 3: the first girl uses "girl_00", the fourth "girl_03",
            // and the fifth "girl_00" again.
            m_avatar_desc_file_name = DESC_FILE_NAME + m_girl_count % 4;
            ++m_girl_count;
            m_guard_animation_index = 37;
            m_animation_array = NPC_BASE_B_ANIMATION_ARRAY;
            m_attack_radius = 0.90000004f;

            // The delegates are stored once so that each attack reuses them instead of converting
            // the method groups to new delegates every time.
            _EndOfAttackCB = EndOfAttackCB;
            _OnNPCPunchCB = OnNPCPunchCB;
        }

        protected override void StateAttackBegin()
        {
            LookAtHero();
            m_avatar.PlayAnimation(11, false, 0.08f);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.AttackEnd, _EndOfAttackCB);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.Impact, _OnNPCPunchCB);
            m_avatar.CurrentAnimationSpeedFactor = B_ATTACK_SPEED_FACTOR;
        }

        protected override void OnNPCPunchCB()
        {
            AvatarBone lbone = AvatarBone.AnkleRight;
            // The ankle translation at the attack-begin event and at the impact event give the
            // start and end points of the kick passed to NPCAttack.
            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.AttackBegin, ref m_tmp_bones_transforms);
            Vector3 lButTraHip = m_tmp_bones_transforms[(int)lbone].Translation;

            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.Impact, ref m_tmp_bones_transforms);
            Vector3 lButTra = m_tmp_bones_transforms[(int)lbone].Translation;

            m_manager.Game.NPCAttack(lButTraHip, lButTra,
                BaseGame.StrokeType.HIGH_KICK, 10f, Vector3.Zero);
        }

        internal override void HeroHighAttackBegin(Vector3 a_hero_position, BaseGame.StrokeType a_stroke_type)
        {
            // Only these four stroke types can make this NPC guard; any other stroke is ignored.
            if (a_stroke_type == BaseGame.StrokeType.HIGH_KICK
                || a_stroke_type == BaseGame.StrokeType.LOW_PUNCH
                || a_stroke_type == BaseGame.StrokeType.JUMP_KICK
                || a_stroke_type == BaseGame.StrokeType.JUMP_PUNCH)
            {
                // The NPC guards when it is within 1.3 units of the hero along Z, is neither dead
                // nor already guarding, and the hero's direction points toward it. For example,
                // with the hero at Z 4.0, the NPC at Z 5.0 and HeroDirection 1, ldifPos is -1.0
                // and the NPC guards.
                float ldifPos = a_hero_position.Z - Position.Z;
                if (Math.Abs(ldifPos) < 1.3000001f &&
                    !m_FSM.IsState(m_state_dead) &&
                    !m_FSM.IsState(m_state_guard))
                {
                    if ((ldifPos < 0f && m_manager.Game.HeroDirection > 0f) ||
                        (ldifPos > 0f && m_manager.Game.HeroDirection < 0f))
                    {
                        m_FSM.GoToState(m_state_guard);
                    }
                }
            }
        }

        internal override void HeroHighAttackEnd(Vector3 a_hero_position)
        {
            // The guard is only released if the NPC is alive and actually guarding, so NPCs in any
            // other state are left alone.
            if (!m_FSM.IsState(m_state_dead) &&
                m_FSM.IsState(m_state_guard))
            {
                m_FSM.GoToState(m_state_stand);
            }
        }
    }
}
