using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calvovio;
using Calvovio.EvUnitTest;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarGames.Tests
{
    /// <summary>
    /// The engine's own EvTestGame with an EvEngine, run once for the collection on a thread of its
    /// own, with a virtual pad and a test menu waiting behind the splash. A test hands it a script:
    /// each step of the script runs in one Update of the game, on the game's thread.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        #region Fields
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

        public EvEngine Engine;
        public VirtualPad Pad;
        public TestRouletteMenu Menu;
        Thread m_thread;
        bool m_exit;
        ManualResetEventSlim m_ready = new ManualResetEventSlim();
        ManualResetEventSlim m_done = new ManualResetEventSlim();
        IEnumerator<object> m_script;
        Exception m_error;
        #endregion

        #region Members
        public EngineFixture()
        {
            m_thread = new Thread(RunGame);
            m_thread.Start();
            Assert.True(m_ready.Wait(StartTimeout), "the game did not start");
            Assert.Null(m_error);
        }

        void RunGame()
        {
            try
            {
                EvTestGame.Start("Engine test",
                    () =>
                    {
                        Engine = new EvEngine(EvTestGame.TestGame);
                        Menu = new TestRouletteMenu(Engine);
                        Engine.AddPendingScreen(Menu);
                    },
                    () =>
                    {
                        Pad = new VirtualPad();
                    },
                    (GameTime a_game_time) =>
                    {
                        Step();
                    },
                    null);
            }
            catch (Exception e)
            {
                m_error = e;
                m_ready.Set();
                m_done.Set();
            }
        }

        void Step()
        {
            m_ready.Set();
            if (m_exit)
            {
                EvTestGame.TestGame.Exit();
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
        /// Runs a_script on the game thread, one step per frame, and rethrows what it (or the game)
        /// threw.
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
        /// Waits until a_condition holds, at most a_timeoutSeconds.
        /// </summary>
        public static IEnumerable<object> WaitFor(Func<bool> a_condition, string a_what, int a_timeoutSeconds)
        {
            DateTime l_end = DateTime.Now.AddSeconds(a_timeoutSeconds);
            while (!a_condition())
            {
                if (DateTime.Now > l_end)
                {
                    throw new TimeoutException("waited in vain for " + a_what);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Presses a_button until the pad reads it down, then lets it go until it reads it up. The
        /// pad is read once a tick while a slow tick may run several Updates, so counting Updates
        /// alone could miss a press.
        /// </summary>
        public IEnumerable<object> Tap(Buttons a_button)
        {
            Pad.Set(a_button, true);
            foreach (object l_frame in WaitFor(() => GamePad.GetState(PlayerIndex.One).IsButtonDown(a_button), a_button + " down", 10).Concat(Frames(2)))
            {
                yield return l_frame;
            }
            Pad.Set(a_button, false);
            foreach (object l_frame in WaitFor(() => GamePad.GetState(PlayerIndex.One).IsButtonUp(a_button), a_button + " up", 10).Concat(Frames(2)))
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

        public void Dispose()
        {
            m_exit = true;
            m_thread.Join(TimeSpan.FromSeconds(20));
        }
        #endregion
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}
