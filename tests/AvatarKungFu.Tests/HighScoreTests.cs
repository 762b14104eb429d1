using System;
using System.Collections.Generic;
using System.Linq;
using AvatarKungFu;
using AvatarKungFu.GameScreens;
using Calvovio;
using Calvovio.EvHighScores;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The high scores of AvatarKungFu over two sessions on the same saved data.
    /// </summary>
    [Collection("KungFu")]
    public class HighScoreTests
    {
        KungFuFixture m_fixture;

        public HighScoreTests(KungFuFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        [Fact]
        public void AScoreSavedInOneSessionIsListedAfterANewStartBesideANewScore()
        {
            m_fixture.Run(Script(), 240);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in GameOver(7250))
                {
                    yield return l_frame;
                }
                // A new start, for the high scores: the engine's component holds no list yet, then
                // the start's save step (the splash's call) gives the engine its storage device.
                EvHighscoreComponent l_component = m_fixture.Engine.GetHighScoreComponent();
                KungFuFixture.SetField(l_component, "m_lists", Activator.CreateInstance(KungFuFixture.Field(l_component, "m_lists").GetType()));
                EvEngine.m_load_player_data_delagate(false);
                foreach (object l_frame in GameOver(9000))
                {
                    yield return l_frame;
                }
                Highscore[] l_scores = new Highscore[10];
                int l_count = l_component.GetHighscores(l_scores, HighScoreScreen.GAMES_NAMES[0]);
                Assert.Equal(new double[] { 9000, 7250 }, l_scores.Take(l_count).Select(s => s.Score).Where(s => s == 9000 || s == 7250));
            }
        }

        /// <summary>
        /// Into a fight, then a heavy blow through the hero on his last credit ends the game with
        /// a_score; waits for the main menu.
        /// </summary>
        IEnumerable<object> GameOver(int a_score)
        {
            foreach (object l_frame in m_fixture.EnterFight())
            {
                yield return l_frame;
            }
            BaseGame l_fight = m_fixture.Fight;
            l_fight.CreditsCount = 0;
            l_fight.Score = a_score;
            Vector3 l_hero = l_fight.HeroPosition + Vector3.Up;
            l_fight.NPCAttack(l_hero + Vector3.Forward, l_hero + Vector3.Backward, BaseGame.StrokeType.HIGH_PUNCH, 5000, Vector3.Zero);
            foreach (object l_frame in m_fixture.WaitUntil(() => m_fixture.Screen<MainMenuScreen>() != null, 20, "the main menu after the game over"))
            {
                yield return l_frame;
            }
        }
    }
}
