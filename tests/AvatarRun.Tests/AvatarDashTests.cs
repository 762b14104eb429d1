/*
 * Drives AvatarDash through the shared DashFixture, with each test handing Run a script that
 * yields frames and asserts between them. Each script starts with Restart and a trial flag, so a
 * test does not depend on the screen a previous test left the game on. The two tests that restart
 * out of trial mode set SimulateTrialMode back to true in a finally block, so the next test begins
 * in trial mode even when this one fails. The bridge check builds its own Platform and steps it by
 * hand, outside the game's loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AvatarRun;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// AvatarDash driven through its menus with the virtual pad.
    /// </summary>
    [Collection("Dash")]
    public class AvatarDashTests
    {
        DashFixture m_fixture;

        public AvatarDashTests(DashFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        /// <summary>
        /// Fills a buffer of MaxScores entries and returns the count that GetLocalHighscores
        /// reports. Comparing this count before and after an action shows whether the action stored
        /// a score.
        /// </summary>
        int LocalScoreCount()
        {
            return HighscoreComponent.Global.GetLocalHighscores(new Highscore[HighscoreComponent.MaxScores]);
        }

        [Fact]
        public void TrialSpeedRunOnFijiEndsOnTheStatsWithTheScoreMade()
        {
            // Declared outside the script so the iterator can assign them as it runs.
            Player l_player = null;
            int l_scoresBefore = 0;
            m_fixture.Run(Script(), 150);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.Restart(true).Concat(m_fixture.SpeedRunOnFiji()))
                {
                    yield return l_frame;
                }
                l_player = m_fixture.Dash.players.Single();
                Assert.Equal(0, m_fixture.Dash.menus.selectedTheme);
                Assert.Equal((int)Gametype.SpeedRun, m_fixture.Dash.menus.selectedGametype);
                Assert.True(l_player.gameOver);
                Assert.True(l_player.score > 0);
                // The score the stats show is half the distance run plus the bonuses.
                float l_made = -l_player.position.X * 0.5f + 50 * l_player.landings + 25 * l_player.deoderant;
                // The ±0.5 margin allows for the stats rounding the score.
                Assert.InRange(l_player.score, l_made - 0.5f, l_made + 0.5f);

                // Trial: A on the stats leads to the buy screen and records nothing.
                l_scoresBefore = LocalScoreCount();
                foreach (object l_frame in m_fixture.Press(Buttons.A, Screens.Buy))
                {
                    yield return l_frame;
                }
                // An unchanged count means the trial path stored nothing.
                Assert.Equal(l_scoresBefore, LocalScoreCount());

                // A bridge that one player steps on sinks under that player alone, 0.5 a second.
                Platform l_bridge = new Platform(Vector3.Zero, 8.1f, m_fixture.Dash.GraphicsDevice, true);
                // Both players start at this height, because the platform keeps one height per
                // player.
                float l_top = l_bridge.getHeight(PlayerIndex.One);
                l_bridge.Collapse(PlayerIndex.One);
                // A GameTime with 1 s elapsed makes one Update cover a full second, so the
                // expected drop is exactly 0.5.
                l_bridge.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)));
                // Compared to 3 decimal places, because float arithmetic may not land exactly on
                // top - 0.5.
                Assert.Equal(l_top - 0.5f, l_bridge.getHeight(PlayerIndex.One), 3);
                Assert.Equal(l_top, l_bridge.getHeight(PlayerIndex.Two));
            }
        }

        [Fact]
        public void FullGameRecordsTheScoreAndReloadsItFromStorage()
        {
            // Both are set inside the script and read after Run returns, which is why they live
            // outside it.
            long l_expected = 0;
            HighscoreComponent l_reloaded = null;
            try
            {
                m_fixture.Run(Script(), 180);
            }
            finally
            {
                // Runs whether or not the script throws.
                Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = true;
            }
            Highscore[] l_scores = new Highscore[10];
            // GetHighscores is used here rather than the local list, and it reads the reloaded
            // component.
            int l_count = l_reloaded.GetHighscores(l_scores);
            Assert.Contains(l_scores.Take(l_count), s => (long)s.Score == l_expected);
            Assert.True(File.Exists(Path.Combine(m_fixture.DataHome, "AvatarDash", HighscoreComponent.FileName)));

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.Restart(false).Concat(m_fixture.SpeedRunOnFiji()))
                {
                    yield return l_frame;
                }
                // Rounded to a long so it can be compared with the stored Highscore.Score cast the
                // same way.
                l_expected = (long)Math.Round(m_fixture.Dash.players.Single().score);
                Assert.True(l_expected > 0);
                // B records the score and goes to the main menu.
                foreach (object l_frame in m_fixture.Press(Buttons.B, Screens.MainMenu))
                {
                    yield return l_frame;
                }

                // A new component (nothing in memory) loads the saved list once the splash is passed.
                AvatarDash l_dash = m_fixture.Dash;
                // Replacing the global component with a fresh one empties the in-memory list, so
                // the zero count asserted below proves the later entry comes from storage.
                l_dash.Components.Remove(HighscoreComponent.Global);
                l_reloaded = new HighscoreComponent(l_dash, null, "AvatarDash");
                l_dash.Components.Add(l_reloaded);
                Assert.Equal(0, LocalScoreCount());
                foreach (object l_frame in m_fixture.Press(Buttons.B, Screens.Splash).Concat(m_fixture.Press(Buttons.A, Screens.MainMenu)))
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void ARunRestartedFromTheStatsCountsOnlyItsOwnLandingsAndWater()
        {
            try
            {
                m_fixture.Run(Script(), 240);
            }
            finally
            {
                Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = true;
            }

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.Restart(false).Concat(m_fixture.StartSpeedRunOnFiji()))
                {
                    yield return l_frame;
                }
                // A full jump from 8 units before the second platform lands on its edge or drinks,
                // unless that platform is a bridge; then A on the stats runs again (four runs at most).
                int l_earned = 0;
                // Stops after the first run that earns a landing or a drink, or after four runs.
                for (int i = 0; i < 4 && l_earned == 0; i++)
                {
                    Player l_player = m_fixture.Dash.players.Single();
                    // Runs move towards -X, so the player reaches this edge when X drops below it.
                    // The jump starts within 8 units of it.
                    float l_edge = m_fixture.Dash.platforms[1].collision.Max.X;
                    // Holding A from the take-off until the vertical speed turns negative gives
                    // the longest jump. After that the run is left to end on the stats screen.
                    foreach (object l_frame in DashFixture.WaitFor(() => l_player.position.X < l_edge + 8, "the jump", 20)
                        .Concat(m_fixture.Hold(Buttons.A, true))
                        .Concat(DashFixture.WaitFor(() => l_player.velocity.Y < 0, "the fall", 5))
                        .Concat(m_fixture.Hold(Buttons.A, false))
                        .Concat(m_fixture.WaitFor(Screens.Stats, 90)))
                    {
                        yield return l_frame;
                    }
                    // Read before A restarts the run, while the counters still belong to the run
                    // that just ended.
                    l_earned = l_player.landings + l_player.deoderant;
                    foreach (object l_frame in m_fixture.Press(Buttons.A, Screens.Ingame))
                    {
                        yield return l_frame;
                    }
                }
                Assert.True(l_earned > 0, "no run landed on an edge or drank");
                // The run just started from the stats has landed nothing yet, so any nonzero count
                // here would have been carried over from an earlier run.
                Assert.Equal(0, m_fixture.Dash.players.Single().landings);
                Assert.Equal(0, m_fixture.Dash.players.Single().deoderant);
            }
        }

        [Fact]
        public void TrialMenusOfferOnlySpeedRunOnFiji()
        {
            m_fixture.Run(Script(), 60);

            IEnumerable<object> Script()
            {
                // Survival (second button) leads to the buy screen.
                foreach (object l_frame in m_fixture.Restart(true)
                    .Concat(m_fixture.Press(Buttons.A, Screens.MainMenu))
                    .Concat(m_fixture.Tap(Buttons.DPadDown))
                    .Concat(m_fixture.Press(Buttons.A, Screens.Buy))
                    .Concat(m_fixture.Press(Buttons.B, Screens.MainMenu))
                    // SpeedRun, then a move to matterhorn that the trial ignores.
                    .Concat(m_fixture.Press(Buttons.A, Screens.ThemeSelect))
                    .Concat(m_fixture.Tap(Buttons.DPadLeft))
                    .Concat(m_fixture.Press(Buttons.A, Screens.PlayerJoin)))
                {
                    yield return l_frame;
                }
                // Theme 0 is Fiji, which shows the DPadLeft press did not change the theme.
                Assert.Equal(0, m_fixture.Dash.menus.selectedTheme);
            }
        }
    }
}
