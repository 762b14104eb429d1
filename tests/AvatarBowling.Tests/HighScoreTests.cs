/*
 * Drives the bowling game through xUnit with the shared fixture's virtual pad. Each test hands Run
 * an iterator whose yielded items are frames given to the game, and the locals that iterator sets
 * are checked only after Run returns. In trial mode, the second main-menu entry must open a
 * message box in place of the high scores, which is then closed. With trial mode off, nine played
 * frames are faked, the pad plays the tenth, and the podium total must appear in the high-score
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Highscores;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The full game (not the trial): a match's last frame played with the pad up to the podium,
    /// whose score the high scores then list.
    /// </summary>
    [Collection("Bowling")]
    public class HighScoreTests
    {
        BowlingFixture m_fixture;

        /// <summary>
        /// xUnit hands every test class of the Bowling collection the same fixture instance, so
        /// each test starts wherever the previous one left the game.
        /// </summary>
        public HighScoreTests(BowlingFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        [Fact]
        public void TheTrialShowsAMessageInsteadOfTheHighScores()
        {
            // Stays null unless the script gets past the menu taps; the assert reads it only after
            // Run has driven the script to its end.
            string l_top = null;
            m_fixture.Run(Script(), 90);
            Assert.Equal("EvMsgBox", l_top);

            IEnumerable<object> Script()
            {
                // Index 1 is the second main-menu entry; A is tapped until any other screen is on
                // top.
                foreach (object l_frame in m_fixture.ToMainMenu()
                    .Concat(m_fixture.TapUntil(Buttons.DPadDown, () => (int)BowlingFixture.Property(m_fixture.TopScreen, "SelectedEntryIndex") == 1, 20, "the high scores entry"))
                    .Concat(m_fixture.TapUntil(Buttons.A, () => m_fixture.TopScreen.GetType().Name != "MainMenuScreen", 20, "the high scores")))
                {
                    yield return l_frame;
                }
                // Read before the message is closed, so it names the screen the entry opened.
                l_top = m_fixture.TopScreen.GetType().Name;
                // Closing the message returns to the main menu, where the next test of the shared
                // game can start.
                foreach (object l_frame in m_fixture.TapUntil(Buttons.A, () => m_fixture.TopScreen.GetType().Name == "MainMenuScreen", 20, "the message closed"))
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void ThePodiumScoreIsInTheHighScoreList()
        {
            // The int.MinValue start fails the check of at least 72 if the podium is never
            // reached.
            int l_podium_score = int.MinValue;
            List<double> l_listed = new List<double>();
            // In trial mode the entry shows a message instead of the table; the finally puts trial
            // mode back even when Run throws, so later tests still see it.
            Guide.SimulateTrialMode = false;
            try
            {
                m_fixture.Run(Script(), 150);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            // Nine frames of 8 pins before the tenth: the score is 72 plus the tenth frame's.
            Assert.True(l_podium_score >= 72, "podium score " + l_podium_score);
            // Scores are collected as doubles, so the int total is cast before comparing.
            Assert.Contains((double)l_podium_score, l_listed);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnsureMatch())
                {
                    yield return l_frame;
                }
                // The first nine frames as already played (5 and 3 pins each); the pad plays the tenth.
                object l_match = m_fixture.Match;
                // Scoreboard 0 is the one whose total is read on the podium.
                object l_board = ((Array)BowlingFixture.Field(l_match, "m_score_board")).GetValue(0);
                Array l_frames = (Array)BowlingFixture.Field(l_board, "m_frames_array");
                Type l_frame_type = l_frames.GetType().GetElementType();
                for (int i = 0; i < 9; i++)
                {
                    // The true argument lets Activator use a non-public parameterless constructor.
                    object l_played = Activator.CreateInstance(l_frame_type, true);
                    BowlingFixture.SetField(l_played, "m_first_throw_pins_out_count", 5);
                    BowlingFixture.SetField(l_played, "m_second_throw_pins_out_count", 3);
                    l_frames.SetValue(l_played, i);
                }
                // Index 9 is the tenth frame, so the pad's next throw is scored there.
                BowlingFixture.SetField(l_match, "m_current_frame", 9);
                // The tenth frame takes two throws, or three after a strike or spare; the loop
                // stops once the podium shows. For example, 4 and 3 pins end it after two throws
                // with 72 + 7 = 79.
                for (int l_throw = 0; l_throw < 3 && !m_fixture.IsState("m_state_podium"); l_throw++)
                {
                    foreach (object l_frame in BowlingFixture.Until(() => m_fixture.IsState("m_state_move_player"), 20, "the next throw")
                        .Concat(m_fixture.Throw(0))
                        .Concat(m_fixture.Continue()))
                    {
                        yield return l_frame;
                    }
                }
                foreach (object l_frame in BowlingFixture.Until(() => m_fixture.IsState("m_state_podium"), 20, "the podium"))
                {
                    yield return l_frame;
                }
                // Read on the podium, before Start leaves the match.
                l_podium_score = (int)BowlingFixture.Field(l_board, "m_total_score");
                // Start leaves the podium for the main menu; the second entry shows the high scores.
                foreach (object l_frame in m_fixture.Press(Buttons.Start, "MainMenuScreen", 60)
                    .Concat(m_fixture.Select(1, "HighScoreScreen", 20)))
                {
                    yield return l_frame;
                }
                foreach (Highscore l_score in (Highscore[])BowlingFixture.Field(m_fixture.TopScreen, "m_high_score"))
                {
                    // Empty slots of the table are null and are skipped.
                    if (l_score != null)
                    {
                        l_listed.Add(l_score.Score);
                    }
                }
            }
        }
    }
}
