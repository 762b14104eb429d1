namespace Calvovio.EvHighScores
{
    /// <summary>
    /// One entry of a high-score list, as the engine's games read it: the public fields Gamer,
    /// Score, ScoreTime and AdditionalStuff of the shared Highscores.Highscore.
    /// </summary>
    public class Highscore : Highscores.Highscore
    {
    }
}
