namespace EvSharedStruct
{
    /// <summary>
    /// Definition of animation event
    /// </summary>
    public enum EvAnimationEventName
    {
        /// <summary>
        /// Values count from zero; LAST_EVENT is the count sentinel and must stay last.
        /// </summary>
        ON_END_ANIMATION_EVENT = 0,
        ON_START_STRIKE_EVENT,
        ON_END_STRIKE_EVENT,
        ON_THROW_EVENT,
        LAST_EVENT,
    }
}
