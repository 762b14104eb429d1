using Microsoft.Xna.Framework;

namespace Calvovio.EvHighScores
{
    /// <summary>
    /// The engine's high-score component. The ranking and the saving in the title's storage
    /// container are the shared Highscores.HighscoreComponent's; this class only hands the games
    /// their lists as Calvovio.EvHighScores.Highscore entries.
    /// </summary>
    public class EvHighscoreComponent : Highscores.HighscoreComponent
    {
        #region Constructors

        /// <summary>
        /// a_session is the network session the online lists would be exchanged over; unused.
        /// </summary>
        public EvHighscoreComponent(Game a_game, object a_session, string a_game_title)
            : base(a_game, a_session, a_game_title)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills a_scores with the online list of a_table, best first; returns how many were filled.
        /// </summary>
        public int GetHighscores(Highscore[] a_scores, string a_table)
        {
            Highscores.Highscore[] scores = new Highscores.Highscore[a_scores.Length];
            return Copy(scores, base.GetHighscores(scores, a_table), a_scores);
        }

        /// <summary>
        /// Fills a_scores with the local list of a_table, best first; returns how many were filled.
        /// </summary>
        public int GetLocalHighscores(Highscore[] a_scores, string a_table)
        {
            Highscores.Highscore[] scores = new Highscores.Highscore[a_scores.Length];
            return Copy(scores, base.GetLocalHighscores(scores, a_table), a_scores);
        }

        /// <summary>
        /// Copies the first a_count entries into the games' entry type.
        /// </summary>
        private static int Copy(Highscores.Highscore[] a_from, int a_count, Highscore[] a_to)
        {
            for (int i = 0; i < a_count; i++)
            {
                Highscore score = new Highscore();
                score.Gamer = a_from[i].Gamer;
                score.Score = a_from[i].Score;
                score.ScoreTime = a_from[i].ScoreTime;
                score.AdditionalStuff = a_from[i].AdditionalStuff;
                a_to[i] = score;
            }
            return a_count;
        }

        #endregion
    }
}
