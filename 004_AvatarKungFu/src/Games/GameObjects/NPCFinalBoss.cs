/*
 * The final boss: an enemy with 1000 life that attacks with one of four three-hit combos chosen at
 * random. Each combo is four parallel arrays holding the animation, bone, stroke type and damage
 * for each hit. StateAttackBegin selects a set and plays its first hit. Each attack-end event then
 * chains the next hit through m_attack_index. After the third hit, the boss either plays animation
 * 36 when the hero is far away or returns to standing. It guards only when the hero repeats the
 * previous stroke type at close range. When its death ends, its life is refilled.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using EvSharedStruct;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework;
using static Calvovio.EvGameEntity.EvAvatar.EvAvatarAnimation;
using Calvovio.EvHelpers;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvSound;

namespace AvatarKungFu.Games.GameObjects
{
    class NPCFinalBoss : NPCBase
    {
        public static readonly int[] ANIMATIONS_BOSS_LIST =
            new int[]{
                0, 1, 2, 3, 4,
                9, 19, 11, 12, 13, 17,
                18, 20, 21, 22, 28, 36, 29, 37};

        private const int CROUCH_KICK_DAMAGES = 15;
        private const int CROUCH_PUNCH_DAMAGES = 21;
        private const int HIGH_KICK_DAMAGES = 28;
        private const int HIGH_PUNCH_DAMAGES = 42;

        private int m_attack_index;
        private AnimationCallBack _EndOfAttackCB;
        private AnimationCallBack _OnNPCPunchCB;
        private AnimationCallBack _EndOfBragCB;

        /// <summary>
        /// These point to one of the four combo sets below. All four arrays are read with the same
        /// m_attack_index, so they must stay equal in length and aligned hit by hit.
        /// </summary>
        private int[] m_current_combo;
        private int[] m_current_bones;
        private int[] m_current_damages;
        private BaseGame.StrokeType[] m_current_hit_type;

        /// <summary>
        /// For example, combo 0 plays animation 12 (bone 49, crouch punch, 21 damage), then 19
        /// (bone 49, high punch, 42), then 13 (bone 15, crouch kick, 15).
        /// </summary>
        private int[] m_combo0 = new int[3] { 12, 19, 13 };
        private int[] m_bones0 = new int[3] { 49, 49, 15 };
        private BaseGame.StrokeType[] m_hit_type0 = new BaseGame.StrokeType[3] { BaseGame.StrokeType.CROUCH_PUNCH, BaseGame.StrokeType.HIGH_PUNCH, BaseGame.StrokeType.CROUCH_KICK };
        private int[] m_damages0 = new int[3] { CROUCH_PUNCH_DAMAGES, HIGH_PUNCH_DAMAGES, CROUCH_KICK_DAMAGES };

        private int[] m_combo1 = new int[3] { 19, 12, 11 };
        private int[] m_bones1 = new int[3] { 49, 49, 11 };
        private BaseGame.StrokeType[] m_hit_type1 = new BaseGame.StrokeType[3] {BaseGame.StrokeType.HIGH_PUNCH, BaseGame.StrokeType.CROUCH_PUNCH, BaseGame.StrokeType.HIGH_KICK  };
        private int[] m_damages1 = new int[3] { HIGH_PUNCH_DAMAGES, CROUCH_PUNCH_DAMAGES, HIGH_KICK_DAMAGES };

        private int[] m_combo2 = new int[3] { 11, 13, 19 };
        private int[] m_bones2 = new int[3] { 11, 15, 49 };
        private BaseGame.StrokeType[] m_hit_type2 = new BaseGame.StrokeType[3] { BaseGame.StrokeType.HIGH_KICK, BaseGame.StrokeType.CROUCH_KICK, BaseGame.StrokeType.HIGH_PUNCH };
        private int[] m_damages2 = new int[3] { HIGH_KICK_DAMAGES, CROUCH_KICK_DAMAGES, HIGH_PUNCH_DAMAGES };

        private int[] m_combo3 = new int[3] { 13, 11, 12 };
        private int[] m_bones3 = new int[3] { 15, 11, 49 };
        private BaseGame.StrokeType[] m_hit_type3 = new BaseGame.StrokeType[3] { BaseGame.StrokeType.CROUCH_KICK, BaseGame.StrokeType.HIGH_KICK, BaseGame.StrokeType.CROUCH_PUNCH };
        private int[] m_damages3 = new int[3] { CROUCH_KICK_DAMAGES, HIGH_KICK_DAMAGES, CROUCH_PUNCH_DAMAGES };

        public NPCFinalBoss(Calvovio.EvEngine a_engine, SpawnManager a_manager) : base(a_engine, a_manager)
        {
            m_npc_type = SpwanConfigSettings.NPCType.BIG_BOSS;
            m_avatar_desc_file_name = null;
            m_guard_animation_index = 37;
            m_on_hit_enable = false;
            // The same value is restored into m_total_life in StateDeadEnd.
            StartLife = 1000;
            m_animation_array = ANIMATIONS_BOSS_LIST;
            _EndOfAttackCB = EndOfAttackCB;
            _OnNPCPunchCB = OnNPCPunchCB;
            _EndOfBragCB = EndOfBragCB;
            m_attack_radius = 0.7f;
        }

        public const float BIG_BOSS_ATTACK_SPEED_FACTOR = 0.7f;

        protected override void StateAttackBegin()
        {
            LookAtHero();
            m_attack_index = 0;
            // The cases 0 to 3 each select one combo set, and the index is reset to 0 beforehand
            // so every combo starts from its first hit.
            switch (EvRandom.GetRandomByte(0, 4))
            {
                case 0:
                    m_current_combo = m_combo0;
                    m_current_hit_type = m_hit_type0;
                    m_current_bones = m_bones0;
                    m_current_damages = m_damages0;
                    break;
                case 1:
                    m_current_combo = m_combo1;
                    m_current_hit_type = m_hit_type1;
                    m_current_bones = m_bones1;
                    m_current_damages = m_damages1;
                    break;
                case 2:
                    m_current_combo = m_combo2;
                    m_current_hit_type = m_hit_type2;
                    m_current_bones = m_bones2;
                    m_current_damages = m_damages2;
                    break;
                case 3:
                    m_current_combo = m_combo3;
                    m_current_hit_type = m_hit_type3;
                    m_current_bones = m_bones3;
                    m_current_damages = m_damages3;
                    break;
            }

            // The first hit plays at speed factor 1; the following hits in EndOfAttackCB play at
            // 0.7.
            m_avatar.PlayAnimation(m_current_combo[m_attack_index], false, 0.08f);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.AttackEnd, _EndOfAttackCB);
            m_avatar.SetNextAnimationCallback(EvAnimationEventName.Impact, _OnNPCPunchCB);
            m_avatar.CurrentAnimationSpeedFactor = 1;
        }

        protected override void StateAttackUpdate(GameTime a_game_time)
        {
            // The boss keeps turning toward the hero for the whole combo, not only at its start.
            LookAtHero();
        }

        /// <summary>
        /// This override is empty, so the base StateAttackEnd is not run for the boss.
        /// </summary>
        protected override void StateAttackEnd()
        {
        }

        /// <summary>
        /// This advances through the combo. For example, after hit 0 the index becomes 1 and
        /// combo[1] plays. After the third hit the index is 3, which equals Length. If the hero is
        /// more than 1.654 units away along Z, animation 36 plays and EndOfBragCB returns the boss
        /// to standing; otherwise it stands at once.
        /// </summary>
        protected override void EndOfAttackCB()
        {
            ++m_attack_index;
            if (m_attack_index < m_current_combo.Length)
            {
                m_avatar.PlayAnimation(m_current_combo[m_attack_index], false, 0.08f);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.AttackEnd, _EndOfAttackCB);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.Impact, _OnNPCPunchCB);
                m_avatar.CurrentAnimationSpeedFactor = BIG_BOSS_ATTACK_SPEED_FACTOR;
                return;
            }

            if (Math.Abs(Position.Z - m_manager.Game.Hero.Position.Z) > 1.654f)
            {
                m_avatar.PlayAnimation(36, false, 0.08f);
                m_avatar.SetNextAnimationCallback(EvAnimationEventName.AttackEnd, _EndOfBragCB);
                m_avatar.CurrentAnimationSpeedFactor = BIG_BOSS_ATTACK_SPEED_FACTOR;
                return;
            }

            m_FSM.GoToState(m_state_stand);
        }

        protected void EndOfBragCB()
        {
            m_FSM.GoToState(m_state_stand);
        }

        protected override void OnNPCPunchCB()
        {
            // The hit data is read with the current m_attack_index, which EndOfAttackCB only
            // increments when the animation ends. An impact therefore uses the data of the hit
            // that is playing.
            AvatarBone lbone = (AvatarBone)m_current_bones[m_attack_index];

            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.AttackBegin, ref m_tmp_bones_transforms);
            Vector3 lButTraHip = m_tmp_bones_transforms[(int)lbone].Translation;

            m_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.Impact, ref m_tmp_bones_transforms);
            Vector3 lButTra = m_tmp_bones_transforms[(int)lbone].Translation;

            m_manager.Game.NPCAttack(lButTraHip, lButTra,
                m_current_hit_type[m_attack_index],
                m_current_damages[m_attack_index],
                Vector3.Zero);
        }

        protected override void StateDeadEnd()
        {
            base.StateDeadEnd();
            // After the base death handling, life is refilled to StartLife. The cue name depends
            // on the level: level 7 plays "Boss2".
            m_total_life = StartLife;
            m_engine.SoundManager.Play3DCue("Boss"+ (m_manager.Game.CurrentLevel % 5), this);
        }

        protected override void StateGuardUpdate(Microsoft.Xna.Framework.GameTime a_game_time)
        {
            base.StateGuardUpdate(a_game_time);
        }

        internal override void HeroHighAttackBegin(Vector3 a_hero_position, BaseGame.StrokeType a_stroke_type)
        {
            // The boss guards only when the hero repeats the last stroke type that was recorded in
            // range, is within 1.3 units along Z and faces the boss, and the boss is neither dead
            // nor guarding. For example, two high kicks in a row: the first lands and is recorded,
            // and the second is blocked.
            float ldifPos = a_hero_position.Z - Position.Z;
            if (m_last_stroke_type == a_stroke_type && Math.Abs(ldifPos) < 1.3000001f &&
                !m_FSM.IsState(m_state_dead) &&
                !m_FSM.IsState(m_state_guard))
            {
                if ((ldifPos < 0f && m_manager.Game.HeroDirection > 0f) ||
                    (ldifPos > 0f && m_manager.Game.HeroDirection < 0f))
                {
                    m_FSM.GoToState(m_state_guard);
                }
            }
            // The stroke is recorded after the check, and whenever the hero is in range, whether
            // or not the boss guarded.
            if (Math.Abs(ldifPos) < 1.3000001f)
            {
                m_last_stroke_type = a_stroke_type;
            }
        }

        internal override void HeroHighAttackEnd(Vector3 a_hero_position)
        {
            if (!m_FSM.IsState(m_state_dead) &&
                m_FSM.IsState(m_state_guard))
            {
                m_FSM.GoToState(m_state_stand);
            }
        }
    }
}
