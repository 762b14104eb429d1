namespace AvatarBowling.GameScreens
{
    /// <summary>
    /// Indicate the type of game
    /// </summary>
    public enum GameType 
    {
        /// <summary>
        /// No game
        /// </summary>
        NO_GAME
        /// <summary>
        /// Game bowling
        /// </summary>
        , BOWLING_GAME
        /// <summary>
        /// Use to know the number of the last element in the enum
        /// </summary>
        , LAST_ELEMENT
    };
}
