using System;
using System.Collections.Generic;
using System.Linq;
using AvatarKungFu;
using AvatarKungFu.GameScreens;
using Calvovio;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarKungFu for all the tests of the collection (GameFixture), its script stepped at
    /// each Update.
    /// </summary>
    public sealed class KungFuFixture : GameFixture<global::AvatarKungFu.AvatarKungFu>
    {
        #region Fields
        internal EvEngine Engine;
        #endregion

        #region Members
        public KungFuFixture() : base("AvatarKungFuTests")
        {
            Describe = () => "; screens: " + string.Join(", ", Engine.ScreenManager.GetScreens().Select(s => s.GetType().Name));
        }

        protected override void RunGame()
        {
            global::AvatarKungFu.AvatarKungFu l_game = new global::AvatarKungFu.AvatarKungFu();
            Engine = l_game.Components.OfType<EvEngine>().Single();
            Play(l_game);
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
            return WaitFor(a_condition, a_what, a_timeoutSeconds);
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
                        Assert.True(DateTime.Now < l_end, "no main menu" + Describe());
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
                    Assert.True(DateTime.Now < l_fight_end, "no fight" + Describe());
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
        #endregion
    }

    [CollectionDefinition("KungFu")]
    public class KungFuCollection : ICollectionFixture<KungFuFixture>
    {
    }
}
