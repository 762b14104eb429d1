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
    /// One AvatarPenaltyKick for all the tests of the collection (GameFixture), with two pads, its
    /// script stepped at each Update.
    /// </summary>
    public sealed class PenaltyFixture : GameFixture<AvatarPenaltyKick.AvatarPenaltyKick>
    {
        #region Members
        public PenaltyFixture() : base("AvatarPenaltyKickTests", false, 2)
        {
            Describe = () => "; screens: " + string.Join(", ", Screens.Select(s => s.GetType().Name));
        }

        protected override void RunGame()
        {
            Play(new AvatarPenaltyKick.AvatarPenaltyKick());
        }

        /// <summary>
        /// The engine the game made.
        /// </summary>
        public EvEngine Engine
        {
            get { return (EvEngine)Field(Game, "m_engine"); }
        }

        /// <summary>
        /// The screens on the engine's stack, bottom first.
        /// </summary>
        public EvGameScreen[] Screens
        {
            get { return Engine.ScreenManager.GetScreens(); }
        }

        /// <summary>
        /// The topmost screen of the type named a_type_name, or null.
        /// </summary>
        public EvGameScreen FindScreen(string a_type_name)
        {
            return Screens.LastOrDefault(s => s.GetType().Name == a_type_name);
        }

        /// <summary>
        /// Waits until a screen of the type named a_type_name is on the stack and takes input, then a few frames.
        /// </summary>
        public IEnumerable<object> WaitFor(string a_type_name, int a_timeoutSeconds)
        {
            return WaitUntil(() => FindScreen(a_type_name) != null && FindScreen(a_type_name).ScreenState == EvScreenState.Active, "an active " + a_type_name, a_timeoutSeconds).Concat(Frames(20));
        }

        /// <summary>
        /// Waits until a_condition holds.
        /// </summary>
        public IEnumerable<object> WaitUntil(Func<bool> a_condition, string a_what, int a_timeoutSeconds)
        {
            return WaitFor(a_condition, a_what, a_timeoutSeconds);
        }

        /// <summary>
        /// Sets the left stick's X axis (-1 .. 1) of a_pad and waits until the game sees it.
        /// </summary>
        public IEnumerable<object> LeftStickX(float a_x, PlayerIndex a_pad = PlayerIndex.One)
        {
            Pads[(int)a_pad].SetAxis(0, (short)(a_x * 32767));
            for (int i = 0; i < 600 && Math.Abs(GamePad.GetState(a_pad, GamePadDeadZone.None).ThumbSticks.Left.X - a_x) > 0.01f; i++)
            {
                yield return null;
            }
            foreach (object l_frame in Frames(3))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// Moves the main menu's selection to the entry a_index with the pad.
        /// </summary>
        public IEnumerable<object> SelectMenuEntry(int a_index)
        {
            EvGameScreen l_menu = FindScreen("MainMenuScreen");
            PropertyInfo l_selected = typeof(Calvovio.EvGameState.EvGameScreens.EvMenuScreens.EvMenuScreen).GetProperty("SelectedEntryIndex", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < 10 && (int)l_selected.GetValue(l_menu) != a_index; i++)
            {
                foreach (object l_frame in Tap((int)l_selected.GetValue(l_menu) < a_index ? Buttons.DPadDown : Buttons.DPadUp).Concat(Frames(30)))
                {
                    yield return l_frame;
                }
            }
            Assert.Equal(a_index, (int)l_selected.GetValue(l_menu));
        }

        /// <summary>
        /// From wherever the game is to its main menu: the splash takes Start.
        /// </summary>
        public IEnumerable<object> ToMainMenu()
        {
            DateTime l_end = DateTime.Now.AddSeconds(30);
            while (FindScreen("MainMenuScreen") == null || Screens.Length != 1)
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("no main menu" + Describe());
                }
                if (FindScreen("EvSplashScreen") != null)
                {
                    foreach (object l_frame in Tap(Buttons.Start))
                    {
                        yield return l_frame;
                    }
                }
                yield return null;
            }
            foreach (object l_frame in Frames(30))
            {
                yield return l_frame;
            }
        }
        #endregion
    }

    [CollectionDefinition("Penalty")]
    public class PenaltyCollection : ICollectionFixture<PenaltyFixture>
    {
    }
}
