/*
 * Numbers the animation events an animation can raise from 0 to 3, with LAST_EVENT (4) closing the
 * range. Each slot then gets extra names so that different callers can refer to the same value.
 */
namespace EvSharedStruct
{
    /// <summary>
    /// Definition of animation event
    /// </summary>
    public enum EvAnimationEventName
    {
        ON_END_ANIMATION_EVENT = 0,
        ON_START_STRIKE_EVENT,
        ON_END_STRIKE_EVENT,
        ON_THROW_EVENT,
        LAST_EVENT,

        // Names the engine and the games use for the same four slots.
        Fall0End = ON_END_ANIMATION_EVENT,
        End = ON_END_ANIMATION_EVENT,
        ANIMATION_END = ON_END_ANIMATION_EVENT,
        AttackEnd = ON_END_ANIMATION_EVENT,
        EndOfAnimation = ON_END_ANIMATION_EVENT,
        ENDING = ON_END_ANIMATION_EVENT,
        AnimationEventName_OnEnd = ON_END_ANIMATION_EVENT,
        End1 = ON_START_STRIKE_EVENT,
        ANIMATION_BEGIN = ON_START_STRIKE_EVENT,
        AttackBegin = ON_START_STRIKE_EVENT,
        NPCStartStrike = ON_START_STRIKE_EVENT,
        FIRST_ATTACK_EFFECT = ON_START_STRIKE_EVENT,
        End2 = ON_END_STRIKE_EVENT,
        ANIMATION_HIT_ON = ON_END_STRIKE_EVENT,
        Impact = ON_END_STRIKE_EVENT,
        NPCEndStrike = ON_END_STRIKE_EVENT,
        SECOND_ATTACK_EFFECT = ON_END_STRIKE_EVENT,
        AnimationEventName_OnPerformAction = ON_THROW_EVENT,
        /// <summary>
        /// NONE equals LAST_EVENT, which is 4, so it lies outside the four real events. Because
        /// aliases share values, ToString on any of them may return any name given to that value.
        /// </summary>
        NONE = LAST_EVENT,
    }
}
