/*
 * Hosts one bowling match as a screen. The constructor records the engine, the player
 * configurations and the game type. LoadContent builds and initializes the BaseGame that runs the
 * play, and Update and Draw pass each frame on to it. Because m_game is created only in
 * LoadContent, Draw and Update rely on that call having run first. Exit tears the match down in a
 * fixed order and then loads the main menu, and ToggleMusic switches the game music on or off.
 */
#region

using System;
using AvatarBowling.Game;
using EvSharedStruct;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AvatarBowling.GameScreens;


#endregion

namespace AvatarBowling.GameScreens
{
    /// <summary>
    ///   The screen where the bowling game is played.
    /// </summary>
    public class GameScreen
        : EvGameScreen
    {
        #region Properties

        /// <summary>
        /// The BaseGame built in LoadContent; it is null until LoadContent has run.
        /// </summary>
        public BaseGame Game
        {
            get { return m_game; }
        }

        /// <summary>
        /// The configurations given to the constructor; Exit disposes each of them, so they are not
        /// usable once the screen has exited.
        /// </summary>
        public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
        {
            get { return m_player_config_array; }
        }

        #endregion

        #region Private Fields

        private BaseGame m_game;

        private GameType m_game_type;

        private PlayerSelectionScreen.PlayerConfig[] m_player_config_array;

        #endregion

        #region Constructor

        public GameScreen(
            EvEngine an_engine,
            PlayerSelectionScreen.PlayerConfig[] a_player_config_array,
            GameType a_type,
            bool a_championship)
            : base()
        {
            // Stored before LoadContent, which passes this engine on to the BaseGame.
            m_engine = an_engine;

            // Split screen is forced off here and again in Exit, so the match starts and ends in
            // single-view mode.
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;

            m_player_config_array = a_player_config_array;

            m_game_type = a_type;
            // A zero transition time makes the screen appear without a fade-in.
            TransitionOnTime = TimeSpan.FromSeconds(0.0f);
        }

        #endregion

        #region XNA Overrides

        /// <summary>
        ///   Draw the game screen
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            m_engine.ClearScreen(Color.Black);

            // The clear comes first so no earlier frame shows through, and base drawing runs after
            // the game's own drawing.
            m_game.Draw(a_game_time);

            base.Draw(a_game_time);
        }

        /// <summary>
        ///   Initialize the game screen
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        ///   Load the game screen
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only on the first load, so later LoadContent calls
            // reuse it and UnloadContent can release everything it loaded.
            if (m_content == null)
            {
                m_content = new ContentManager(
                    ScreenManager.Game.Services,
                    EvDirectories.ContentDirectory);
            }

            // The game receives this screen together with the engine and content manager, and is
            // initialized right away, before the lens-flare change and base loading.
            m_game = new BaseGame(m_engine, m_content, this);
            m_game.Initialize();

            m_engine.LensFlare = false;

            base.LoadContent();
        }

        /// <summary>
        ///   Unload the game screen
        /// </summary>
        public override void UnloadContent()
        {
            if (m_content != null)
            {
                m_content.Unload();
            }

            base.UnloadContent();
        }

        /// <summary>
        ///   Update the game screen
        /// </summary>
        public override void Update(
            GameTime a_game_time,
            bool an_other_screen_has_focus,
            bool a_covered_by_another_screen)
        {
            // The match advances only while this screen has focus and is uncovered, so an overlay
            // screen pauses play without stopping base updates.
            if (an_other_screen_has_focus == false &&
                a_covered_by_another_screen == false)
            {
                m_game.Update(a_game_time);
            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            // The demo timeout is checked every frame, whether or not the match itself advanced.
            base.QuitDemoIfTimeOut(a_game_time);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///   Exit the game
        /// </summary>
        internal void Exit()
        {
            // Data is saved first, while the game and player configurations are still alive.
            AvatarBowling.SaveDatas();

            ScreenManager.StartFadeTransitionScreen(1.0f);
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;
            m_engine.SoundManager.StopGameMusic();
            m_engine.SoundManager.StopAll();

            // The game is disposed before the world is reset and before the player configurations
            // are released.
            m_game.Dispose();
            m_engine.ResetGameWorld();

            Engine.GetHighScoreComponent().Enabled = true;


            // Each player configuration is disposed; the array itself stays referenced by
            // PlayerConfigArray.
            for (
                int player_count = 0;
                player_count < m_player_config_array.Length;
                player_count++)
            {
                m_player_config_array[player_count].Dispose();
            }

            // A loading screen takes over and brings up a new main menu screen with an empty first
            // argument.
            EvLoadingScreen.Load(
                m_engine,
                ScreenManager,
                true,
                null,
                new MainMenuScreen(
                    "",
                    m_engine));
        }

        /// <summary>
        ///   Toggle the background music
        /// </summary>
        internal void ToggleMusic()
        {
            // The engine's current music state decides the action, so repeated calls alternate
            // between stopping and playing the "GameMusic" track.
            if (m_engine.SoundManager.MusicIsPlaying)
            {
                m_engine.SoundManager.StopGameMusic();
            }
            else
            {
                m_engine.SoundManager.PlayGameMusic("GameMusic");
            }
        }

        #endregion
    }

}
