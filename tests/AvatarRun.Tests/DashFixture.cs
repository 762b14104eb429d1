using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AvatarRun;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarDash for all the tests of the collection, run on a thread of its own, with a
    /// virtual pad. A test hands it a script: each step of the script runs in one Draw of the
    /// game, on the game's thread (once per frame, after the frame's updates; SDL reads the pad
    /// once per frame). Saved data goes to a fresh folder (XDG_DATA_HOME).
    /// </summary>
    public sealed class DashFixture : IDisposable
    {
        #region Fields
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

        public string DataHome;
        public VirtualPad Pad;
        public AvatarDash Dash;
        public HighscoreComponent Original;
        Thread m_thread;
        volatile bool m_exit;
        ManualResetEventSlim m_ready = new ManualResetEventSlim();
        ManualResetEventSlim m_done = new ManualResetEventSlim();
        IEnumerator<object> m_script;
        Exception m_error;
        #endregion

        #region Members
        public DashFixture()
        {
            DataHome = Path.Combine(Path.GetTempPath(), "AvatarRunTests-" + Guid.NewGuid().ToString("N"));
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
                using (AvatarDash l_game = new AvatarDash())
                {
                    Dash = l_game;
                    Original = HighscoreComponent.Global;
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
        /// each Draw.
        /// </summary>
        sealed class ScriptRunner : DrawableGameComponent
        {
            DashFixture m_fixture;

            public ScriptRunner(DashFixture a_fixture) : base(a_fixture.Dash)
            {
                m_fixture = a_fixture;
            }

            public override void Initialize()
            {
                m_fixture.Pad = new VirtualPad();
                base.Initialize();
            }

            public override void Draw(GameTime a_gameTime)
            {
                m_fixture.Step();
            }
        }

        void Step()
        {
            m_ready.Set();
            if (m_exit)
            {
                Dash.Exit();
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
        /// Back to the splash screen as the game starts, in trial or not, with the game's own
        /// high-score component as the global one.
        /// </summary>
        public IEnumerable<object> Restart(bool a_trial)
        {
            Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = a_trial;
            foreach (HighscoreComponent l_other in Dash.Components.OfType<HighscoreComponent>().ToList())
            {
                Dash.Components.Remove(l_other);
            }
            Dash.Components.Add(Original);
            HighscoreComponent.Global = Original;
            Dash.paused = false;
            Dash.menus.resetMenus();
            Dash.menus.currentScreen = Screens.Splash;
            Dash.menus.targetScreen = Screens.Splash;
            return Frames(30);
        }

        /// <summary>
        /// Waits until the menus show a_screen and its window has grown.
        /// </summary>
        public IEnumerable<object> WaitFor(Screens a_screen, int a_timeoutSeconds)
        {
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (Dash.menus.currentScreen != a_screen)
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("no " + a_screen + " screen, still on " + Dash.menus.currentScreen);
                }
                yield return null;
            }
            foreach (object l_frame in Frames(30))
            {
                yield return l_frame;
            }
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
        /// Taps a_button, then waits for a_screen.
        /// </summary>
        public IEnumerable<object> Press(Buttons a_button, Screens a_screen)
        {
            return Tap(a_button).Concat(WaitFor(a_screen, 20));
        }

        public static IEnumerable<object> Frames(int a_count)
        {
            for (int i = 0; i < a_count; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// From the splash into a one-player SpeedRun on fiji, then no input until the stats show.
        /// </summary>
        public IEnumerable<object> SpeedRunOnFiji()
        {
            return Press(Buttons.A, Screens.MainMenu)
                .Concat(Press(Buttons.A, Screens.ThemeSelect))
                .Concat(Press(Buttons.A, Screens.PlayerJoin))
                .Concat(Tap(Buttons.A))
                .Concat(Frames(10))
                .Concat(Press(Buttons.A, Screens.Ingame))
                .Concat(WaitFor(Screens.Stats, 90));
        }

        public void Dispose()
        {
            m_exit = true;
            m_thread.Join(TimeSpan.FromSeconds(20));
            if (Directory.Exists(DataHome))
            {
                Directory.Delete(DataHome, true);
            }
        }
        #endregion
    }

    [CollectionDefinition("Dash")]
    public class DashCollection : ICollectionFixture<DashFixture>
    {
    }
}
