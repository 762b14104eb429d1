/*
 * Small XNA game used to run isolated tests. Start builds an EvTestGame from optional hooks for
 * construction, initialization, update and drawing, runs it, and disposes it when Run returns. The
 * instance is stored in a static field before the construction hook runs, so hooks can reach the
 * game through s_test_game or TestGame. TestClearScreen shows the pattern: an engine captured by
 * the lambdas is created in the construction hook and used by the later hooks.
 */
using Calvovio;
using Calvovio.EvCameras;
using Calvovio.EvInput;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Calvovio.EvUnitTest
{
    public class EvTestGame : Microsoft.Xna.Framework.Game
    {
        //With those delegate we can control code at : Component creation time, Initialize, Update, Render
        public delegate void EvInitDelegate();
        public delegate void EvUpdateDrawDelegate(GameTime a_game_time);
        EvInitDelegate m_init_code;
        EvUpdateDrawDelegate m_update_code;
        EvUpdateDrawDelegate m_render_code;

        public static EvTestGame s_test_game;
        protected EvTestGame(string a_window_title, EvInitDelegate a_constructor, EvInitDelegate an_init_code, EvUpdateDrawDelegate an_update_code, EvUpdateDrawDelegate a_render_code)
        {
            if (a_window_title != null)
                Window.Title = a_window_title;
            else
                Window.Title = "Test";//Default window title

            m_init_code = an_init_code;
            m_update_code = an_update_code;
            m_render_code = a_render_code;
            // Assigned before the construction hook so that hook can pass the game to code such as
            // new EvEngine(s_test_game).
            s_test_game = this;
            
            if (a_constructor != null)
                a_constructor();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The init hook runs after base.Initialize, which in XNA also calls LoadContent, so
            // content loading has already happened.
            if (m_init_code != null)
                m_init_code();
        }

        protected override void Update(GameTime a_game_time)
        {
            // The update hook runs before base.Update, so game components update after the test
            // code each frame.
            if (m_update_code != null)
                m_update_code(a_game_time);
            

            base.Update(a_game_time);
        }

        protected override void Draw(GameTime a_game_time)
        {
            // Likewise the render hook draws before the drawable components do.
            if (m_render_code != null)
                m_render_code(a_game_time);

            base.Draw(a_game_time);
        }

        public static EvTestGame TestGame { get { return s_test_game; } }

        public static void Start(
                string a_test_name,
                EvInitDelegate a_constructor,
                EvInitDelegate an_init_code,
                EvUpdateDrawDelegate an_update_code,
                EvUpdateDrawDelegate a_render_code)
        {
            using (EvTestGame game = new EvTestGame(a_test_name, a_constructor, an_init_code, an_update_code, a_render_code))
            {
                game.Run();
            }
        }

        /// <summary>
        /// Conditional on DEBUG: calls to this method are left out of builds without that symbol.
        /// </summary>
        [Conditional("DEBUG")]
        static public void TestEmptyGame()
        {
            EvTestGame.Start("Empty test!", 
                              null,//Constructor 
                              null, //Initialize
                              null, //Update
                              null); //Render
        }

        static public void TestClearScreen()
        {
            // Captured by the lambdas below: it is set in the construction hook and then used by
            // the initialize and render hooks, so it stays null until construction runs.
            EvEngine engine = null;
            EvTestGame.Start("clear screen in black test!",
                              () => //Constructor
                              {
                                  engine = new EvEngine(s_test_game);
                              },
                              () => //Initialize
                              {
                                  engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.LOCK_CAMERA,new GameTime());
                              },
                              (GameTime a_game_time) => //Update
                              {
                                //Test if escaping exit the app for PC
                                EvGamePad gamepad = EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex);

                                // Pressing Back on the default player's gamepad ends the test by
                                // exiting the game loop.
                                if (gamepad.BackJustPressed)
				                {
                                    s_test_game.Exit();
				                }
                              },
                              (GameTime a) => //Render
                              {
                                  engine.ClearScreen(Color.Black);
                              });
        }
    }
}

