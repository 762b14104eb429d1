using System.Collections.Generic;
using System.Linq;
using AvatarRun;
using Highscores;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// One AvatarDash for all the tests of the collection (GameFixture), its script stepped at
    /// each Draw (once per frame, after the frame's updates; SDL reads the pad once per frame).
    /// </summary>
    public sealed class DashFixture : GameFixture<AvatarDash>
    {
        #region Fields
        public HighscoreComponent Original;
        #endregion

        #region Members
        public DashFixture() : base("AvatarRunTests", true)
        {
            Describe = () => ", still on " + Dash.menus.currentScreen;
        }

        protected override void RunGame()
        {
            AvatarDash l_game = new AvatarDash();
            Original = HighscoreComponent.Global;
            Play(l_game);
        }

        /// <summary>
        /// The game.
        /// </summary>
        public AvatarDash Dash
        {
            get { return Game; }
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
            return WaitFor(() => Dash.menus.currentScreen == a_screen, "the " + a_screen + " screen", a_timeoutSeconds).Concat(Frames(30));
        }

        /// <summary>
        /// Taps a_button, then waits for a_screen.
        /// </summary>
        public IEnumerable<object> Press(Buttons a_button, Screens a_screen)
        {
            return Tap(a_button).Concat(WaitFor(a_screen, 20));
        }

        /// <summary>
        /// From the splash into a one-player SpeedRun on fiji, then no input until the stats show.
        /// </summary>
        public IEnumerable<object> SpeedRunOnFiji()
        {
            return StartSpeedRunOnFiji().Concat(WaitFor(Screens.Stats, 90));
        }

        /// <summary>
        /// From the splash into a one-player SpeedRun on fiji, until the run shows.
        /// </summary>
        public IEnumerable<object> StartSpeedRunOnFiji()
        {
            return Press(Buttons.A, Screens.MainMenu)
                .Concat(Press(Buttons.A, Screens.ThemeSelect))
                .Concat(Press(Buttons.A, Screens.PlayerJoin))
                .Concat(Tap(Buttons.A))
                .Concat(Frames(10))
                .Concat(Press(Buttons.A, Screens.Ingame));
        }
        #endregion
    }

    [CollectionDefinition("Dash")]
    public class DashCollection : ICollectionFixture<DashFixture>
    {
    }
}
