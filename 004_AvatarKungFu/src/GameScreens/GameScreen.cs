using System;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AvatarKungFu.GameScreens
{
    /// <summary>
    /// The screen where the fight is played: it creates the BaseGame and drives it.
    /// </summary>
    class GameScreen : EvGameScreen
    {
        #region Fields
        private BaseGame m_game;
        private PlayerSelectionScreen.PlayerConfig[] m_player_config_array;
        private int m_start_level;
        private int m_credits_count;
        #endregion

        #region Properties
        /// <summary>
        /// The fight; null until LoadContent has run.
        /// </summary>
        public BaseGame Game
        {
            get { return m_game; }
        }

        public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
        {
            get { return m_player_config_array; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// a_start_level is the first level played, a_credits_count the deaths allowed before the
        /// game is over; a_type (only GAME exists) and a_continue_data (the only caller passes null)
        /// are not used.
        /// </summary>
        public GameScreen(
            EvEngine an_engine,
            PlayerSelectionScreen.PlayerConfig[] a_player_config_array,
            GameType a_type,
            int a_start_level,
            object a_continue_data,
            int a_credits_count)
            : base()
        {
            m_engine = an_engine;
            m_player_config_array = a_player_config_array;
            m_start_level = a_start_level;
            m_credits_count = a_credits_count;
            TransitionOnTime = TimeSpan.FromSeconds(0.0f);
        }
        #endregion

        #region XNA Overrides
        public override void LoadContent()
        {
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }

            m_game = new BaseGame(m_engine, m_content, this, m_start_level, m_credits_count);
            m_game.Initialize();

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            if (m_content != null)
            {
                m_content.Unload();
            }

            base.UnloadContent();
        }

        /// <summary>
        /// The fight advances only while this screen has focus and is uncovered, so the pause
        /// menu stops it.
        /// </summary>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            if (an_other_screen_has_focus == false && a_covered_by_another_screen == false && m_game != null)
            {
                m_game.Update(a_game_time);
            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        public override void Draw(GameTime a_game_time)
        {
            m_engine.ClearScreen(Color.Black);

            if (m_game != null)
            {
                m_game.Draw(a_game_time);
            }

            base.Draw(a_game_time);
        }
        #endregion

        #region Members
        /// <summary>
        /// Leaves the fight: saves, stops the sounds and disposes the game and the players'
        /// avatars. The caller then loads the next screen (the main menu).
        /// </summary>
        internal void Exit()
        {
            if (m_game != null)
            {
                m_game.Dispose();
                m_game = null;
            }

            AvatarKungFu.SaveDatas();

            m_engine.SoundManager.StopGameMusic();
            m_engine.SoundManager.StopAll();

            m_engine.GetHighScoreComponent().Enabled = true;

            for (int l_player = 0; l_player < m_player_config_array.Length; l_player++)
            {
                m_player_config_array[l_player].Dispose();
            }
        }
        #endregion
    }
}
