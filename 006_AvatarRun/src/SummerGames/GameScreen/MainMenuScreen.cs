/*
 * Runs the main roulette menu: it draws the background, plays menu music, and sends each selection
 * to a handler that starts a fade and pushes the next screen. Trial status is checked on every
 * Update. Once the game is no longer a trial, the buy entry is removed and the selection is reset
 * to the first entry. In trial mode the mode entries are highlighted gray, and the selection is
 * moved once to the second entry. Handlers for trial-locked modes push a message box instead of
 * the player selection screen.
 */
using System;
using Microsoft.Xna.Framework;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace SummerGames.GameScreen
{
	class MainMenuScreen : EvRouletteMenu
	{
		const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
		const string BACKGROUND_NAME = "sousmenu";
		const string MENU_SELECT = "menuCursor";

		//Images
		protected EvTexture m_background_texture;

        EvRouletteMenuItem m_buy_entry;
        EvRouletteMenuItem simple_mode;
        EvRouletteMenuItem simple_400_mode;
        EvRouletteMenuItem championship_mode;
        EvRouletteMenuItem high_score;
        /// <summary>
        /// Guards the one-time move of the selection to entry 1 in trial mode, so the player's
        /// later choice is not overwritten every frame.
        /// </summary>
        bool m_init = false;

		public override void Draw(GameTime a_game_time)
		{
			//Texture set background
			m_background_texture.RenderOnScreen(Point.Zero);

			//Displays Menu elements
			base.Draw(a_game_time);
		}

		public override void Initialize()
		{
			base.Initialize();
			// The texture is created here and loaded in LoadContent, so Initialize has to run
			// first.
			m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);

			m_engine.SoundManager.SetStreamedWaveBank("MusicBank.xwb");

            // Turns on the highscore component that HighScoreScreen reads its lists from.
            Engine.GetHighScoreComponent().Enabled = true;
		}

		public override void LoadContent()
		{
			base.LoadContent();
			m_background_texture.Load(m_content);
		}

		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
		{
            // Removing the buy entry shifts the indices of the entries after it, so the selection
            // is reset to 0 to stay on a valid entry. Clearing the field makes this happen only
            // once.
            if (!Guide.IsTrialMode && m_buy_entry != null)
            {
                MenuEntries.Remove(m_buy_entry);
                m_buy_entry = null;
                SelectedEntryIndex = 0;
            }

            // The selected-entry colour is reassigned every frame, so it follows any change of
            // trial status.
            if (!Guide.IsTrialMode)
            {
                simple_mode.SelectedEntryColor = Color.White;
                simple_400_mode.SelectedEntryColor = Color.White;
                championship_mode.SelectedEntryColor = Color.White;
                high_score.SelectedEntryColor = Color.White;
            }
            else
            {
                simple_mode.SelectedEntryColor = Color.Gray;
                simple_400_mode.SelectedEntryColor = Color.Gray;
                championship_mode.SelectedEntryColor = Color.Gray;
                high_score.SelectedEntryColor = Color.Gray;

                if (!m_init)
                {
                    SelectedEntryIndex = 1;
                    m_init = true;
                }
            }
            
            //Music for MainMenuScreen
            m_engine.SoundManager.PlayGameMusic("menuMusic");

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
            // Runs after the base update for this frame.
            QuitDemoIfTimeOut(a_game_time);
		}

        protected override void OnCancel()
        {
            // Pressing back on the main menu asks for quit confirmation rather than leaving the
            // screen directly.
            OnQuitGameConfirmationMsg(this, EventArgs.Empty);
        }

        #region Menu exit functions

		protected void OnOptionsSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1.0f);
        }

		protected void OnRunSelection(object a_sender, EventArgs an_arg)
		{
            // The fade starts before the next screen is pushed, whether that is the message box or
            // the player selection screen.
            ScreenManager.StartFadeTransitionScreen(2.0f);

            if (Guide.IsTrialMode)
            {
                EvMsgBox msg = new EvMsgBox("Get full game to play 100m dash!");
                ScreenManager.AddScreen(msg);
            }
            else
            {
                //PlayerSelectionScreen will take care of creating runscreen.
                ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, 100, false));
            }
		}

        /// <summary>
        /// Unlike the 100, 400 and championship handlers, this one has no trial check, so it opens
        /// player selection in either mode.
        /// </summary>
        protected void OnRun200Selection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2.0f);

            //PlayerSelectionScreen will take care of creating runscreen.
            ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, 200, false));
        }

        protected void OnRun400Selection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2.0f);

            if (Guide.IsTrialMode)
            {
                EvMsgBox msg = new EvMsgBox("Get full game to play 400m dash!");
                ScreenManager.AddScreen(msg);
            }
            else
            {
                //PlayerSelectionScreen will take care of creating runscreen.
                ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, 400, false));
            }
        }

        protected void OnChampionshipSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2.0f);

            if (Guide.IsTrialMode)
            {
                EvMsgBox msg = new EvMsgBox("Get full game to play championship!");
                ScreenManager.AddScreen(msg);
            }
            else
            {
                //PlayerSelectionScreen will take care of creating runscreen.
                ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, 100, true));
            }
        }

        protected void OnHighScoreSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2.0f);

            if (Guide.IsTrialMode)
            {
                EvMsgBox msg = new EvMsgBox("Get full game to see local and online highscores!");
                ScreenManager.AddScreen(msg);
                // Returning here skips the highscore screen. Otherwise OnTrialHighScore runs, so a
                // second fade of 1.0 follows the 2.0 fade above.
                return;
            }
            OnTrialHighScore(a_sender, an_arg);
        }

        protected void OnTrialHighScore(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1.0f);

            ScreenManager.AddScreen(new HighScoreScreen(Engine));
        }
		#endregion
        #region Menu Entries
        void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
		{    
            // Alpha 0 makes unselected entries draw in transparent black.
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);

            a_menu_entry.YSpaceBetweenEntries = 5.0f;
            a_menu_entry.FontSize = 1.0f;
            a_menu_entry.BackgroundInflateFactor = 0.05f;
            a_menu_entry.BackgroundOffset = new Point(-20, 5);		
		}
		#endregion
    }
}
