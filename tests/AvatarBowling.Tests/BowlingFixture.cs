using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calvovio;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarBowling for all the tests of the collection (GameFixture), its script stepped at
    /// each Update.
    /// </summary>
    public sealed class BowlingFixture : GameFixture<AvatarBowling.AvatarBowling>
    {
        #region Fields
        public EvEngine Engine;
        #endregion

        #region Members
        public BowlingFixture() : base("AvatarBowlingTests")
        {
            Describe = () => ", still on " + (TopScreen == null ? "none" : TopScreen.GetType().Name);
        }

        protected override void RunGame()
        {
            AvatarBowling.AvatarBowling l_game = new AvatarBowling.AvatarBowling();
            Engine = l_game.Components.OfType<EvEngine>().First();
            Play(l_game);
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
            return WaitFor(() => TopScreen != null && TopScreen.GetType().Name == a_screen && TopScreen.ScreenState == EvScreenState.Active, "the " + a_screen + " screen", a_timeoutSeconds).Concat(Frames(20));
        }

        /// <summary>
        /// Waits until a_condition holds.
        /// </summary>
        public static IEnumerable<object> Until(Func<bool> a_condition, int a_timeoutSeconds, string a_what)
        {
            return WaitFor(a_condition, a_what, a_timeoutSeconds);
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
                    throw new TimeoutException("timed out pressing " + a_button + " for " + a_what + Describe());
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
        /// Holds an axis (0 left X, 1 left Y, 2 right X, 3 right Y; SDL's Y grows downwards) until
        /// the game reads it, a few frames, then centres it the same way (as Hold does for buttons).
        /// </summary>
        public IEnumerable<object> Push(int a_axis, short a_value)
        {
            foreach (short l_value in new short[] { a_value, 0 })
            {
                Pad.SetAxis(a_axis, l_value);
                foreach (object l_frame in WaitFor(() => Math.Abs(Axis(a_axis) - l_value / 32767f) < 0.01f, "axis " + a_axis, 10).Concat(Frames(4)))
                {
                    yield return l_frame;
                }
            }
        }

        /// <summary>
        /// Axis a_axis of the first pad as the game reads it, in SDL's directions.
        /// </summary>
        static float Axis(int a_axis)
        {
            GamePadThumbSticks l_sticks = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.None).ThumbSticks;
            return new[] { l_sticks.Left.X, -l_sticks.Left.Y, l_sticks.Right.X, -l_sticks.Right.Y }[a_axis];
        }

        public static object Call(object a_target, string a_name, params object[] a_arguments)
        {
            MethodInfo l_method = a_target.GetType().GetMethod(a_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True(l_method != null, "no method " + a_name + " in " + a_target.GetType().Name);
            return l_method.Invoke(a_target, a_arguments);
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
        /// From the move state: A to aim, the right stick pulled down then, a_hold frames later,
        /// pushed up (with a_aim across; a longer hold throws softer), then the roll until the pins
        /// are counted.
        /// </summary>
        public IEnumerable<object> Throw(short a_aim, int a_hold = 0)
        {
            foreach (object l_frame in TapUntil(Buttons.A, () => IsState("m_state_perform_throw"), 20, "aiming"))
            {
                yield return l_frame;
            }
            for (int i = 0; i < 10 && !IsState("m_state_ball_rolling"); i++)
            {
                foreach (object l_frame in Push(3, 32767).Concat(Frames(a_hold)))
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
        #endregion
    }

    [CollectionDefinition("Bowling")]
    public class BowlingCollection : ICollectionFixture<BowlingFixture>
    {
    }
}
