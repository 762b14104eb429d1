using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Calvovio;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarBowling for all the tests of the collection, run on a thread of its own, with a
    /// virtual pad. A test hands it a script: each step of the script runs in one Update of the
    /// game, on the game's thread. Saved data goes to a fresh folder (XDG_DATA_HOME).
    /// </summary>
    public sealed class BowlingFixture : IDisposable
    {
        #region Fields
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

        public string DataHome;
        public VirtualPad Pad;
        public AvatarBowling.AvatarBowling Game;
        public EvEngine Engine;
        Thread m_thread;
        bool m_exit;
        ManualResetEventSlim m_ready = new ManualResetEventSlim();
        ManualResetEventSlim m_done = new ManualResetEventSlim();
        IEnumerator<object> m_script;
        Exception m_error;
        #endregion

        #region Members
        public BowlingFixture()
        {
            DataHome = Path.Combine(Path.GetTempPath(), "AvatarBowlingTests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            m_thread = new Thread(RunGame);
            m_thread.Start();
            Assert.True(m_ready.Wait(StartTimeout), "the game did not start");
            Assert.Null(m_error);
        }

        void RunGame()
        {
            try
            {
                using (AvatarBowling.AvatarBowling l_game = new AvatarBowling.AvatarBowling())
                {
                    Game = l_game;
                    Engine = l_game.Components.OfType<EvEngine>().First();
                    l_game.Components.Add(new ScriptRunner(this));
                    l_game.Run();
                }
            }
            catch (Exception e)
            {
                m_error = e;
                m_ready.Set();
                m_done.Set();
            }
        }

        /// <summary>
        /// Runs on the game thread: plugs the pad in at Game.Initialize and steps the script at
        /// each Update.
        /// </summary>
        sealed class ScriptRunner : GameComponent
        {
            BowlingFixture m_fixture;

            public ScriptRunner(BowlingFixture a_fixture) : base(a_fixture.Game)
            {
                m_fixture = a_fixture;
            }

            public override void Initialize()
            {
                m_fixture.Pad = new VirtualPad();
                base.Initialize();
            }

            public override void Update(GameTime a_gameTime)
            {
                m_fixture.Step();
            }
        }

        void Step()
        {
            m_ready.Set();
            if (m_exit)
            {
                Game.Exit();
            }
            if (m_script == null)
            {
                return;
            }
            try
            {
                if (m_script.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                m_error = e;
            }
            m_script = null;
            m_done.Set();
        }

        /// <summary>
        /// Runs a_script on the game thread, one step per frame, and rethrows what it threw.
        /// </summary>
        public void Run(IEnumerable<object> a_script, int a_timeoutSeconds)
        {
            m_error = null;
            m_done.Reset();
            m_script = a_script.GetEnumerator();
            bool l_finished = m_done.Wait(TimeSpan.FromSeconds(a_timeoutSeconds));
            m_script = null;
            if (m_error != null)
            {
                throw new Exception("script failed", m_error);
            }
            Assert.True(l_finished, "the script did not finish in time");
        }

        /// <summary>
        /// The screen on top of the screen manager's stack.
        /// </summary>
        public EvGameScreen TopScreen
        {
            get
            {
                EvGameScreen[] l_screens = Engine.ScreenManager.GetScreens();
                return l_screens.Length == 0 ? null : l_screens[l_screens.Length - 1];
            }
        }

        /// <summary>
        /// Waits until the top screen is named a_screen and takes input, then a few frames more.
        /// </summary>
        public IEnumerable<object> WaitFor(string a_screen, int a_timeoutSeconds)
        {
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (TopScreen == null || TopScreen.GetType().Name != a_screen || TopScreen.ScreenState != EvScreenState.Active)
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("no " + a_screen + " screen, still on " + (TopScreen == null ? "none" : TopScreen.GetType().Name));
                }
                yield return null;
            }
            foreach (object l_frame in Frames(20))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// Waits until a_condition holds.
        /// </summary>
        public static IEnumerable<object> Until(Func<bool> a_condition, int a_timeoutSeconds, string a_what)
        {
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (!a_condition())
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("timed out waiting for " + a_what);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Taps a_button every few frames until a_condition holds (a press can fall on a frame
        /// where the screen takes no input, during a transition).
        /// </summary>
        public IEnumerable<object> TapUntil(Buttons a_button, Func<bool> a_condition, int a_timeoutSeconds, string a_what)
        {
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (!a_condition())
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("timed out pressing " + a_button + " for " + a_what + ", on " + (TopScreen == null ? "none" : TopScreen.GetType().Name));
                }
                foreach (object l_frame in Tap(a_button))
                {
                    yield return l_frame;
                }
                for (int i = 0; i < 15 && !a_condition(); i++)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Taps a_button until the top screen is named a_screen and takes input.
        /// </summary>
        public IEnumerable<object> Press(Buttons a_button, string a_screen, int a_timeoutSeconds)
        {
            return TapUntil(a_button, () => TopScreen != null && TopScreen.GetType().Name == a_screen, a_timeoutSeconds, a_screen)
                .Concat(WaitFor(a_screen, a_timeoutSeconds));
        }

        /// <summary>
        /// Presses a_button for a few frames, then lets it go for a few.
        /// </summary>
        public IEnumerable<object> Tap(Buttons a_button)
        {
            Pad.Set(a_button, true);
            foreach (object l_frame in Frames(3))
            {
                yield return l_frame;
            }
            Pad.Set(a_button, false);
            foreach (object l_frame in Frames(3))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// Holds an axis (0 left X, 1 left Y, 2 right X, 3 right Y; SDL's Y grows downwards) for a
        /// few frames, then centres it.
        /// </summary>
        public IEnumerable<object> Push(int a_axis, short a_value)
        {
            Pad.SetAxis(a_axis, a_value);
            foreach (object l_frame in Frames(4))
            {
                yield return l_frame;
            }
            Pad.SetAxis(a_axis, 0);
            foreach (object l_frame in Frames(4))
            {
                yield return l_frame;
            }
        }

        public static IEnumerable<object> Frames(int a_count)
        {
            for (int i = 0; i < a_count; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// A private field of an object of the game, by name.
        /// </summary>
        public static object Field(object a_target, string a_name)
        {
            FieldInfo l_field = a_target.GetType().GetField(a_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True(l_field != null, "no field " + a_name + " in " + a_target.GetType().Name);
            return l_field.GetValue(a_target);
        }

        public static void SetField(object a_target, string a_name, object a_value)
        {
            a_target.GetType().GetField(a_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(a_target, a_value);
        }

        public static object Call(object a_target, string a_name, params object[] a_arguments)
        {
            MethodInfo l_method = a_target.GetType().GetMethod(a_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True(l_method != null, "no method " + a_name + " in " + a_target.GetType().Name);
            return l_method.Invoke(a_target, a_arguments);
        }

        /// <summary>
        /// A property of an object of the game (public or not), by name.
        /// </summary>
        public static object Property(object a_target, string a_name)
        {
            PropertyInfo l_property = a_target.GetType().GetProperty(a_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True(l_property != null, "no property " + a_name + " in " + a_target.GetType().Name);
            return l_property.GetValue(a_target);
        }

        /// <summary>
        /// From wherever the program is (splash screen, main menu, high scores, match) to the
        /// first frame of a one-pad match of one player, waiting for the first throw.
        /// </summary>
        public IEnumerable<object> EnsureMatch()
        {
            if (Match != null && IsState("m_state_move_player") && (int)Field(Match, "m_current_frame") == 0 && (int)Field(Match, "m_throw_count") == 0)
            {
                yield break;
            }
            foreach (object l_frame in ToMainMenu()
                .Concat(Press(Buttons.A, "GamePadsScreen", 20))
                .Concat(Press(Buttons.A, "PlayerSelectionScreen", 20))
                .Concat(TapUntil(Buttons.A, () => (bool)Property(FirstPlayerConfig(), "AvatarSelected"), 20, "the first avatar locked"))
                .Concat(Press(Buttons.Start, "GameScreen", 60))
                .Concat(Until(() => IsState("m_state_move_player"), 20, "the first throw")))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// From the splash screen, a match or the high scores to the main menu.
        /// </summary>
        public IEnumerable<object> ToMainMenu()
        {
            if (TopScreen != null && TopScreen.GetType().Name == "EvSplashScreen")
            {
                foreach (object l_frame in WaitFor("EvSplashScreen", 30)
                    .Concat(Until(() => (bool)Field(TopScreen, "m_resources_loaded"), 30, "the splash screen's resources"))
                    .Concat(Press(Buttons.Start, "MainMenuScreen", 20)))
                {
                    yield return l_frame;
                }
            }
            else if (TopScreen != null && TopScreen.GetType().Name == "HighScoreScreen")
            {
                foreach (object l_frame in Press(Buttons.Back, "MainMenuScreen", 20))
                {
                    yield return l_frame;
                }
            }
            else if (Match != null)
            {
                // Pause, then "Return to main menu" (the pause menu's last entry).
                foreach (object l_frame in Press(Buttons.Start, "PauseScreen", 20)
                    .Concat(Select(2, "MainMenuScreen", 60)))
                {
                    yield return l_frame;
                }
            }
            foreach (object l_frame in WaitFor("MainMenuScreen", 60))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// Moves the menu on top down to its entry a_index and chooses it, then waits for
        /// a_screen.
        /// </summary>
        public IEnumerable<object> Select(int a_index, string a_screen, int a_timeoutSeconds)
        {
            return TapUntil(Buttons.DPadDown, () => (int)Property(TopScreen, "SelectedEntryIndex") == a_index, 20, "menu entry " + a_index)
                .Concat(Press(Buttons.A, a_screen, a_timeoutSeconds));
        }

        /// <summary>
        /// The match (BaseGame) of the game screen on top, or null.
        /// </summary>
        public object Match
        {
            get
            {
                EvGameScreen l_top = TopScreen;
                return l_top != null && l_top.GetType().Name == "GameScreen" ? Field(l_top, "m_game") : null;
            }
        }

        /// <summary>
        /// Whether the match's state machine is in the state held by the field a_state.
        /// </summary>
        public bool IsState(string a_state)
        {
            object l_match = Match;
            return l_match != null && (bool)Call(Field(l_match, "m_FSM"), "IsState", Field(l_match, a_state));
        }

        /// <summary>
        /// From the move state: A to aim, the right stick pulled down then pushed up (with
        /// a_aim across), then the roll until the pins are counted.
        /// </summary>
        public IEnumerable<object> Throw(short a_aim)
        {
            foreach (object l_frame in TapUntil(Buttons.A, () => IsState("m_state_perform_throw"), 20, "aiming"))
            {
                yield return l_frame;
            }
            for (int i = 0; i < 10 && !IsState("m_state_ball_rolling"); i++)
            {
                foreach (object l_frame in Push(3, 32767))
                {
                    yield return l_frame;
                }
                Pad.SetAxis(2, a_aim);
                foreach (object l_frame in Push(3, -32767))
                {
                    yield return l_frame;
                }
                Pad.SetAxis(2, 0);
            }
            foreach (object l_frame in Until(() => IsState("m_state_display_score"), 40, "the pins counted"))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// From the score display: waits for the animations, then A to go on.
        /// </summary>
        public IEnumerable<object> Continue()
        {
            foreach (object l_frame in Until(() => (bool)Field(Match, "m_score_shown"), 20, "the score shown")
                .Concat(TapUntil(Buttons.A, () => !IsState("m_state_display_score"), 20, "the next throw")))
            {
                yield return l_frame;
            }
        }

        object FirstPlayerConfig()
        {
            return ((Array)Field(TopScreen, "m_players_configs_array")).GetValue(0);
        }

        public void Dispose()
        {
            m_exit = true;
            m_thread.Join(TimeSpan.FromSeconds(20));
        }
        #endregion
    }

    [CollectionDefinition("Bowling")]
    public class BowlingCollection : ICollectionFixture<BowlingFixture>
    {
    }
}
