/*
 * Declares the game modes and the animation identifiers. Code casts AnimationName values to int to
 * index the animation name table.
 */
namespace AvatarPenaltyKick.GameScreen
{
    enum GameType
    {
        NO_GAME,
        PENALTY_SESSION,
        IN_A_ROW,
        LAST_ELEMENT,
    }

    public enum AnimationName
    {
        SHOOT,
        BEFORE_SHOOTING,
        AFTER_SHOOTING,

        GOAL_KEEPER_IDLE,
        GOAL_KEEPER_STAY,
        GOAL_KEEPER_UP,
        GOAL_KEEPER_LONG_UP,
        GOAL_KEEPER_LEFT,
        GOAL_KEEPER_LONG_LEFT,
        GOAL_KEEPER_RIGHT,
        GOAL_KEEPER_LONG_RIGHT,
        GOAL_KEEPER_UP_LEFT,
        GOAL_KEEPER_LONG_UP_LEFT,
        GOAL_KEEPER_UP_RIGHT,
        GOAL_KEEPER_LONG_UP_RIGHT,
        GOAL_KEEPER_DOWN_RIGHT,
        GOAL_KEEPER_LONG_DOWN_RIGHT,
        GOAL_KEEPER_DOWN_LEFT,
        GOAL_KEEPER_LONG_DOWN_LEFT,
        GOAL_KEEPER_DOWN,

        /// <summary>
        /// Not an animation itself; its value equals the number of entries above it.
        /// </summary>
        ANIMATIONS_COUNT,
    }
}
