/*
 * Pause menu shown over a running event. The constructor remembers the engine's split-screen mode,
 * switches to SOLO and builds the roulette entries, adding Restart only when a Dash100Event is
 * given. Pressing Start, cancelling, choosing Return to game or choosing Restart each restore the
 * saved mode, clear PauseWorld and exit. Return and cancel resume the event, while Restart
 * restarts it. Choosing the main menu clears PauseWorld, resets the world, stops all sounds and
 * loads a new main menu through the loading screen. The background is drawn full-screen under the
 * menu from this screen's own ContentManager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvSettings;
using Calvovio.EvSound;
using EvSharedStruct;
using AvatarHurdle.Game;

namespace AvatarHurdle.GameScreen
{
    /// <summary>
    /// Entry actions are wired to the handlers below in the constructor, and the title, menu and
    /// state-bar positions are fixed screen coordinates.
    /// </summary>
    class PauseScreen : EvRouletteMenu
    {
        #region menu infos

        const String MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
        const String BACKGROUND_NAME = "sousmenu";
        const String MENU_SELECT = "menuCursor";
        
        #endregion

        #region member fields

        /// <summary>
        /// Created in the constructor and loaded in LoadContent before it renders.
        /// </summary>
        EvTexture m_background_texture;
        /// <summary>
        /// Null when paused without a dash event; every use checks for null first.
        /// </summary>
        Dash100Event m_event;



        /// <summary>
        /// Split-screen mode at the moment of pausing, put back when the pause closes into the
        /// game.
        /// </summary>
        EvSplitScreenMode m_last_mode;
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseScreen(EvEngine an_engine, GameScreen a_game_screen, Dash100Event a_event)
            : base("Pause", MENU_SELECT, an_engine)
        {
            m_event = a_event;
           
            m_last_mode = an_engine.SplitScreenMode;
            // The pause menu always runs in SOLO mode, whatever mode the game was using.
            an_engine.SplitScreenMode = EvSplitScreenMode.SOLO;

            EvRouletteMenuItem return_entry = new EvRouletteMenuItem("Return to game","", BACKGROUND_NAME);
            EvRouletteMenuItem main_menu = new EvRouletteMenuItem("Return to main menu","", BACKGROUND_NAME);
            // Stays null without an event, so every use of reset below is guarded.
            EvRouletteMenuItem reset = null;
            if (a_event != null)
            {
                reset = new EvRouletteMenuItem("Restart","", BACKGROUND_NAME);

            }
            EvRouletteMenuItem options = new EvRouletteMenuItem("Options","", BACKGROUND_NAME);

            // Hook up menu event handlers.
            SetEntryParameters(return_entry);
            SetEntryParameters(main_menu);            
            if (reset != null)
                SetEntryParameters(reset);
            SetEntryParameters(options);
            return_entry.m_on_selected_event += OnReturnToGame;          
            main_menu.m_on_selected_event += OnReturnToMainMenu;
            if (reset != null)
                reset.m_on_selected_event += OnReset;
            options.m_on_selected_event += OnOptions;
            // Add entries to the menu.
            MenuEntries.Add(return_entry);
            // Order on the wheel is Return to game, then Restart if present, then main menu.
            if (reset != null)
                MenuEntries.Add(reset);
            MenuEntries.Add(main_menu);
           
            MenuTitlePositionX = 600;
            MenuTitlePositionY = 200;
            MenuPositionX = 250;
            MenuPositionY = 280;

            // The off transition is immediate; the zero on-time set here is overridden below.
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;
            TitleColor = Color.DarkTurquoise;
           

          
            // The final on-transition time is 0.2 seconds.
            TransitionOnTime = TimeSpan.FromSeconds(0.2f);

            // Uses the main-menu background asset, not the sub-menu asset given to the entries.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, Engine.ScreenManager);

           
           
        }

        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
           
            // Alpha 0 makes unselected entry text fully transparent, while the selected entry is
            // drawn in white.
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
            a_menu_entry.SelectedEntryColor = Color.White;

            


            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);

            a_menu_entry.YSpaceBetweenEntries = 5;
            a_menu_entry.FontSize = 1f;
            a_menu_entry.BackgroundInflateFactor = 0.05f;
            a_menu_entry.BackgroundOffset = new Point(-20, + 5);
        }


        #endregion
        #region Handle Input

        /// <summary>
        /// Start toggles the pause off directly, bypassing the menu, and restores m_last_mode as
        /// "Return to game" does.
        /// </summary>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Called every frame, so controllers stay still for as long as the pause is open.
            EvGamePadsManager.StopAllVibrations();
            // Start closes the pause in one press, doing what Return to game does but without
            // starting a fade transition.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                m_engine.SplitScreenMode = m_last_mode;
                ExitScreen();
                if (m_event != null)
                    m_event.Resume();
                m_engine.PauseWorld = false;
            }
            
            	 
                // Still runs on the frame the screen is exited.
                base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

           
        }

        /// <summary>
        /// Cancel mirrors Return to game with the same fade argument, but clears PauseWorld before
        /// ExitScreen rather than after.
        /// </summary>
        protected override void OnCancel()
        {
            ScreenManager.StartFadeTransitionScreen(0);
            m_engine.SplitScreenMode = m_last_mode;
            m_engine.PauseWorld = false;
            ExitScreen();
            if (m_event != null)
                m_event.Resume();
        }

        /// <summary>
        /// Event handler for when the restart menu entry is selected.
        /// </summary>
        protected void OnReset(object a_sender, EventArgs an_arg)
        {
            // Restart is offered only when there is an event, so this check just guards the
            // handler.
            if (m_event != null)
            {
                m_engine.SplitScreenMode = m_last_mode;
                // Restart is called instead of Resume here, and no fade transition is started.
                m_event.Restart();
                m_engine.PauseWorld = false;
                ExitScreen();
            }
         
        }

        protected void OnOptions(object a_sender, EventArgs an_arg)
        {
            // Only starts a fade with the same argument as the main-menu path; no options screen
            // is opened here.
            ScreenManager.StartFadeTransitionScreen(1);
        }


        /// <summary>
        /// Event handler for when the return to game menu entry is selected.
        /// </summary>
        protected void OnReturnToGame(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(0);
            m_engine.SplitScreenMode = m_last_mode;
            ExitScreen();

            if (m_event != null)
                m_event.Resume();
            // PauseWorld is cleared last, after the event has resumed.
            m_engine.PauseWorld = false;
        }

        protected void OnReturnToMainMenu(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1);
            m_engine.PauseWorld = false;
            // The world is reset and every sound stopped before the loading screen brings in a new
            // MainMenuScreen.
            m_engine.ResetGameWorld();
            m_engine.SoundManager.StopAll();
            EvLoadingScreen.Load(m_engine, m_engine.ScreenManager, true, null,
                                    new MainMenuScreen("", m_engine));
        }
        #endregion
        #region Draw

        public override void Draw(GameTime a_game_time)
        {
            // The background is drawn first, so the base class draws the menu on top of it.
            Display();
            base.Draw(a_game_time);
          
        }

        private void Display()
        {
            //Display background
            m_background_texture.RenderOnScreen(Point.Zero);
        }
        #endregion
        #region Load and Unload
        public override void LoadContent()
        {
            // Created once for this screen and reused if LoadContent runs again.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory.ToString());
            }
            // Loads the background created in the constructor into this screen's own content
            // manager.
            m_background_texture.Load(m_content);
           
            base.LoadContent();
        }

        public override void UnloadContent()
        {



            if (m_content != null)
            {
                // Releases everything this screen's manager loaded, including the background
                // texture.
                m_content.Unload();
            }
            base.UnloadContent();
        }
        #endregion
    }
}
