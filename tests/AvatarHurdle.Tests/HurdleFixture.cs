using System;
using System.Collections.Generic;
using System.Linq;
using AvatarHurdle.Game;
using AvatarHurdle.Game.GameObject;
using AvatarHurdle.GameScreen;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarHurdle for all the tests of the collection (GameFixture), its script stepped at
    /// each Draw: the game reads the pad once per frame drawn (a slow machine runs several
    /// Updates per Draw), so each step is seen by the game.
    /// </summary>
    public sealed class HurdleFixture : GameFixture<AvatarHurdle.AvatarHurdle>
    {
        #region Fields
        public List<string> Log = new List<string>();
        public EvEngine Engine;
        #endregion

        #region Members
        public HurdleFixture() : base("AvatarHurdleTests", true)
        {
            Describe = () => " (screens: " + string.Join(", ", Screens.Select(s => s.GetType().Name + ":" + s.ScreenState)) + ")";
        }

        protected override void RunGame()
        {
            AvatarHurdle.AvatarHurdle l_game = new AvatarHurdle.AvatarHurdle();
            Engine = l_game.Components.OfType<EvEngine>().Single();
            Play(l_game);
        }

        /// <summary>
        /// The screens on the stack, bottom first.
        /// </summary>
        public EvGameScreen[] Screens
        {
            get { return Engine.ScreenManager.GetScreens(); }
        }

        /// <summary>
        /// The active screen of type T on the stack, or null.
        /// </summary>
        public T Active<T>() where T : EvGameScreen
        {
            return Screens.OfType<T>().FirstOrDefault(s => s.ScreenState == EvScreenState.Active);
        }

        /// <summary>
        /// The event the game screen runs, or null.
        /// </summary>
        internal Dash100Event Event
        {
            get
            {
                GameScreen l_screen = Screens.OfType<GameScreen>().FirstOrDefault();
                return l_screen == null ? null : (Dash100Event)Field(l_screen, "m_event");
            }
        }

        /// <summary>
        /// The runners of the running event, in lane order.
        /// </summary>
        internal Dash100mRunner[] Runners
        {
            get { return (Dash100mRunner[])Field(Event, "m_runners"); }
        }

        /// <summary>
        /// Waits until a screen of type T is active, then a few frames more for its transition.
        /// </summary>
        public IEnumerable<object> WaitForScreen<T>(int a_timeoutSeconds) where T : EvGameScreen
        {
            return WaitFor(() => Active<T>() != null, "an active " + typeof(T).Name, a_timeoutSeconds).Concat(Frames(20));
        }

        /// <summary>
        /// From the splash (START) to the main menu.
        /// </summary>
        public IEnumerable<object> PassSplash()
        {
            DateTime l_end = DateTime.Now.AddSeconds(40);
            while (!Screens.OfType<MainMenuScreen>().Any())
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("no main menu after the splash");
                }
                foreach (object l_frame in Tap(Buttons.Start).Concat(Frames(30)))
                {
                    yield return l_frame;
                }
            }
            foreach (object l_frame in WaitForScreen<MainMenuScreen>(30))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// On the player selection: the first pad picks its avatar (A) and starts (START).
        /// </summary>
        public IEnumerable<object> SelectAndStart()
        {
            return WaitForScreen<PlayerSelectionScreen>(20)
                .Concat(PressUntil(Buttons.A, () => FirstPlayer().AvatarSelected, "the avatar of the first pad chosen"))
                .Concat(PressUntil(Buttons.Start, () => Screens.OfType<GameScreen>().Any(), "the game screen"))
                .Concat(WaitFor(() => Event != null && Event.Initialized(), "the event", 40));
        }

        /// <summary>
        /// The selected entry of a menu screen.
        /// </summary>
        public static int Selected(EvGameScreen a_menu)
        {
            return (int)Field(a_menu, "m_selected_entry");
        }

        /// <summary>
        /// Moves the selection of the active menu a_menu down (or up) to entry a_index; on slow
        /// frames one tap may move it two entries, so the direction is chosen again after each.
        /// </summary>
        public IEnumerable<object> SelectEntry(Func<EvGameScreen> a_menu, int a_index)
        {
            while (Selected(a_menu()) != a_index)
            {
                Buttons l_button = Selected(a_menu()) < a_index ? Buttons.DPadDown : Buttons.DPadUp;
                foreach (object l_frame in PressUntil(l_button, () => l_button == Buttons.DPadDown ? Selected(a_menu()) >= a_index : Selected(a_menu()) <= a_index, "entry " + a_index))
                {
                    yield return l_frame;
                }
            }
        }

        /// <summary>
        /// Player 1 on the player selection screen.
        /// </summary>
        internal PlayerSelectionScreen.PlayerConfig FirstPlayer()
        {
            PlayerSelectionScreen l_screen = Screens.OfType<PlayerSelectionScreen>().Single();
            return ((PlayerSelectionScreen.PlayerConfig[])Field(l_screen, "m_players_configs_array"))[0];
        }

        /// <summary>
        /// Taps a_button, half a second apart, until a_condition holds (screens take input only once
        /// their transition is over).
        /// </summary>
        public IEnumerable<object> PressUntil(Buttons a_button, Func<bool> a_condition, string a_what)
        {
            for (int i = 0; !a_condition(); i++)
            {
                if (i == 20)
                {
                    throw new TimeoutException("pressed " + a_button + " in vain for " + a_what + Describe());
                }
                foreach (object l_frame in Tap(a_button).Concat(Frames(12)))
                {
                    yield return l_frame;
                }
            }
        }

        /// <summary>
        /// Runs the race of the first pad: once the gun has gone, A and B in turn (one frame each),
        /// Y from 2.4 m to 1.2 m before each hurdle of lane 0 (a jump spans 3 m of track whatever the
        /// speed; the placeholder animation lifts the hurdler from 0.25 m to 2.75 m of it), until
        /// every runner has finished and the podium shows.
        /// </summary>
        public IEnumerable<object> RunRace(int a_timeoutSeconds)
        {
            foreach (object l_frame in WaitFor(() => Event.Started, "the gun", 20))
            {
                yield return l_frame;
            }
            Dash100Event l_event = Event;
            Dash100mRunner l_runner = Runners[0];
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            bool l_a = false;
            int l_frames = 0;
            DateTime l_start = DateTime.Now;
            while (!l_event.IsPodiumState)
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("no podium; runner 0 at " + l_runner.DistanceRun + " m");
                }
                l_a = !l_a;
                Pad.Set(Buttons.A, l_a);
                Pad.Set(Buttons.B, !l_a);
                bool l_jump = false;
                for (int i = 0; i < 10; i++)
                {
                    float l_ahead = l_event.GetHurdleParametricPosition(i) - l_runner.DistanceRun;
                    l_jump |= l_ahead > 1.2f && l_ahead < 2.4f;
                }
                Pad.Set(Buttons.Y, l_jump);
                if (++l_frames % 40 == 0)
                {
                    Log.Add(string.Format("{0:F2}s d={1:F1} v={2:F2} run={3} jump={4}", (DateTime.Now - l_start).TotalSeconds, l_runner.DistanceRun, l_runner.AvatarSpeed, l_runner.IsRunning, l_jump));
                }
                yield return null;
            }
            Pad.Set(Buttons.A, false);
            Pad.Set(Buttons.B, false);
            Pad.Set(Buttons.Y, false);
            foreach (object l_frame in Frames(30))
            {
                yield return l_frame;
            }
        }
        #endregion
    }

    [CollectionDefinition("Hurdle")]
    public class HurdleCollection : ICollectionFixture<HurdleFixture>
    {
    }

    static class EventExtensions
    {
        /// <summary>
        /// Whether the event's runners exist (its Initialize has run).
        /// </summary>
        public static bool Initialized(this Dash100Event a_event)
        {
            Dash100mRunner[] l_runners = (Dash100mRunner[])HurdleFixture.Field(a_event, "m_runners");
            return l_runners.All(r => r != null);
        }
    }
}
