using System;
using System.Linq;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvHighScores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarKungFu.GameScreens;
using AvatarKungFu.Games;
using Calvovio.EvSettings;
using Calvovio.EvDebug;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvInput;
using System.Diagnostics;
using ZoomEngine;
using ZoomEngine.Animation;

namespace AvatarKungFu
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class AvatarKungFu: Microsoft.Xna.Framework.Game
    {

        #region Fields
        // Main engine object
        private EvEngine m_engine;

        /// <summary>
        /// Maximum number of local players this game can support.
        /// </summary>
        public const int MAX_PLAYERS_COUNT = 2;

        // Global file name to store all saves
        public static string SAVE_FILE_NAME = "AvatarKungFu.xml";

        // Game's saves
        public static SummerGamesSave m_saves = null;

        public const int DEFAULT_WORLD_RECORD = 20000;

        public const float DEFAULT_FADE_TRANSITION_DURATION = 2.0f;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public AvatarKungFu()
        {
            EvEngine.GameTitle = "Avatar Kung Fu";

            Content.RootDirectory = "Content";

            // Call back used by animation loader
            EvScreenManager.LoadExteralCB = LoadAnimation;

            // Create Main Engine object
            m_engine = new EvEngine(this);

            // Necessary so that the engine is able to load the XML save file from the console
            EvEngine.m_load_player_data_delagate = LoadData;
        }

        /// <summary>
        /// Loads all the avatar animations
        /// </summary>
        public static void LoadAnimation()
        {
            // Each animation is registered under its position in BaseGame.ANIMATIONS_NAME, so that
            // order defines the animation ids.
            for (int l_count = 0; l_count < BaseGame.ANIMATIONS_NAME.Length; l_count++)
            {
                EvEngine.LoadAnimation(BaseGame.ANIMATIONS_NAME[l_count], EvEngine.GlobalContent, l_count);
            }
        }

        /// <summary>
        /// Once the save device is open, load the data
        /// </summary>
        /// <param name="a_do_not_save"></param>
        public static void LoadData(bool a_do_not_save)
        {
            // A new default save (record 20000) is created first, so m_saves is never null while
            // the device selector is still pending.
            m_saves = new SummerGamesSave();
            m_saves.LoadData(a_do_not_save);
        }

        /// <summary>
        /// This method will ask the engine to save the player data
        /// </summary>
        public static void SaveDatas()
        {
            // Trial-mode players never write a save file.
            if (!Guide.IsTrialMode)
            {
                SummerGamesSave.SaveData(m_saves);
            }
        }

        [Conditional("DEBUG")]
        private void AddDebugOptions()
        {
            EvDebugOptions.SetOption("Game.TuneCurrentCamera", false);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The main menu is queued before base.Initialize, so it is in place when components
            // initialize.
            m_engine.AddPendingScreen(new MainMenuScreen("", m_engine));

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Save data when game terminates
            SaveDatas();
            m_engine.ClearAnimationsDictionary();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// This update function is called every frame by both Xbox and Windows. It is free running.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

        }

        /// <summary>
        /// This draw function is called every frame on Xbox.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }
        #endregion

    }

    public class SummerGamesSave : EvSettings
    {
        public int m_event_record;

        public SummerGamesSave():base()
        {
           // Default value
           m_event_record = AvatarKungFu.DEFAULT_WORLD_RECORD;
        }

        public static void SaveData(SummerGamesSave a_save)
        {
            try
            {
                // Saving is skipped unless a connected device and at least one signed-in gamer
                // exist.
                if ((EvEngine.StorageDevice != null) && (EvEngine.StorageDevice.IsConnected && (Gamer.SignedInGamers.Count > 0)))
                {
                    // Open a storage container.
                    StorageContainer l_container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);

                    // Get the path of the save game.
                    string l_filename = Path.Combine(l_container.Path, AvatarKungFu.SAVE_FILE_NAME);

                    // Save the file.
                    a_save.Save(l_filename, typeof(SummerGamesSave));

                    // Dispose the container, to commit changes.
                    l_container.Dispose();
                }
            }
            catch
            {
            }

        }

        public void LoadData(bool a_do_not_save)
        {

            if (!a_do_not_save)
            {
                try
                {
                    // The selector is not opened while the Guide is already showing. In that case
                    // the splash screen continues without a save.
                    if (!Guide.IsVisible)
                    {
                        object l_player_index = "GetDevice for Player One";

                        Guide.BeginShowStorageDeviceSelector(EvEngine.DefaultPlayerIndex, new AsyncCallback(GetDevice), l_player_index);
                    }
                    else
                    {
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }
                catch
                {
                    // PlayerSavesLoaded is set on every failure or skip path so the splash screen
                    // can continue without a save.
                    EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            else
            {
                EvSplashScreen.PlayerSavesLoaded = true;
            }
        }


        /// <summary>
        /// Called once the storage device has been selected, loads the save file
        /// </summary>
        /// <param name="result"></param>
        public void GetDevice(IAsyncResult result)
        {
            try
            {
                EvEngine.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
                if (EvEngine.StorageDevice != null)
                {

                    if ((EvEngine.StorageDevice.IsConnected && (Gamer.SignedInGamers.Count > 0)))
                    {
                        // Open a storage container.
                        StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);

                        // Get the path of the save game.
                        string filename = Path.Combine(container.Path, AvatarKungFu.SAVE_FILE_NAME);

                        // Check to see whether the save exists.
                        if (File.Exists(filename))
                        {
                            // Exist so load
                            AvatarKungFu.m_saves = (SummerGamesSave)Load(filename, typeof(SummerGamesSave)); 
                        }
                        else
                        {
                            // With no save file, the default world record stays on this instance,
                            // which is already m_saves.
                            m_event_record = AvatarKungFu.DEFAULT_WORLD_RECORD;
                            EvSplashScreen.PlayerSavesLoaded = true;
                        }
                        // Dispose the container, to commit changes.
                        container.Dispose();
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                    else
                    {
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }
                else
                {
                    // A cancelled selector yields a null device, so play continues with the
                    // default record and nothing is persisted.
                    m_event_record = AvatarKungFu.DEFAULT_WORLD_RECORD;
                    EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            catch (Exception)
            {
                EvSplashScreen.PlayerSavesLoaded = true;
            }
        }
    }
}
