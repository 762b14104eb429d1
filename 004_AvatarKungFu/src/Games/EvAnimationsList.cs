/*
 * Gives names to the fight's animation ids so callers can write EvAnimationsList.TAUNT instead of
 * a bare index. BaseGame.StartLevel casts TAUNT to int for the cinematic NPC, and
 * BaseGame.ANIMATIONS_HERO_LIST casts the hero members to int to list the clips prefetched for the
 * player's avatar. Changing a value points each such cast at a different ANIMATIONS_NAME entry.
 */
using Calvovio.EvGameEntity.EvAvatar;

namespace AvatarKungFu
{
    /// <summary>
    /// The animation ids of the fight: each value is an index of BaseGame.ANIMATIONS_NAME, which
    /// GameMain registers under that index. The NPC classes play the values 0-37 (by these names
    /// or as literals); the hero plays the engine's preset names cast to int, whose values are
    /// 40-58, so the hero's entries take those values.
    /// </summary>
    enum EvAnimationsList
    {
        #region NPC animations
        IDLE = 0,
        JUMP_UPWARD = 1,
        JUMP_LEVEL_OFF = 2,
        JUMP_KICK = 3,
        RUN = 4,
        /// <summary>
        /// Values 5 to 8 are skipped: the ANIMATIONS_NAME entries there are the placeholders
        /// unused_05 to unused_08.
        /// </summary>
        DEAD_NORMAL = 9,
        /// <summary>
        /// Value 10 is skipped for the same reason (unused_10).
        /// </summary>
        HIGH_KICK = 11,
        CROUCH_PUNCH = 12,
        CROUCH_KICK = 13,
        KNIFE_THROW_HIGH = 14,
        KNIFE_THROW_LOW = 15,
        HIT_CROUCHED = 16,
        DEAD_NEARBY = 17,
        DEAD_FLY = 18,
        HIGH_PUNCH = 19,
        HIT_UP = 20,
        HIT_DOWN = 21,
        HIT_BACK = 22,
        BAT_SWING_HIGH = 23,
        BAT_SWING_LOW = 24,
        BAT_GUARD = 25,
        BAT_IDLE = 26,
        KNIFE_IDLE = 27,
        DEAD_FRONT = 28,
        DEAD_BACK = 29,
        BOOMERANG_THROW_HIGH = 30,
        BOOMERANG_THROW_LOW = 31,
        BOOMERANG_CATCH_HIGH = 32,
        BOOMERANG_CATCH_LOW = 33,
        GEEK_CAST = 34,
        BOOMERANG_WAIT = 35,
        /// <summary>
        /// The boss NPC plays this in the start cinematic on levels 0, 5, 10 and so on
        /// (BaseGame.StartLevel).
        /// </summary>
        TAUNT = 36,
        /// <summary>
        /// This is the last NPC id. ANIMATIONS_NAME entries 38 and 39 are unused_38 and unused_39
        /// and have no member.
        /// </summary>
        GUARD = 37,
        #endregion

        #region Hero animations
        /// <summary>
        /// These values come from the engine preset, so each one must equal the position of its
        /// hero_ name in ANIMATIONS_NAME. For example, HERO_IDLE must land on hero_idle, which is
        /// ANIMATIONS_HERO_LIST[0], the hero's stand.
        /// </summary>
        HERO_IDLE = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Idle,
        HERO_WALK = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Walk,
        HERO_CROUCH = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Crouch,
        HERO_PUNCH = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroPunch,
        HERO_KICK = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKick,
        HERO_CROUCHED_PUNCH = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroCrouchedPunch,
        HERO_CROUCHED_KICK = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroCrouchedKick,
        HERO_JUMP_UPWARD = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpUpward,
        HERO_JUMP_LEVEL_OFF = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpLevelOff,
        HERO_JUMP_PUNCH = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpPunch,
        HERO_JUMP_KICK = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroJumpKick,
        HERO_HIT_UP = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroHitUp,
        HERO_HIT_DOWN = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroHitDown,
        HERO_HIT_CROUCHED = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroHitCrouched,
        HERO_KO = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKO,
        HERO_KO_HIGH_PUNCH = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOHighPunch,
        HERO_KO_HIGH_KICK = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOHighKick,
        HERO_KO_CROUCH_PUNCH = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOCrouchPunch,
        /// <summary>
        /// This matches the last ANIMATIONS_NAME entry, hero_ko_crouch_kick.
        /// </summary>
        HERO_KO_CROUCH_KICK = (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HeroKOCrouchKick,
        #endregion
    }
}
