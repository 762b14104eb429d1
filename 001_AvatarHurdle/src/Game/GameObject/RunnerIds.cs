namespace AvatarHurdle.Game.GameObject
{
    #region Animation indices
    /// <summary>
    /// Runner animations, as indices in Dash100mRunner.ANIMATIONS_NAME.
    /// </summary>
    enum AvatarAnimation
    {
        RUN = 0
    }

    /// <summary>
    /// Referee animations, as indices in Dash100mRunner.ANIMATIONS_NAME.
    /// </summary>
    enum Dash100mAnimationId
    {
        RefereeIdle = 4,
        RefereeTry = 5,
        RefereeFoul = 6
    }

    /// <summary>
    /// High-jump animations, as indices in Dash100mRunner.ANIMATIONS_NAME.
    /// </summary>
    enum Animation
    {
        CHPPER_JUMP_MATTRESS = 7,
        VICTORY_PTO = 8
    }
    #endregion

    #region Race lengths
    /// <summary>
    /// Lengths of the flat races, in metres.
    /// </summary>
    static class RunnerEvent
    {
        public const float EVENT_100 = 100f;
        public const float EVENT_200 = 200f;
        public const float EVENT_400 = 400f;
    }
    #endregion
}
