/*
 * Pause menu shown over a running GameScreen. The constructor freezes the physics world through
 * engine.PauseWorld and forces the ToggleDisplayed split-screen mode, keeping the previous mode in
 * m_last_mode. OnReturnToGame, which the cancel button also reaches, restores that mode, unfreezes
 * the world and closes the menu. "Return to main menu" unfreezes the world and asks the paused
 * game screen to exit. The music entry's caption follows SoundManager.MusicIsPlaying every frame,
 * and selecting it calls the game screen's ToggleMusic.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens;
using AvatarBowling;
using Calvovio;
using Calvovio.EvInput;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvSound;
using Calvovio.EvGraphics;
using EvSharedStruct;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace AvatarBowling.GameScreens
{
    class PauseScreen : EvRouletteMenu
    {
        #region Fields

        const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";

        private EvTexture m_background_texture;

        /// <summary>
        /// The paused game screen; it handles the exit to the main menu and the music toggle.
        /// </summary>
        private GameScreen m_game_screen;

        /// <summary>
        /// The split-screen mode in force before pausing, put back by OnReturnToGame.
        /// </summary>
        private EvEngine.EvSplitScreenMode m_last_mode;

        const string BACKGROUND_NAME      = "sousmenu";
        const string MENU_SELECT      = "menuCursor";
        EvRouletteMenuItem m_music_on_off;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseScreen(EvEngine an_engine, GameScreen a_game_screen)
            : base("Pause", MENU_SELECT, an_engine)
        {
            BackgroundSize = new Point(128, 128);
            SelectedEntryPad = 200;
            HalfMaxEntries = 2;
            MaxTransitionTime = .27f;

            SelectionTextureOffset = new Point(-10, 0);

            m_game_screen = a_game_screen;
            // The world stays frozen until OnReturnToGame or OnReturnToMainMenu sets this back to
            // false.
            an_engine.PauseWorld = true;
            // Reactiver l'affichage dynamique au cas ou
            m_last_mode = an_engine.SplitScreenMode;
            an_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.ToggleDisplayed;

            EvRouletteMenuItem l_return_to_game_entry =
                new EvRouletteMenuItem("Return to game",
                                       "return to game",
                                       BACKGROUND_NAME);

            EvRouletteMenuItem l_return_to_main_menu_entry =
                new EvRouletteMenuItem("Return to main menu",
                                       "quit game and go back to main menu",
                                       BACKGROUND_NAME);

            // Its placeholder caption is replaced at once from the music state below.
            m_music_on_off = new EvRouletteMenuItem("Music Off",
                                       "Turn off the music",
                                       BACKGROUND_NAME); 

            // The caption names the action a selection would take: music playing shows "Music
            // OFF", silence shows "Music ON".
            if (m_engine.SoundManager.MusicIsPlaying)
            {
                m_music_on_off.Text = "Music OFF";
                m_music_on_off.StateBarText = "Turn off the music";
            }
            else
            {
                m_music_on_off.Text = "Music ON";
                m_music_on_off.StateBarText = "Turn on the music";
            }
    
            EvRouletteMenuItem l_options_entry =
                new EvRouletteMenuItem("Options",
                                       "",
                                       BACKGROUND_NAME);

            SetEntryParameters(l_return_to_game_entry);
            SetEntryParameters(l_return_to_main_menu_entry);
            SetEntryParameters(m_music_on_off);
            SetEntryParameters(l_options_entry);

            // Link the on_selected with the events
            l_return_to_game_entry.m_on_selected_event += OnReturnToGame;
            l_return_to_main_menu_entry.m_on_selected_event += OnReturnToMainMenu;
            m_music_on_off.m_on_selected_event += OnSwitchMusicStatus;
            l_options_entry.m_on_selected_event += OnOptions;

            // add each entry to the menu
            MenuEntries.Add(m_music_on_off);
            // Entry order sets the menu order: music toggle, return to game, then return to main
            // menu.
            MenuEntries.Add(l_return_to_game_entry);
            MenuEntries.Add(l_return_to_main_menu_entry);

            MenuTitlePositionX = 600;
            MenuTitlePositionY = 200;

            MenuPositionX = 250;
            MenuPositionY = 280;

            // TransitionOnTime ends up at 0.2 s because of the later assignment; TransitionOffTime
            // stays zero.
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            TitleColor = Color.DarkTurquoise;
            TransitionOnTime = TimeSpan.FromSeconds(.2f);

            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, Engine.ScreenManager);
        }

        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
            // Alpha 0 hides unselected text; this style matches GamePadsScreen's.
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = .85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);
            a_menu_entry.YSpaceBetweenEntries = 5;
            a_menu_entry.FontSize = 1f;
            a_menu_entry.BackgroundInflateFactor = .05f;
            a_menu_entry.BackgroundOffset = new Point(-20, 5);
        }

        #endregion

        #region Handle Input


        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Stops controller rumble every frame while paused.
            Calvovio.EvInput.EvGamePadsManager.StopAllVibrations();

            // Refreshed each frame because ToggleMusic changes the music state after the
            // constructor set the first caption.
            if (m_engine.SoundManager.MusicIsPlaying)
            {
                m_music_on_off.Text = "Music OFF";
                m_music_on_off.StateBarText = "Turn off the music";
            }
            else
            {
                m_music_on_off.Text = "Music ON";
                m_music_on_off.StateBarText = "Turn on the music";
            }

                base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        protected override void OnCancel()
        {
            // Cancel acts like "Return to game"; the handler ignores its arguments, so null is
            // passed.
            OnReturnToGame(this, null);
        }

        /// <summary>
        /// OnReset method, called when the reset entry is selected
        /// </summary>
        /// <param name="a_sender">a_sender parameter
        /// Type: System.Object
        /// The object called this delegate</param>
        /// <param name="an_arg">an_arg parameter
        /// Type: System.EventArgs
        /// Parameters of the event</param>
        protected void OnReset(object a_sender, EventArgs an_arg)
        {
            
        }

        /// <summary>
        /// OnOptions method, called when the options entry is selected
        /// </summary>
        /// <param name="a_sender">a_sender parameter
        /// Type: System.Object
        /// The object called this delegate</param>
        /// <param name="an_arg">an_arg parameter
        /// Type: System.EventArgs
        /// Parameters of the event</param>
        protected void OnOptions(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1f);
        }

        protected void OnReturnToGame(object a_sender, EventArgs an_arg)
        {
            // A zero-length fade, so the game shows again at once.
            ScreenManager.StartFadeTransitionScreen(0f);
            // Restores the mode first, so the game gets its own split-screen layout back when the
            // menu closes.
            Engine.SplitScreenMode = m_last_mode;
            Engine.PauseWorld = false;
            ExitScreen();
        }

        protected void OnReturnToMainMenu(object a_sender, EventArgs an_arg)
        {
            // Unfreezes the world before the game screen exits.
            Engine.PauseWorld = false;
            m_game_screen.Exit();
        }

        protected void OnSwitchMusicStatus(object a_sender, EventArgs an_arg)
        {
            // The game screen switches the music; the caption updates on the next Update.
            m_game_screen.ToggleMusic();
        }

        #endregion

        #region Draw
        /// <summary>
        /// This is called when the screen should Draw itself.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            // The background is drawn before base.Draw, so the menu entries appear on top of it.
            Display();
            base.Draw(a_game_time);
        }

        private void Display()
        {
            m_background_texture.RenderOnScreen(Point.Zero);
        }
        #endregion

        #region Load / Unload


        /// <summary>
        /// Load graphics content for the game. IF ANYTHING NEEDS TO BE ADDED,
        /// SIMPLY ADD IT TO THE LIST
        /// </summary>
        public override void LoadContent()
        {
            // Created only once and reused if content loads again.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services,
                                               EvDirectories.ContentDirectory);
            }
            m_background_texture.Load(m_content);
            base.LoadContent();
        }

        /// <summary>
        /// Unload loaded graphics content
        /// </summary>
        public override void UnloadContent()
        {
            // Only unloads when LoadContent created a manager.
            if (m_content != null)
            {
                m_content.Unload();
            }
            base.UnloadContent();
            
        }

        #endregion

    }
}
