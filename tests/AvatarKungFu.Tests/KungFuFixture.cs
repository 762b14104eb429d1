using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AvatarKungFu;
using AvatarKungFu.GameScreens;
using Calvovio;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarKungFu for all the tests of the collection, run on a thread of its own, with a
    /// virtual pad. A test hands it a script: each step of the script runs in one Update of the
    /// game, on the game's thread. Saved data goes to a fresh folder (XDG_DATA_HOME).
    /// </summary>
    public sealed class KungFuFixture : IDisposable
    {
        #region Fields
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

        public VirtualPad Pad;
        internal global::AvatarKungFu.AvatarKungFu Game;
        internal EvEngine Engine;
        Thread m_thread;
        bool m_exit;
        ManualResetEventSlim m_ready = new ManualResetEventSlim();
        ManualResetEventSlim m_done = new ManualResetEventSlim();
        IEnumerator<object> m_script;

        /// <summary>
        /// Run by Run once its script is over (passed or not), on the game thread; then cleared.
        /// </summary>
        public Action Finally;
        Exception m_error;
        #endregion

        #region Members
        public KungFuFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "AvatarKungFuTests-" + Guid.NewGuid().ToString("N")));
            m_thread = new Thread(RunGame);
            m_thread.Start();
            Assert.True(m_ready.Wait(StartTimeout), "the game did not start");
            Assert.Null(m_error);
        }

        void RunGame()
        {
            try
            {
                using (global::AvatarKungFu.AvatarKungFu l_game = new global::AvatarKungFu.AvatarKungFu())
                {
                    Game = l_game;
                    Engine = l_game.Components.OfType<EvEngine>().Single();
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
            KungFuFixture m_fixture;

            public ScriptRunner(KungFuFixture a_fixture) : base(a_fixture.Game)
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
            if (Finally != null)
            {
                Finally();
                Finally = null;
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
        /// The screen of type T on the screen manager's stack, or null.
        /// </summary>
        internal T Screen<T>() where T : EvGameScreen
        {
            return Engine.ScreenManager.GetScreens().OfType<T>().FirstOrDefault(s => !s.IsExiting);
        }

        /// <summary>
        /// The running fight, or null.
        /// </summary>
        internal BaseGame Fight
        {
            get
            {
                GameScreen l_screen = Screen<GameScreen>();
                return l_screen == null ? null : l_screen.Game;
            }
        }

        /// <summary>
        /// Waits (frame by frame) until a_condition holds.
        /// </summary>
        public IEnumerable<object> WaitUntil(Func<bool> a_condition, int a_timeoutSeconds, string a_what)
        {
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (!a_condition())
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("waited in vain for " + a_what + "; screens: " +
                        string.Join(", ", Engine.ScreenManager.GetScreens().Select(s => s.GetType().Name)));
                }
                yield return null;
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

        public static IEnumerable<object> Frames(int a_count)
        {
            for (int i = 0; i < a_count; i++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// From wherever the program is (splash, main menu) into a fight whose level has started
        /// (cinematic skipped, hero walked in, spawns on). Does nothing when a fight is running.
        /// </summary>
        public IEnumerable<object> EnterFight()
        {
            if (Fight == null || Fight.IsGameOver)
            {
                if (Screen<MainMenuScreen>() == null)
                {
                    // The splash loads the global resources, waits for Start, then the save device,
                    // then shows the main menu.
                    DateTime l_end = DateTime.Now.AddSeconds(40);
                    while (Screen<MainMenuScreen>() == null)
                    {
                        Assert.True(DateTime.Now < l_end, "no main menu; screens: " +
                            string.Join(", ", Engine.ScreenManager.GetScreens().Select(s => s.GetType().Name)));
                        foreach (object l_frame in Tap(Buttons.Start).Concat(Frames(30)))
                        {
                            yield return l_frame;
                        }
                    }
                }
                // Play Game (the first entry), then player one and player two confirm, then A starts.
                while (Screen<PlayerSelectionScreen>() == null)
                {
                    foreach (object l_frame in Frames(30).Concat(Tap(Buttons.A)))
                    {
                        yield return l_frame;
                    }
                }
                foreach (object l_frame in Frames(60))
                {
                    yield return l_frame;
                }
                DateTime l_fight_end = DateTime.Now.AddSeconds(40);
                while (Fight == null)
                {
                    Assert.True(DateTime.Now < l_fight_end, "no fight; screens: " +
                        string.Join(", ", Engine.ScreenManager.GetScreens().Select(s => s.GetType().Name)));
                    foreach (object l_frame in Tap(Buttons.A).Concat(Frames(30)))
                    {
                        yield return l_frame;
                    }
                }
            }
            // Level 0 opens with the start cinematic: A skips it; then the hero walks in.
            foreach (object l_frame in Frames(10).Concat(Tap(Buttons.A))
                .Concat(WaitUntil(() => Fight.SpawnManager.Enable, 30, "the level start")))
            {
                yield return l_frame;
            }
        }

        public void Dispose()
        {
            m_exit = true;
            m_thread.Join(TimeSpan.FromSeconds(20));
        }
        #endregion
    }

    [CollectionDefinition("KungFu")]
    public class KungFuCollection : ICollectionFixture<KungFuFixture>
    {
    }
}
