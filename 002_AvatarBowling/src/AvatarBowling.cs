/*
 * Sets up the bowling game on top of EvEngine and keeps its save data. The constructor configures
 * the engine, the physics pools and threading, and registers LoadData as the engine's player-data
 * loader; Initialize then queues the main menu. Save data lives in the static m_saves. LoadData
 * replaces it with a fresh SummerGamesSave, which either opens the storage device selector and
 * continues in GetDevice, or sets EvSplashScreen.PlayerSavesLoaded at once. GetDevice stores the
 * chosen device on EvEngine, reads the XML file if it exists, and sets PlayerSavesLoaded on every
 * path. UnloadContent writes m_saves back through SaveDatas unless the game runs in trial mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio;
using Calvovio.EvInput;
using Calvovio.EvSettings;
using Henge3D;
using Calvovio.EvGameState;
using Henge3D.Physics;
using Calvovio.EvGameState.EvGameScreens;
using Microsoft.Xna.Framework.Input;
using ZoomEngine.Animation;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using AvatarBowling;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using EvSharedStruct;
namespace AvatarBowling
{
    public class AvatarBowling : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Sizes the physics contact budget below: MaxPointsPerContact = 4 * 4 = 16.
        /// </summary>
        public const int MAX_PLAYERS_COUNT = 4;

        /// <summary>
        /// Joined to the storage container path both when saving in SaveData and when loading in
        /// GetDevice.
        /// </summary>
        static public readonly string SAVE_FILE_NAME = "AvatarBowling.xml";
        static public readonly string GAME_TITLE = "Avatar Bowling";
        static public readonly string[]  BALL_NAMES = { "boule_01", "boule_02", "boule_03", "boule_04", "boule_05", "boule_06" };

        /// <summary>
        /// Mirrors BALL_NAMES in the same order, so (int)boule_03 is 2 and BALL_NAMES[2] is
        /// "boule_03"; Last has the value 6, the number of names.
        /// </summary>
        public enum BallNames
        {
            boule_01,
            boule_02,
            boule_03,
            boule_04,
            boule_05,
            boule_06,

            Last
        }
        
        EvEngine m_engine;
        /// <summary>
        /// Shared save state for the whole game; LoadData and GetDevice replace it, and SaveDatas
        /// writes it.
        /// </summary>
        static public SummerGamesSave m_saves;

        public AvatarBowling()
        {
            EvEngine.GameTitle = GAME_TITLE;
            Content.RootDirectory = "Content";

            m_engine = new EvEngine(this);

            // The engine calls this later to load player data; the delegate name is the engine's
            // own spelling.
            EvEngine.m_load_player_data_delagate = LoadData;

            // Max 4 Ball in one island
            m_engine.PhysicThingManager.MaxPointsPerContact = MAX_PLAYERS_COUNT * 4;
            // Max 64 contacts
            m_engine.PhysicThingManager.ContactPoolCapacity = 64;
            // Max 16 Island
            m_engine.PhysicThingManager.IslandPoolCapacity = 16;
            
            // Enable threading to parallelize the physics engine
            TaskManager.IsThreadingEnabled = true;
        }
        
        protected override void Initialize()
        {
            // The main menu is the only screen queued here; the other screens are pushed from menu
            // handlers.
            m_engine.AddPendingScreen(new global::AvatarBowling.GameScreens.MainMenuScreen("", m_engine));

            base.Initialize();
        }

        protected override void LoadContent()
        {
        }

        protected override void UnloadContent()
        {
            // Persists save data when content is unloaded, through the trial-mode check in
            // SaveDatas.
            SaveDatas();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Clears the back buffer before base.Draw so the game components draw on top of it.
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Always starts from a default save, so when loading is skipped or fails the game keeps
        /// defaults.
        /// </summary>
        public static void LoadData(bool a_do_not_save)
        {
            m_saves = new SummerGamesSave();
            m_saves.LoadData(a_do_not_save);
        }

        public static void SaveDatas()
        {
            // In trial mode nothing is ever written.
            if (!Guide.IsTrialMode)
            {
                SummerGamesSave.SaveData(m_saves);
            }
        }
    }

    /// <summary>
    /// Text Item, a struct to render text item on the screen
    /// </summary>
    public class TextItem
    {
        /// <summary>
        /// Text position
        /// </summary>
        public Vector2 Position
        {
            get;
            set;
        }

        /// <summary>
        /// Text color
        /// </summary>
        public Color Color
        {
            get;
            set;
        }

        /// <summary>
        /// Text to write
        /// </summary> 
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// The action to do when the text is selected
        /// </summary>
        public Action Action
        {
            get;
            set;
        }

        public float Rotation
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Summer Games Save, the save classe for this game
    /// </summary>
    public class SummerGamesSave : EvSettings
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SummerGamesSave()
        {

        }

        /// <summary>
        /// Function to save the persistent datas
        /// </summary>
        /// <param name="a_save">Value to save in file</param>
        public static void SaveData(SummerGamesSave a_save)
        {
            // Any exception is swallowed, so a failed save stays silent and the game goes on.
            try
            {
                // Writes only when a device was chosen, is still connected, and at least one gamer
                // is signed in; otherwise nothing is written.
                if (EvEngine.StorageDevice != null && EvEngine.StorageDevice.IsConnected && Gamer.SignedInGamers.Count > 0)
                {
                    StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);
                    // Combines the container path with "AvatarBowling.xml", the same path
                    // GetDevice reads.
                    string path = System.IO.Path.Combine(container.Path, AvatarBowling.SAVE_FILE_NAME);
                    a_save.Save(path, typeof(SummerGamesSave));
                    container.Dispose();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Function to load the saved datas
        /// </summary>
        /// <param name="a_do_not_save">If true, the datas will not be loaded</param>
        public void LoadData(bool a_do_not_save)
        {
            // A true flag skips storage completely and releases the splash screen with the default
            // save.
            if (!a_do_not_save)
            {
                try
                {
                    
                     // The selector is only requested while the Guide is closed; when it is open
                     // the splash screen is released at once with default data.
                     if (!Guide.IsVisible)
                     {
                           // This state object goes to the callback, but GetDevice does not read
                           // it.
                           Object o = "GetDevice for Player One";
                            // Asynchronous: GetDevice runs when the player picks a device, and
                            // PlayerSavesLoaded stays unset until then.
                            Guide.BeginShowStorageDeviceSelector(EvEngine.DefaultPlayerIndex, new AsyncCallback(GetDevice), o);
                      }
                     else
                     {
                         // With the Guide already open, loading is skipped and the splash screen
                         // goes on with defaults.
                         EvSplashScreen.PlayerSavesLoaded = true;
                     }
                     
                }
                catch
                {
                    // If the selector call throws, the splash screen is still released so it does
                    // not wait forever.
                    EvSplashScreen.PlayerSavesLoaded = true;
                }
               
            }
            else
            {
                EvSplashScreen.PlayerSavesLoaded = true;
            }
            
        }
     
        //the GetDevice function will get the save device when the player select it
        public void GetDevice(IAsyncResult result)
        {
            try
            {
                // Stores the device on the engine, where SaveData later checks it before writing.
                EvEngine.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
                // Reset before reading, so any failure below leaves a default save in place.
                AvatarBowling.m_saves = new SummerGamesSave();
                if (EvEngine.StorageDevice != null)
                {
                    if (EvEngine.StorageDevice.IsConnected && Gamer.SignedInGamers.Count > 0)
                    {
                        StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);
                        string path = System.IO.Path.Combine(container.Path, AvatarBowling.SAVE_FILE_NAME);
                        if (File.Exists(path))
                        {
                            // EvSettings.Load returns an object, so it is cast back to the save
                            // type.
                            AvatarBowling.m_saves = (SummerGamesSave)EvSettings.Load(path, typeof(SummerGamesSave));
                        }
                        else
                        {
                            EvSplashScreen.PlayerSavesLoaded = true;
                        }
                        container.Dispose();

                        // Set after a successful load as well, so every branch releases the splash
                        // screen.
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                    else
                    {
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }
                else
                {
                    EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            catch (Exception)
            {
                // Load or storage errors fall back to the default save created above.
                EvSplashScreen.PlayerSavesLoaded = true;
            }
        }
    }
}
