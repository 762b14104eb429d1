using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AvatarHurdle;
using AvatarHurdle.Game;
using AvatarHurdle.Game.GameObject;
using AvatarHurdle.GameScreen;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace AvatarGames.Tests
{
    /// <summary>
    /// AvatarHurdle driven through its menus and races with the virtual pad.
    /// </summary>
    [Collection("Hurdle")]
    public class AvatarHurdleTests
    {
        HurdleFixture m_fixture;
        ITestOutputHelper m_output;

        public AvatarHurdleTests(HurdleFixture a_fixture, ITestOutputHelper a_output)
        {
            m_fixture = a_fixture;
            m_output = a_output;
        }

        /// <summary>
        /// Writes the race result to the test output.
        /// </summary>
        void Report(Dash100mRunner[] a_runners)
        {
            foreach (Dash100mRunner l_runner in a_runners)
            {
                m_output.WriteLine("{0} human={1} time={2} wipeout={3} speed={4}", l_runner.PlayerIndex, l_runner.IsHuman, l_runner.FinalTime, l_runner.Wipeout, l_runner.AvatarSpeed);
            }
        }

        /// <summary>
        /// Back on the main menu, whichever screen the last test left. The game clock starts at
        /// zero again, as at a fresh start: in trial mode the main menu ends the demo after three
        /// minutes of game time (QuitDemoIfTimeOut, Debug builds), less than the tests take.
        /// </summary>
        IEnumerable<object> ToMainMenu()
        {
            ((Microsoft.Xna.Framework.GameTime)HurdleFixture.Field(m_fixture.Game, "_gameTime")).TotalGameTime = TimeSpan.Zero;
            if (m_fixture.Active<MainMenuScreen>() != null)
            {
                return HurdleFixture.Frames(1);
            }
            return m_fixture.PassSplash();
        }

        [Fact]
        public void A110mHurdlesRaceEndsOnThePodiumWithTheRunnersRanked()
        {
            Dash100mRunner[] l_runners = null;
            m_fixture.Run(Script(), 120);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in ToMainMenu()
                    .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Screens.OfType<PlayerSelectionScreen>().Any(), "the player selection"))
                    .Concat(m_fixture.SelectAndStart()))
                {
                    yield return l_frame;
                }
                Assert.Equal(EventType.HURDLE_110, m_fixture.Event.EventType);
                Assert.IsType<Hurdle110Event>(m_fixture.Event);
                foreach (object l_frame in m_fixture.RunRace(60))
                {
                    yield return l_frame;
                }
                Dash100Event l_event = m_fixture.Event;
                l_runners = m_fixture.Runners;
                Report(l_runners);
                m_fixture.Log.ForEach(m_output.WriteLine);
                Assert.True(l_event.IsPodiumState);
                Assert.True(l_runners[0].IsHuman);
                Assert.All(l_runners, r => Assert.True(r.Finished));
                Assert.All(l_runners.Where(r => !r.Wipeout), r => Assert.True(r.FinalTime > TimeSpan.Zero));

                // START on the podium: back to the main menu (trial: nothing saved).
                foreach (object l_frame in m_fixture.Tap(Buttons.Start).Concat(m_fixture.WaitForScreen<MainMenuScreen>(30)))
                {
                    yield return l_frame;
                }
            }
        }

        /// <summary>
        /// The hurdles of the running 110 m event (lane L: L·10 to L·10+9).
        /// </summary>
        Hurdle[] Hurdles
        {
            get { return (Hurdle[])HurdleFixture.Field(m_fixture.Event, "m_hurdle_array"); }
        }

        /// <summary>
        /// From the main menu into a 110 m race of one player, until the gun.
        /// </summary>
        IEnumerable<object> MainMenuTo110m()
        {
            return m_fixture.SelectEntry(() => m_fixture.Active<MainMenuScreen>(), 0)
                .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Screens.OfType<PlayerSelectionScreen>().Any(), "the player selection"))
                .Concat(m_fixture.SelectAndStart())
                .Concat(HurdleFixture.WaitFor(() => m_fixture.Event.Started, "the gun", 20));
        }

        /// <summary>
        /// Into the 110 m hurdles: A and B in turn up to 11.5 m, then no button until the runner of
        /// lane 0 knocks its first hurdle down; a_speed is told the speed of each frame before.
        /// </summary>
        IEnumerable<object> RunIntoTheFirstHurdle(Action<float> a_speed)
        {
            foreach (object l_frame in ToMainMenu()
                .Concat(MainMenuTo110m()))
            {
                yield return l_frame;
            }
            Dash100mRunner l_runner = m_fixture.Runners[0];
            for (int i = 0; l_runner.DistanceRun < 11.5f; i++)
            {
                m_fixture.Pad.Set(Buttons.A, i % 2 == 0);
                m_fixture.Pad.Set(Buttons.B, i % 2 == 1);
                yield return null;
            }
            m_fixture.Pad.Set(Buttons.A, false);
            m_fixture.Pad.Set(Buttons.B, false);
            while (Hurdles[0].m_current_state == Hurdle.HurdleState.HURDLE_STATE_UP)
            {
                a_speed(l_runner.AvatarSpeed);
                yield return null;
            }
        }

        /// <summary>
        /// START pauses the race, "Return to main menu" leaves it.
        /// </summary>
        IEnumerable<object> PauseToMainMenu()
        {
            return m_fixture.PressUntil(Buttons.Start, () => m_fixture.Active<PauseScreen>() != null, "the pause")
                .Concat(HurdleFixture.Frames(10))
                .Concat(m_fixture.SelectEntry(() => m_fixture.Active<PauseScreen>(), 2))
                .Concat(m_fixture.Tap(Buttons.A))
                .Concat(m_fixture.WaitForScreen<MainMenuScreen>(30));
        }

        [Fact]
        public void A110mHurdleHitWithoutJumpingKeepsFourFifthsOfTheSpeed()
        {
            float l_before = 0;
            float l_after = 0;
            m_fixture.Run(Script(), 120);
            // 80 % once (Hurdler.HURDLE_HIT_FACTOR), then the decay of 0.998 a frame over 1.5 m.
            Assert.InRange(l_after / l_before, 0.72f, 0.8f);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in RunIntoTheFirstHurdle(v => l_before = v)
                    .Concat(HurdleFixture.WaitFor(() => m_fixture.Runners[0].DistanceRun > Hurdles[0].ParametricPos + 1.5f, "the runner past the hurdle", 10)))
                {
                    yield return l_frame;
                }
                l_after = m_fixture.Runners[0].AvatarSpeed;
                foreach (object l_frame in PauseToMainMenu())
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void A110mRestartStandsTheHurdlesAndARunnerRestartedMidJumpJumpsAgain()
        {
            float l_running = float.MaxValue;
            float l_jumping = float.MinValue;
            m_fixture.Run(Script(), 150);
            // The sphere that meets the hurdles rises with a jump (twice the back bone's lift) above
            // its lowest in the first metres, where the jump cut short by the restart may still end.
            Assert.True(l_jumping > l_running + 0.5f, "sphere height running " + l_running + ", jumping " + l_jumping);

            IEnumerable<object> Script()
            {
                // Restart while the runner touches the hurdle it knocked down: the hurdles stand.
                foreach (object l_frame in RunIntoTheFirstHurdle(v => { })
                    .Concat(m_fixture.PressUntil(Buttons.Start, () => m_fixture.Active<PauseScreen>() != null, "the pause"))
                    .Concat(HurdleFixture.Frames(10))
                    .Concat(m_fixture.SelectEntry(() => m_fixture.Active<PauseScreen>(), 1))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => !m_fixture.Screens.OfType<PauseScreen>().Any(), "the restart"))
                    .Concat(HurdleFixture.Frames(5)))
                {
                    yield return l_frame;
                }
                Assert.All(Hurdles.Take(10), h => Assert.Equal(Hurdle.HurdleState.HURDLE_STATE_UP, h.m_current_state));

                // Off the blocks (5 m/s: a jump lasts 0.6 s), then Y, START and down at once: the
                // runner takes off, the pause opens on "Restart", and A restarts mid-jump.
                foreach (object l_frame in HurdleFixture.WaitFor(() => m_fixture.Event.Started, "the gun", 20).Concat(m_fixture.Tap(Buttons.A)))
                {
                    yield return l_frame;
                }
                m_fixture.Pad.Set(Buttons.Y, true);
                m_fixture.Pad.Set(Buttons.Start, true);
                m_fixture.Pad.Set(Buttons.DPadDown, true);
                foreach (object l_frame in HurdleFixture.WaitFor(() => m_fixture.Active<PauseScreen>() != null && HurdleFixture.Selected(m_fixture.Active<PauseScreen>()) == 1, "Restart picked", 5))
                {
                    yield return l_frame;
                }
                m_fixture.Pad.Set(Buttons.DPadDown, false);
                m_fixture.Pad.Set(Buttons.Y, false);
                m_fixture.Pad.Set(Buttons.A, true);
                foreach (object l_frame in HurdleFixture.WaitFor(() => !m_fixture.Screens.OfType<PauseScreen>().Any(), "the restart", 5))
                {
                    yield return l_frame;
                }
                m_fixture.Pad.Set(Buttons.Start, false);
                m_fixture.Pad.Set(Buttons.A, false);

                // The restarted race: A and B in turn up to 10 m, Y from 4 m on.
                Hurdler l_runner = (Hurdler)m_fixture.Runners[0];
                foreach (object l_frame in HurdleFixture.WaitFor(() => m_fixture.Event.Started, "the gun", 20))
                {
                    yield return l_frame;
                }
                for (int i = 0; l_runner.DistanceRun < 10f; i++)
                {
                    m_fixture.Pad.Set(Buttons.A, i % 2 == 0);
                    m_fixture.Pad.Set(Buttons.B, i % 2 == 1);
                    m_fixture.Pad.Set(Buttons.Y, l_runner.DistanceRun > 4f);
                    if (l_runner.DistanceRun > 4f)
                    {
                        l_jumping = Math.Max(l_jumping, l_runner.CollisionBoundingSphere.Center.Y);
                    }
                    else
                    {
                        l_running = Math.Min(l_running, l_runner.CollisionBoundingSphere.Center.Y);
                    }
                    yield return null;
                }
                m_fixture.Pad.Set(Buttons.A, false);
                m_fixture.Pad.Set(Buttons.B, false);
                m_fixture.Pad.Set(Buttons.Y, false);
                foreach (object l_frame in PauseToMainMenu())
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void FullGameChampionshipGivesTheMedalsAndSavesTheNewRecord()
        {
            string l_file = Path.Combine(m_fixture.DataHome, "Avatar Hurdle", AvatarHurdle.AvatarHurdle.SAVE_FILE_NAME);
            float l_record = 0;
            float l_reloaded = 0;
            float l_record400 = 0;
            float l_reloaded400 = 0;
            Guide.SimulateTrialMode = false;
            try
            {
                m_fixture.Run(Script(), 240);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            Assert.True(File.Exists(l_file), l_file);
            Assert.Contains(l_record.ToString(System.Globalization.CultureInfo.InvariantCulture), File.ReadAllText(l_file));
            Assert.Equal(l_record, l_reloaded);
            Assert.Equal(l_record400, l_reloaded400);

            IEnumerable<object> Script()
            {
                // Championship: third entry of the main menu.
                foreach (object l_frame in ToMainMenu()
                    .Concat(m_fixture.SelectEntry(() => m_fixture.Active<MainMenuScreen>(), 2))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Screens.OfType<PlayerSelectionScreen>().Any(), "the player selection"))
                    .Concat(m_fixture.SelectAndStart())
                    .Concat(m_fixture.RunRace(60)))
                {
                    yield return l_frame;
                }
                Assert.Equal(EventType.HURDLE_110, m_fixture.Event.EventType);
                Assert.Equal(0, m_fixture.Event.SortedRank(m_fixture.Runners[0]));
                l_record = AvatarHurdle.AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_110 - 4];
                Assert.Equal((float)m_fixture.Runners[0].FinalTime.TotalSeconds, l_record);

                // START: on to the 400 m hurdles with the same players.
                Dash100Event l_first = m_fixture.Event;
                foreach (object l_frame in m_fixture.Tap(Buttons.Start)
                    .Concat(HurdleFixture.WaitFor(() => m_fixture.Event != null && m_fixture.Event != l_first && m_fixture.Event.Initialized(), "the 400 m hurdles", 40))
                    .Concat(m_fixture.RunRace(90)))
                {
                    yield return l_frame;
                }
                Assert.IsType<Hurdle400Event>(m_fixture.Event);
                // Record slots {LJ, HJ, TJ, 110H, 400H}: the 400 m hurdles time goes to slot 4 only.
                Dash100mRunner l_human = m_fixture.Runners[0];
                Assert.Equal(0, m_fixture.Event.SortedRank(l_human));
                float[] l_records = AvatarHurdle.AvatarHurdle.m_saves.m_event_records;
                Assert.Equal((float)l_human.FinalTime.TotalSeconds, l_records[(int)EventType.HURDLE_400 - 4]);
                Assert.Equal(l_record, l_records[(int)EventType.HURDLE_110 - 4]);
                Assert.Equal(AvatarHurdle.AvatarHurdle.DEFAULT_WORLD_RECORDS.Take(3), l_records.Take(3));
                l_record400 = l_records[(int)EventType.HURDLE_400 - 4];

                // START: the medals; START again: the main menu.
                foreach (object l_frame in m_fixture.Tap(Buttons.Start).Concat(HurdleFixture.WaitFor(() => m_fixture.Event.IsDisplayingMedals, "the medals", 10)))
                {
                    yield return l_frame;
                }
                GameScreen l_screen = m_fixture.Screens.OfType<GameScreen>().Single();
                Assert.Equal(2, l_screen.PlayerConfigArray[0].m_gold_count);
                foreach (object l_frame in HurdleFixture.Frames(30).Concat(m_fixture.Tap(Buttons.Start)).Concat(m_fixture.WaitForScreen<MainMenuScreen>(30)))
                {
                    yield return l_frame;
                }
                // Leaving the medals counts them no more.
                Assert.Equal(2, l_screen.PlayerConfigArray[0].m_gold_count);

                // Full game: the high scores open (fourth entry) and A closes them.
                foreach (object l_frame in HurdleFixture.Frames(10)
                    .Concat(m_fixture.SelectEntry(() => m_fixture.Active<MainMenuScreen>(), 3))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Active<HighScoreScreen>() != null, "the high scores"))
                    .Concat(HurdleFixture.Frames(10))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Active<MainMenuScreen>() != null, "the main menu")))
                {
                    yield return l_frame;
                }

                // What the next start loads: the saves read back from the storage device.
                AvatarHurdle.AvatarHurdle.m_saves = null;
                AvatarHurdle.AvatarHurdle.LoadData(false);
                l_reloaded = AvatarHurdle.AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_110 - 4];
                l_reloaded400 = AvatarHurdle.AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_400 - 4];
            }
        }
        [Fact]
        public void OptionsVolumesRunnerSpeedFromAlternatingAAndBAndThePauseMenu()
        {
            float l_volume_before = 0;
            float l_volume_after = 0;
            float l_speed_a_only = 0;
            float l_speed_alternating = 0;
            m_fixture.Run(Script(), 120);
            Assert.True(l_volume_after < l_volume_before, l_volume_before + " -> " + l_volume_after);
            // A alone counts once at most (the first press off the blocks needs no B before it):
            // the start speed of 5 m/s plus one step of 0.42 at most.
            Assert.InRange(l_speed_a_only, 4.9f, 5.45f);
            Assert.True(l_speed_alternating > 6.5f, "speed " + l_speed_alternating);

            IEnumerable<object> Script()
            {
                // Options (fifth entry): left lowers the music volume; A goes back.
                foreach (object l_frame in ToMainMenu()
                    .Concat(m_fixture.SelectEntry(() => m_fixture.Active<MainMenuScreen>(), 4))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Active<OptionsScreen>() != null, "the options"))
                    .Concat(HurdleFixture.Frames(10)))
                {
                    yield return l_frame;
                }
                object l_bar = HurdleFixture.Field(m_fixture.Active<OptionsScreen>(), "m_music_volume");
                l_volume_before = ((Calvovio.EvGraphics.Ev2DItems.EvProgressBar)l_bar).ProgressStatus;
                m_fixture.Pad.Set(Buttons.DPadLeft, true);
                foreach (object l_frame in HurdleFixture.Frames(20))
                {
                    yield return l_frame;
                }
                m_fixture.Pad.Set(Buttons.DPadLeft, false);
                l_volume_after = ((Calvovio.EvGraphics.Ev2DItems.EvProgressBar)l_bar).ProgressStatus;
                foreach (object l_frame in m_fixture.PressUntil(Buttons.A, () => m_fixture.Active<MainMenuScreen>() != null, "the main menu")
                    .Concat(HurdleFixture.Frames(10))
                    .Concat(MainMenuTo110m()))
                {
                    yield return l_frame;
                }

                // A alone, pressed again and again: off the blocks, then no faster.
                Dash100mRunner l_runner = m_fixture.Runners[0];
                for (int i = 0; i < 20; i++)
                {
                    m_fixture.Pad.Set(Buttons.A, i % 2 == 0);
                    yield return null;
                }
                Assert.True(l_runner.IsRunning);
                l_speed_a_only = l_runner.AvatarSpeed;
                // A and B in turn, up to 1.5 m before the first hurdle (13.72 m; a hit slows down).
                for (int i = 0; l_runner.DistanceRun < 12.2f; i++)
                {
                    m_fixture.Pad.Set(Buttons.A, i % 2 == 0);
                    m_fixture.Pad.Set(Buttons.B, i % 2 == 1);
                    yield return null;
                }
                m_fixture.Pad.Set(Buttons.A, false);
                m_fixture.Pad.Set(Buttons.B, false);
                l_speed_alternating = l_runner.AvatarSpeed;

                // START pauses: "Return to game" resumes the race; "Restart" puts the runners back
                // in the blocks before the gun; "Return to main menu" leaves.
                foreach (object l_frame in m_fixture.PressUntil(Buttons.Start, () => m_fixture.Active<PauseScreen>() != null, "the pause")
                    .Concat(HurdleFixture.Frames(10))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => !m_fixture.Screens.OfType<PauseScreen>().Any(), "the race again")))
                {
                    yield return l_frame;
                }
                Assert.False((bool)HurdleFixture.Field(m_fixture.Event, "m_paused"));
                foreach (object l_frame in m_fixture.PressUntil(Buttons.Start, () => m_fixture.Active<PauseScreen>() != null, "the pause")
                    .Concat(HurdleFixture.Frames(10))
                    .Concat(m_fixture.SelectEntry(() => m_fixture.Active<PauseScreen>(), 1))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => !m_fixture.Screens.OfType<PauseScreen>().Any(), "the restart"))
                    .Concat(HurdleFixture.Frames(5)))
                {
                    yield return l_frame;
                }
                Assert.False(m_fixture.Event.Started);
                Assert.Equal(0f, m_fixture.Runners[0].DistanceRun);
                foreach (object l_frame in m_fixture.PressUntil(Buttons.Start, () => m_fixture.Active<PauseScreen>() != null, "the pause")
                    .Concat(HurdleFixture.Frames(10))
                    .Concat(m_fixture.SelectEntry(() => m_fixture.Active<PauseScreen>(), 2))
                    .Concat(m_fixture.PressUntil(Buttons.A, () => m_fixture.Active<MainMenuScreen>() != null, "the main menu")))
                {
                    yield return l_frame;
                }
            }
        }
    }

    static class RankExtensions
    {
        /// <summary>
        /// Rank (0 = first) of a_runner in the event's podium order.
        /// </summary>
        public static int SortedRank(this Dash100Event a_event, Dash100mRunner a_runner)
        {
            Dash100mRunner[] l_ranked = (Dash100mRunner[])HurdleFixture.Field(a_event, "m_ranked_runners");
            return Array.IndexOf(l_ranked, a_runner);
        }
    }
}
