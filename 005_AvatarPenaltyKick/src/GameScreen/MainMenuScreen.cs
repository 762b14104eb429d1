/*
 * Builds the game's main roulette menu, draws its background under the entries, and routes each
 * selection to the next screen. Penalty Session opens player selection in any mode. While
 * Guide.IsTrialMode is true, Penalty Streak and High Scores are shown gray and answer with an
 * unlock message box, and a buy entry exists only in that mode. Update checks the trial state
 * every frame, so buying the game mid-session removes the buy entry and restores normal colors
 * without rebuilding the screen.
 */
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System;

namespace AvatarPenaltyKick.GameScreen
{
    class MainMenuScreen : EvRouletteMenu
    {
        private const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
		private const string BACKGROUND_NAME = "sousmenu";
        private const string MENU_SELECT = "menuCursor";

		protected EvTexture m_background_texture;

        #region Menu entries

        EvRouletteMenuItem m_buy_entry = null;
        EvRouletteMenuItem m_penalty_session_mode = null;
        EvRouletteMenuItem m_in_a_row = null;
        EvRouletteMenuItem m_high_score = null;

        #endregion

        bool m_init = false;

        #region Constructor
        /// <summary>
        /// Builds the roulette with the penalty session, the streak, the high scores and, in trial
        /// mode, the buy entry (Update removes it once the game is bought).
        /// </summary>
        public MainMenuScreen(string a_title, EvEngine an_engine)
            : base(a_title, MENU_SELECT, an_engine)
        {
            // Roulette layout settings are passed to the base menu; the MaxTransitionTime of .27
            // matches the repeat delay used on the high score screen.
            BackgroundSize = new Point(128, 128);
            SelectedEntryPad = 200;
            HalfMaxEntries = 2;
            MaxTransitionTime = .27f;
            SelectionTextureOffset = new Point(-10, 0);

            m_penalty_session_mode = new EvRouletteMenuItem("Penalty Session", "Five shots each, then sudden death", BACKGROUND_NAME);
            m_in_a_row = new EvRouletteMenuItem("Penalty Streak", "Score as many goals in a row as you can", BACKGROUND_NAME);
            m_high_score = new EvRouletteMenuItem("High Scores", "See local and online high scores", BACKGROUND_NAME);

            SetEntryParameters(m_penalty_session_mode);
            SetEntryParameters(m_in_a_row);
            SetEntryParameters(m_high_score);

            m_penalty_session_mode.m_on_selected_event += OnPenaltyKickSessionSelection;
            m_in_a_row.m_on_selected_event += OnSteakKickSessionSelection;
            m_high_score.m_on_selected_event += OnHighScoreSelection;

            MenuEntries.Add(m_penalty_session_mode);
            MenuEntries.Add(m_in_a_row);
            MenuEntries.Add(m_high_score);

            // Trial state is checked once here to add the buy entry last; Update handles the case
            // where the game later stops being a trial.
            if (Guide.IsTrialMode)
            {
                m_buy_entry = new EvRouletteMenuItem(GameResource.BuyGame, GameResource.BuyGameStatus, BACKGROUND_NAME);
                m_buy_entry.m_on_selected_event += OnBuyGame;
                SetEntryParameters(m_buy_entry);
                MenuEntries.Add(m_buy_entry);
            }

            MenuPositionX = 250;
            MenuPositionY = 280;
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.FromSeconds(.2f);
        }
        #endregion

        public override void Draw(GameTime a_game_time)
        {
            m_background_texture.RenderOnScreen(Point.Zero);

            base.Draw(a_game_time);
        }

        public override void Initialize()
        {
            base.Initialize();

            // The texture is only created here and is loaded in LoadContent; Draw renders it every
            // frame, so it has to exist before the first Draw.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);

            m_engine.SoundManager.SetStreamedWaveBank("MusicBank.xwb");

            // Turns on the high score component, which both the streak mode's score submission and
            // the high score screen call into.
            Engine.GetHighScoreComponent().Enabled = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_background_texture.Load(m_content);
        }

        /// <summary>
        /// m_content is unloaded and then set to null so the unloaded manager is not used again.
        /// </summary>
        public override void UnloadContent()
        {
            if (m_content != null)
            {
                m_content.Unload();
                m_content = null;
            }

            base.UnloadContent();
        }

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Once the game is bought, the buy entry is removed a single time and the selection is
            // reset to 0, since an index left on the removed fourth entry would point past the
            // three remaining ones.
            if (!Guide.IsTrialMode && m_buy_entry != null)
            {
                MenuEntries.Remove(m_buy_entry);
                m_buy_entry = null;
                SelectedEntryIndex = 0;
            }

            m_penalty_session_mode.SelectedEntryColor = Color.White;

            if (!Guide.IsTrialMode)
            {
                m_penalty_session_mode.SelectedEntryColor = Color.White;
                m_in_a_row.SelectedEntryColor             = Color.White;
                m_high_score.SelectedEntryColor           = Color.White;
            }
            else
            {
                // Gray marks the entries whose handlers refuse to start while in trial mode.
                m_in_a_row.SelectedEntryColor           = Color.Gray;
                m_high_score.SelectedEntryColor         = Color.Gray;

                // Runs on the first trial-mode update only, leaving the selection on the first
                // entry, Penalty Session.
                if (!m_init)
                {
                    SelectedEntryIndex = 1;
                    
                    if (Guide.IsTrialMode)
                    {
                        SelectedEntryIndex = 0;
                    }

                    m_init = true;
                }
            }

            m_engine.SoundManager.PlayGameMusic("menuMusic");

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            QuitDemoIfTimeOut(a_game_time);
        }

        /// <summary>
        /// Cancel from the main menu asks to quit the game instead of going back.
        /// </summary>
        protected override void OnCancel()
        {
            OnQuitGameConfirmationMsg(this, EventArgs.Empty);
        }

        protected void OnPenaltyKickSessionSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2);

            ScreenManager.AddScreen(new PlayerSelectionScreen(base.Engine, GameType.PENALTY_SESSION, false));
        }

        protected void OnSteakKickSessionSelection(object a_sender, EventArgs an_arg)
        {
            // The fade starts before the trial check, so it also runs when only the message box
            // follows.
            ScreenManager.StartFadeTransitionScreen(2);

            if (Guide.IsTrialMode)
            {
                EvMsgBox msgBox = new EvMsgBox("Unlock full game to play Penalty Streak!");
                ScreenManager.AddScreen(msgBox);

                return;
            }

            // GameType.IN_A_ROW selects the streak mode; the false argument is passed the same way
            // as for the penalty session.
            ScreenManager.AddScreen(new PlayerSelectionScreen(base.Engine, GameType.IN_A_ROW, false));
        }

        protected void OnHighScoreSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2);

            if (Guide.IsTrialMode)
            {
                EvMsgBox msgBox = new EvMsgBox("Unlock full game to see local and online highscores!");
                ScreenManager.AddScreen(msgBox);

                return;
            }

            ScreenManager.StartFadeTransitionScreen(1);

            ScreenManager.AddScreen(new HighScoreScreen(base.Engine));
        }

        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
            // Unselected entries use black with zero alpha and selected ones use white, so only
            // the highlighted entry is drawn in a visible text color.
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);
            a_menu_entry.YSpaceBetweenEntries = 5f;
            a_menu_entry.FontSize = 1f;
            a_menu_entry.BackgroundInflateFactor = 0.05f;
            a_menu_entry.BackgroundOffset = new Point(-20, 5);
        }
    }
}
