using System;

namespace Highscores
{
    #region Highscore class
    /// <summary>
    /// One entry of a high-score list.
    /// </summary>
    public class Highscore
    {
        /// <summary>
        /// The gamertag of the player who made the score.
        /// </summary>
        public string Gamer;

        /// <summary>
        /// Points (or a distance); higher ranks first.
        /// </summary>
        public double Score;

        /// <summary>
        /// A time; among equal scores the shorter ranks first.
        /// </summary>
        public TimeSpan ScoreTime;

        /// <summary>
        /// Free text shown beside the score.
        /// </summary>
        public string AdditionalStuff;
    }
    #endregion
}
