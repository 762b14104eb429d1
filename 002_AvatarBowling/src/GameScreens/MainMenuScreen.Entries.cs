/*
 * Builds the main menu in its constructor. It sets the roulette layout values, creates the bowling
 * and high-score entries, hooks their selection events to the screen's handlers and adds both to
 * MenuEntries. In trial mode it also builds a buy entry hooked to OnBuyGame. CreateBuyEntry runs
 * afterwards in every mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;

namespace AvatarBowling.GameScreens
{
    /// <summary>
    /// The main menu's entries: bowling, high scores and, in trial on Xbox 360, the buy entry.
    /// </summary>
    partial class MainMenuScreen
    {
        #region Initialization

        /// <summary>
        /// Builds the menu with the layout of the other roulette menus of the game.
        /// </summary>
        /// <param name="a_title">Menu title</param>
        /// <param name="an_engine">The engine</param>
        public MainMenuScreen(string a_title, EvEngine an_engine)
            : base(a_title, MENU_SELECT, an_engine)
        {
            BackgroundSize = new Point(128, 128);
            SelectedEntryPad = 200;
            HalfMaxEntries = 2;
            MaxTransitionTime = .27f;
            SelectionTextureOffset = new Point(-10, 0);

            // SetEntryParameters runs on each entry before it is added to MenuEntries, and the
            // entries are added bowling first.
            m_bowling_mode = new EvRouletteMenuItem("Bowling", "Play a bowling game", BACKGROUND_NAME);
            m_high_score = new EvRouletteMenuItem("High Scores", "See the best bowling scores", BACKGROUND_NAME);
            SetEntryParameters(m_bowling_mode);
            SetEntryParameters(m_high_score);
            m_bowling_mode.m_on_selected_event += OnLongJumpSelection;
            m_high_score.m_on_selected_event += OnHighScoreSelection;
            MenuEntries.Add(m_bowling_mode);
            MenuEntries.Add(m_high_score);

            // Guide.IsTrialMode is read only once, when the menu is built, so the buy entry exists
            // only if the game was in trial at that moment; this block does not add it to
            // MenuEntries.
            if (Guide.IsTrialMode)
            {
                m_buy_entry = new EvRouletteMenuItem(GameResource.BuyGame, GameResource.BuyGameStatus, BACKGROUND_NAME);
                m_buy_entry.m_on_selected_event += OnBuyGame;
                SetEntryParameters(m_buy_entry);
            }
            CreateBuyEntry();

            MenuTitlePositionX = 600;
            MenuTitlePositionY = 200;
            MenuPositionX = 250;
            MenuPositionY = 280;
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.FromSeconds(.2f);
            TitleColor = Color.DarkTurquoise;
        }

        #endregion
    }
}
