namespace AvatarRun
{
    #region Gametype enum
    /// <summary>
    /// Game types in main-menu button order: a 60 second speed run, or survival with no clock.
    /// </summary>
    public enum Gametype
    {
        SpeedRun = 0,
        Survival = 1
    }
    #endregion
}
