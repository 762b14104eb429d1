using Highscores;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The ranking rules of the high-score list (no game, no storage).
    /// </summary>
    [Collection("Dash")]
    public class HighscoreComponentTests
    {
        [Fact]
        public void ScoresRankBestFirstAndATieKeepsTheEarlierScoreAhead()
        {
            // There is no game and no storage, so only the in-memory ranking is exercised.
            HighscoreComponent l_component = new HighscoreComponent(null, null, "Ranking");
            int l_newBests = 0;
            l_component.HighscoresChanged += (a_sender, a_best) => l_newBests++;

            l_component.SetNewScore(PlayerIndex.One, 100, "");
            l_component.SetNewScore(PlayerIndex.Two, 300, "");
            l_component.SetNewScore(PlayerIndex.Three, 200, "");
            // This ties the earlier 300, so it ranks just below it.
            l_component.SetNewScore(PlayerIndex.Four, 300, "");

            Highscore[] l_scores = new Highscore[3];
            Assert.Equal(3, l_component.GetHighscores(l_scores));
            Assert.Equal(new double[] { 300, 300, 200 }, new[] { l_scores[0].Score, l_scores[1].Score, l_scores[2].Score });
            // With an empty name passed, the gamer appears as "Player" plus the pad's number.
            Assert.Equal("Player2", l_scores[0].Gamer);
            Assert.Equal("Player4", l_scores[1].Gamer);
            // 100 and 300 were new bests; the tied 300 was not.
            Assert.Equal(2, l_newBests);
        }

        [Fact]
        public void TheListKeepsOnlyTheBestScores()
        {
            HighscoreComponent l_component = new HighscoreComponent(null, null, "Ranking");
            // This adds MaxScores + 1 scores, 0 through MaxScores. If MaxScores were 10, the list
            // keeps 10 down to 1 and drops 0.
            for (int i = 0; i <= HighscoreComponent.MaxScores; i++)
            {
                l_component.SetNewScore(PlayerIndex.Two, i, "");
            }
            // The buffer has one spare slot, to show that the count is capped and not merely
            // limited by the buffer.
            Highscore[] l_scores = new Highscore[HighscoreComponent.MaxScores + 1];
            Assert.Equal(HighscoreComponent.MaxScores, l_component.GetLocalHighscores(l_scores));
            Assert.Equal(1, l_scores[HighscoreComponent.MaxScores - 1].Score);
        }
    }
}
