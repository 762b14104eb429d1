/*
 * The main menu screen: a roulette menu whose entries lead to play, options, high scores and
 * sending a message to a friend, plus a buy entry on Xbox 360 trial builds. The constructor
 * creates each entry with localized label and status text, hooks its selection handler and gives
 * it the same styling before adding it. Initialize must run before LoadContent, because it creates
 * the background texture that LoadContent loads and Draw renders. Each Update drops the buy entry
 * once the game is no longer in trial mode, and keeps the menu music playing.
 */
using System;
using System.Diagnostics;
using Calvovio.EvDebug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarKungFu.GameScreens
{
    class MainMenuScreen : EvRouletteMenu
    {
        private const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
        private const string BACKGROUND_NAME = "sousmenu";
        private const string MENU_SELECT = "menuCursor";
        /// <summary>
        /// Created in Initialize, loaded in LoadContent, and rendered at the screen origin before
        /// the menu is drawn on top of it.
        /// </summary>
        protected EvTexture m_background_texture;
        /// <summary>
        /// Stays null unless this is an XBOX360 build running in trial mode; Update sets it back to
        /// null once the trial ends.
        /// </summary>
        private EvRouletteMenuItem m_buy_entry;
        private EvRouletteMenuItem m_play_game_entry;

        #region Constructor
        /// <summary>
        /// Builds the roulette entries: play, options, high scores, tell a friend, then the buy
        /// entry (trial, Xbox 360 builds only). B asks to quit (OnCancel).
        /// </summary>
        public MainMenuScreen(string a_title, Calvovio.EvEngine an_engine)
            : base(a_title, MENU_SELECT, an_engine)
        {
            m_play_game_entry = new EvRouletteMenuItem(GameResource.PlayGame, GameResource.PlayGameStatus, BACKGROUND_NAME);
            EvRouletteMenuItem l_options_entry = new EvRouletteMenuItem(GameResource.Options, GameResource.OptionsStatus, BACKGROUND_NAME);
            EvRouletteMenuItem l_high_scores_entry = new EvRouletteMenuItem("High Scores", "", BACKGROUND_NAME);
            EvRouletteMenuItem l_tell_entry = new EvRouletteMenuItem(GameResource.TellToFriend, GameResource.TellToFriendStatus, BACKGROUND_NAME);

            m_play_game_entry.m_on_selected_event += new EventHandler<EventArgs>(OnPlayGameSelection);
            l_options_entry.m_on_selected_event += new EventHandler<EventArgs>(OnOptionsSelection);
            l_high_scores_entry.m_on_selected_event += new EventHandler<EventArgs>(OnHighScoreSelection);
            l_tell_entry.m_on_selected_event += new EventHandler<EventArgs>(OnTellToFriend);

            SetEntryParameters(m_play_game_entry);
            SetEntryParameters(l_options_entry);
            SetEntryParameters(l_high_scores_entry);
            SetEntryParameters(l_tell_entry);

            MenuEntries.Add(m_play_game_entry);
            MenuEntries.Add(l_options_entry);
            MenuEntries.Add(l_high_scores_entry);
            MenuEntries.Add(l_tell_entry);

            // The entry must be created before it is added. When XBOX360 is not defined, both
            // calls are removed at compile time, so m_buy_entry stays null and the menu keeps four
            // entries.
            CreateBuyEntry();
            AddBuyEntry();
        }
        #endregion

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped entirely from
        /// builds that do not define XBOX360.
        /// </summary>
        [Conditional("XBOX360")]
        private void AddBuyEntry()
        {
            if (Guide.IsTrialMode)
            {
                MenuEntries.Add(m_buy_entry);
            }
        }
        [Conditional("XBOX360")]
        private void CreateBuyEntry()
        {
            if (Guide.IsTrialMode)
            {
                m_buy_entry = new EvRouletteMenuItem(GameResource.BuyGame, GameResource.BuyGameStatus, BACKGROUND_NAME);
                m_buy_entry.m_on_selected_event += new EventHandler<EventArgs>(OnBuyGame);
                SetEntryParameters(m_buy_entry);
            }
        }

        public override void Draw(GameTime a_game_time)
        {
            // The background is drawn first so that the menu entries drawn by the base class
            // appear over it.
            m_background_texture.RenderOnScreen(Point.Zero);
            base.Draw(a_game_time);
        }

        public override void Initialize()
        {
            base.Initialize();
            // The texture object must exist here, because LoadContent calls Load on it.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
            m_engine.SoundManager.SetStreamedWaveBank("MusicBank.xwb");
            // The high score component is enabled every time this menu initializes.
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

        /// <summary>
        /// Records that the selection has already been reset once while in trial mode.
        /// </summary>
        bool m_init = false;
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Once the game has been bought, the buy entry is removed and the selection goes back
            // to the first entry. For example, with five entries and the buy entry selected at
            // index 4, the list shrinks to four, so index 4 would no longer name an entry.
            if (!Guide.IsTrialMode && m_buy_entry != null)
            {
                MenuEntries.Remove(m_buy_entry);
                m_buy_entry = null;

                SelectedEntryIndex = 0;
            }
            // In trial mode, the first Update selects the play entry, and only that first Update
            // does so.
            if (Guide.IsTrialMode && !m_init)
            {
                SelectedEntryIndex = 0;
                m_init = true;
            }
            // This is called on every Update, whether or not the screen has focus.
            m_engine.SoundManager.PlayGameMusic("menuMusic");
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        protected override void OnCancel()
        {
            // Cancelling at the top menu asks the player to confirm quitting instead of closing
            // the screen.
            OnQuitGameConfirmationMsg(this, EventArgs.Empty);
        }

        private void OnPlayGameSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2);
            ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, GameType.GAME, false));
        }

        protected void OnOptionsSelection(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1);
            ScreenManager.AddScreen(new OptionsScreen(Engine));
        }

        protected void OnAddScreen(object a_sender, EventArgs an_arg)
        {
            ScreenManager.AddScreen(new AddScreen());
        }

        protected void OnTellToFriend(object a_sender, EventArgs an_arg)
        {
            try
            {
                // The compose dialog is only requested when the Guide is not already showing. Any
                // exception from the call is reported as a message box saying that a valid profile
                // is needed.
                if (!Guide.IsVisible)
                    Guide.ShowComposeMessage(
                        Calvovio.EvEngine.DefaultPlayerIndex, "Check out Avatar Kung Fu in the Indie Games section. That beat-them-all rules", null);
            }
            catch
            {
                EvMsgBox lmsg = new EvMsgBox(GameResource.NeedValidProfileToSendMsg);
                lmsg.MsgBoxType = EvMsgBox.EvMsgBoxType.OK;
                ScreenManager.AddScreen(lmsg);
            }
        }

        protected void OnHighScoreSelection(object a_sender, EventArgs an_arg)
        {
            // Trial players only get a message box, and no screen transition happens.
            if (Guide.IsTrialMode)
            {
                EvMsgBox ltmp = new EvMsgBox("Get full game to see local and online highscores!");
                ScreenManager.AddScreen(ltmp);
                return;
            }
            // In the full game this starts a fade with argument 2, and OnTrialHighScore then
            // starts another fade with argument 1 before pushing the high score screen.
            ScreenManager.StartFadeTransitionScreen(2);
            OnTrialHighScore(a_sender, an_arg);
        }

        protected void OnTrialHighScore(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1);
            ScreenManager.AddScreen(new HighScoreScreen(Engine));
        }

        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
            // Unselected text uses alpha 0, so it is invisible. Only the selected entry shows in
            // white, and the status text is drawn in orange-red at (500, 550).
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, (byte)0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = new Color((byte)255, (byte)46, (byte)0);
            a_menu_entry.StateBarFontSize = 0.85f;
            a_menu_entry.StateBarPosition = new Vector2(500f, 550f);
            a_menu_entry.YSpaceBetweenEntries = 5f;
            a_menu_entry.FontSize = 1f;
            a_menu_entry.BackgroundInflateFactor = 0.05f;
            a_menu_entry.BackgroundOffset = new Point(-20, 5);
        }
    }
}
