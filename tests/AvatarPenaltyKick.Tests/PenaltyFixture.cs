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
    /// One AvatarPenaltyKick for all the tests of the collection, run on a thread of its own, with
    /// a virtual pad. A test hands it a script: each step of the script runs in one Update of the
    /// game, on the game's thread. Saved data goes to a fresh folder (XDG_DATA_HOME).
    /// </summary>
    public sealed class PenaltyFixture : IDisposable
    {
        #region Fields
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

        public string DataHome;
        public VirtualPad Pad;
        public VirtualPad Pad2;
        public AvatarPenaltyKick.AvatarPenaltyKick Game;
        Thread m_thread;
        bool m_exit;
        ManualResetEventSlim m_ready = new ManualResetEventSlim();
        ManualResetEventSlim m_done = new ManualResetEventSlim();
        IEnumerator<object> m_script;
        Exception m_error;
        #endregion

        #region Members
        public PenaltyFixture()
        {
            DataHome = Path.Combine(Path.GetTempPath(), "AvatarPenaltyKickTests-" + Guid.NewGuid().ToString("N"));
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
                using (AvatarPenaltyKick.AvatarPenaltyKick l_game = new AvatarPenaltyKick.AvatarPenaltyKick())
                {
                    Game = l_game;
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
            PenaltyFixture m_fixture;

            public ScriptRunner(PenaltyFixture a_fixture) : base(a_fixture.Game)
            {
                m_fixture = a_fixture;
            }

            public override void Initialize()
            {
                m_fixture.Pad = new VirtualPad();
                m_fixture.Pad2 = new VirtualPad();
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
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (!a_condition())
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("waited in vain for " + a_what + "; screens: " +
                        string.Join(", ", Screens.Select(s => s.GetType().Name)));
                }
                yield return null;
            }
        }

        /// <summary>
        /// Presses a_button until the game has seen it for a few frames, then lets it go until the
        /// game has seen that too (SDL hands pad changes to the game once per tick, which may hold
        /// several updates). a_pad is the first pad unless told.
        /// </summary>
        public IEnumerable<object> Tap(Buttons a_button, PlayerIndex a_pad = PlayerIndex.One)
        {
            return Hold(a_button, true, a_pad).Concat(Hold(a_button, false, a_pad));
        }

        IEnumerable<object> Hold(Buttons a_button, bool a_down, PlayerIndex a_pad)
        {
            (a_pad == PlayerIndex.One ? Pad : Pad2).Set(a_button, a_down);
            for (int i = 0; i < 600 && GamePad.GetState(a_pad).IsButtonDown(a_button) != a_down; i++)
            {
                yield return null;
            }
            foreach (object l_frame in Frames(3))
            {
                yield return l_frame;
            }
        }

        /// <summary>
        /// Sets the left stick's X axis (-1 .. 1) of a_pad and waits until the game sees it.
        /// </summary>
        public IEnumerable<object> LeftStickX(float a_x, PlayerIndex a_pad = PlayerIndex.One)
        {
            (a_pad == PlayerIndex.One ? Pad : Pad2).SetAxis(0, (short)(a_x * 32767));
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

        public static IEnumerable<object> Frames(int a_count)
        {
            for (int i = 0; i < a_count; i++)
            {
                yield return null;
            }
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
                    throw new TimeoutException("no main menu; screens: " + string.Join(", ", Screens.Select(s => s.GetType().Name)));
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

        /// <summary>
        /// Reads the field a_name of a_object, declared on its type or a base type.
        /// </summary>
        public static object Field(object a_object, string a_name)
        {
            return FieldInfo(a_object.GetType(), a_name).GetValue(a_object);
        }

        public static object Property(object a_object, string a_name)
        {
            return a_object.GetType().GetProperty(a_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(a_object);
        }

        public static void SetField(object a_object, string a_name, object a_value)
        {
            FieldInfo(a_object.GetType(), a_name).SetValue(a_object, a_value);
        }

        static FieldInfo FieldInfo(Type a_type, string a_name)
        {
            for (Type l_type = a_type; l_type != null; l_type = l_type.BaseType)
            {
                FieldInfo l_field = l_type.GetField(a_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (l_field != null)
                {
                    return l_field;
                }
            }
            throw new MissingFieldException(a_type.Name, a_name);
        }

        public void Dispose()
        {
            m_exit = true;
            m_thread.Join(TimeSpan.FromSeconds(20));
        }
        #endregion
    }

    [CollectionDefinition("Penalty")]
    public class PenaltyCollection : ICollectionFixture<PenaltyFixture>
    {
    }
}
