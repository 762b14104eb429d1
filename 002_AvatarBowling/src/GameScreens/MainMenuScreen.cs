using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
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
using Henge3D;

namespace AvatarBowling.GameScreens
{
    partial class MainMenuScreen : EvRouletteMenu
    {
        #region Fields

        const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";

        protected EvTexture m_background_texture;

        const string BACKGROUND_NAME = @"sousmenu";

        const string MENU_SELECT = "menuCursor";

        EvRouletteMenuItem m_buy_entry;

        EvRouletteMenuItem m_bowling_mode;

        EvRouletteMenuItem m_high_score;

        /// <summary>
        /// Set after the first trial-mode update so the selection is reset to the first entry only
        /// once.
        /// </summary>
        bool m_displayed_once;

        #endregion

        /// <summary>
        /// Create the buy entry
        /// </summary>
        [System.Diagnostics.Conditional("XBOX360")]
        void CreateBuyEntry()
        {
            // Added only while in trial mode; Update removes it once the game is bought.
            if (Guide.IsTrialMode)
            {
                MenuEntries.Add(m_buy_entry);
            }
        }

        /// <summary>
        /// This is called when the screen should Draw itself.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            m_background_texture.RenderOnScreen(Point.Zero);
            base.Draw(a_game_time);
        }

        /// <summary>
        /// Also Conditional on XBOX360; other builds leave the high score component as it was.
        /// </summary>
        [System.Diagnostics.Conditional("XBOX360")]
        void EnableHighscoreComponent()
        {
            // Enable the highscore display in any case
            Engine.GetHighScoreComponent().Enabled = true;
        }

        /// <summary>
        /// Load the main menu screen
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);

            // Set before music is requested in Update, which plays from this bank.
            m_engine.SoundManager.SetStreamedWaveBank("MusicBank.xwb");

            EnableHighscoreComponent();
        }

        /// <summary>
        /// Load graphics content for the game. IF ANYTHING NEEDS TO BE ADDED,
        /// SIMPLY ADD IT TO THE LIST
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            m_background_texture.Load(m_content);
        }

        /// <summary>
        /// Unload loaded graphics content
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// ON UPDATE
        /// <para>Updates the menu screen once every frame, regardless of focus</para>
        /// </summary>
        /// <param name="a_game_time">a_game_time parameter
        /// Type: Microsoft.Xna.Framework.GameTime
        /// A snapshot of timing values.</param>
        /// <param name="an_other_screen_has_focus">an_other_screen_has_focus parameter
        /// Type: System.Boolean
        /// the state of the focus</param>
        /// <param name="a_covered_by_another_screen">a_covered_by_another_screen parameter
        /// Type: System.Boolean
        /// the value if the screen is covered by an other screen</param>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Once the full game is owned the buy entry is dropped; the selection index is reset
            // because the list shrank and could point past its end.
            if (!Guide.IsTrialMode && m_buy_entry != null)
            {
                MenuEntries.Remove(m_buy_entry);
                m_buy_entry = null;
                SelectedEntryIndex = 0;
            }

            // Checked every frame, so buying during the session turns the entry white without
            // reopening the menu.
            if (!Guide.IsTrialMode)
            {
                // Enable the score for the full game
                m_high_score.SelectedEntryColor = Color.White;
            }

            else
            {
                // Disable the score for the trial game
                m_high_score.SelectedEntryColor = Color.Gray;

                if (!m_displayed_once)
                {
                    // Set index to start on the first display
                    SelectedEntryIndex = 0;
                    m_displayed_once = true;
                }
            }

            // Called every frame; the sound manager is relied on to keep the current track rather
            // than restart it.
            m_engine.SoundManager.PlayGameMusic("menuMusic");

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            // Runs after base.Update so the menu handles input before the trial timeout check.
            QuitDemoIfTimeOut(a_game_time);


        }

        /// <summary>
        /// Update the caption of buy entry of the main menu
        /// </summary>
        [System.Diagnostics.Conditional("XBOX360")]
        void UpdateBuyMenuEntry()
        {
            if (!Guide.IsTrialMode && m_buy_entry != null)
            {
                MenuEntries.Remove(m_buy_entry);
                m_buy_entry = null;
                SelectedEntryIndex = 0;
            }
        }

        /// <summary>
        /// OnCancel method, called when the b button in selected or the esc key in pressed
        /// </summary>
        protected override void OnCancel()
        {
            // Back on the main menu asks for confirmation to quit rather than closing a screen.
            this.OnQuitGameConfirmationMsg(this, EventArgs.Empty);
        }

        /// <summary>
        /// OnLongJumpSelection method, opens the game pads selection screen
        /// </summary>
        /// <param name="a_sender">a_sender parameter
        /// Type: System.Object
        /// The object called this delegate</param>
        /// <param name="an_arg">an_arg parameter
        /// Type: System.EventArgs
        /// Parameters of the event</param>
        protected void OnLongJumpSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2f);
            ScreenManager.AddScreen(new GamePadsScreen(Engine,
                                                       GameType.BOWLING_GAME));
        }

        protected void OnHighScoreSelection(object a_sender, EventArgs an_arg)
        {
            // Trial players get a message box instead of the high score screen.
            if(Guide.IsTrialMode)
            {
                EvMsgBox msg = new EvMsgBox("Get full game to see local and online highscores!");
                ScreenManager.AddScreen(msg);
            }
            else
            {
                // OnTrialHighScore starts another fade of 1 right after this one.
                ScreenManager.StartFadeTransitionScreen(2f);

                OnTrialHighScore(a_sender, an_arg);
            }
        }

        /// <summary>
        /// Opens the high score screen directly with no trial check; OnHighScoreSelection does that
        /// check.
        /// </summary>
        protected void OnTrialHighScore(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1f);
            ScreenManager.AddScreen(new HighScoreScreen(Engine));
        }

        /// <summary>
        /// Set the menu entries parameters to the desired values
        /// </summary>
        /// <param name="a_menu_entry">The menu entry to set the parameters</param>
        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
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
    }
}
