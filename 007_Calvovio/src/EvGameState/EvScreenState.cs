namespace Calvovio.EvGameState
{
    /// <summary>
    /// The transition state of a screen on the screen manager's stack.
    /// </summary>
    public enum EvScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
