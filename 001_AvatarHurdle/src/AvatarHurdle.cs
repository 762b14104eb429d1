/*
 * Boots the game and keeps its per-event records on storage. The game class sets the title, points
 * content at the Content folder, builds the engine and registers LoadData as its player-data
 * loader. Initialize queues the main menu, and UnloadContent writes the save. SummerGamesSave
 * holds the records, which start as a copy of the defaults. Loading either marks saves as loaded
 * at once or opens the Guide's storage-device selector. Its callback, GetDevice, stores the chosen
 * device on the engine, reads the XML file into the static m_saves when the file exists, and sets
 * EvSplashScreen.PlayerSavesLoaded on every branch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvSettings;
using AvatarHurdle.GameScreen;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Linq;
using EvSharedStruct;


namespace AvatarHurdle
{
    /// <summary>
    /// Game which create and launch the game.
    /// </summary>
    public class AvatarHurdle : Microsoft.Xna.Framework.Game
    {
        #region Member Fields

        /// <summary>
        /// Built in the constructor from this game instance, so it exists before Initialize queues
        /// the first screen.
        /// </summary>
        EvEngine m_engine;

        /// <summary>
        /// Shared save that SaveDatas writes. LoadData replaces it with a fresh instance, and
        /// GetDevice replaces it again when a save file is found.
        /// </summary>
        public static SummerGamesSave m_saves;
        public static string SAVE_FILE_NAME = "AvatarHurdle.xml";
        /// <summary>
        /// Default record for each event, five entries. Callers take copies with ToArray so that
        /// editing a save never changes these defaults.
        /// </summary>
        public static float[] DEFAULT_WORLD_RECORDS = new float[] { 8.95f, 2.45f, 19.29f, 12.87f, 46.78f };


   
        #endregion

        #region Constructor

        public AvatarHurdle()
        {
            EvEngine.GameTitle = "Avatar Hurdle";

            Content.RootDirectory = "Content";

            

            // Create the m_engine.
            m_engine = new EvEngine(this);

           




            // Only registers LoadData with the engine; nothing in this constructor calls it, so
            // m_saves stays null until it runs.
            EvEngine.m_load_player_data_delagate = LoadData;


            
            
        }  
        #endregion
       
        #region Initialization

        protected override void Initialize()
        {



            // The main menu is the first screen queued on the engine.
            m_engine.AddPendingScreen( new MainMenuScreen("", m_engine));

            
            

            base.Initialize();
        }
        #endregion
        #region Load and Unload

        protected override void LoadContent()
        {
            

        }

        protected override void UnloadContent()
        {
            // Writes the save when content is unloaded, which XNA does as the game shuts down.
            SaveDatas();
           
        }

        #endregion




        #region Update and Draw

        protected override void Update(GameTime gameTime)
        {
           

            base.Update(gameTime);

        }

        

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }
        #endregion

        public static void LoadData(bool a_do_not_save)
        {
            // A fresh instance starts with default records, so those remain if storage is skipped
            // or holds no file.
            m_saves = new SummerGamesSave();
            m_saves.LoadData(a_do_not_save);
            
        }

        public static void SaveDatas()
        {            
            // Trial sessions never write a save.
            if (Guide.IsTrialMode == false)
                SummerGamesSave.SaveData(m_saves);
        }



        

    }
    public class SummerGamesSave : EvSettings
    {
        public float[] m_event_records = AvatarHurdle.DEFAULT_WORLD_RECORDS.ToArray();

        public static void SaveData(SummerGamesSave a_save)
        {
            try
            {
                // Without a device, a connection or at least one signed-in gamer, nothing is
                // written and no error is raised.
                if (EvEngine.StorageDevice != null && EvEngine.StorageDevice.IsConnected && Gamer.SignedInGamers.Count > 0)
                {
                    
                    // The container is named after the game title, the same one GetDevice opens,
                    // so saving and loading use one path.
                    StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);


                    string filename = Path.Combine(container.Path, AvatarHurdle.SAVE_FILE_NAME);
                    
                    // Serialized as SummerGamesSave, the type GetDevice reads back.
                    a_save.Save(filename, typeof(SummerGamesSave));

                    // Any exception while opening or writing is swallowed by the catch below, so
                    // callers never see a failed save.
                    container.Dispose();
                }
            }
            catch
            {
            }
        }

        public void LoadData(bool a_do_not_save)
        {
            // True skips storage entirely and reports loading as done, with the default records.
            if (a_do_not_save == false)
            {
                try
                {
                    // The selector cannot be opened while the Guide is showing. In that case
                    // the defaults are kept and PlayerSavesLoaded is set here.
                    if (!Guide.IsVisible)
                    {
                        // Passed to the selector as its state object; GetDevice does not read it.
                        Object objState = "GetDevice for Player One";
                        // Returns at once. The result arrives in GetDevice, which then sets
                        // PlayerSavesLoaded.
                        Guide.BeginShowStorageDeviceSelector(
                            EvEngine.DefaultPlayerIndex, GetDevice, objState);
                    }
                    else
                    {
                        Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }

                catch
                {
                    // If the selector cannot be started, the defaults stay and loading still
                    // counts as done.
                    Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            else
            {
                Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
            }
        }


        public void GetDevice(IAsyncResult result)
        {
            try
            {
                // Kept on the engine so that SaveData later writes to the same device.
                EvEngine.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
                if (EvEngine.StorageDevice != null)
                {
                    if (EvEngine.StorageDevice.IsConnected && Gamer.SignedInGamers.Count > 0)
                    {
                        StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);
                        string filename = Path.Combine(container.Path, AvatarHurdle.SAVE_FILE_NAME);
                        if (File.Exists(filename))
                        {
                           
                            // The loaded object replaces the static m_saves. The instance running
                            // this callback, created in LoadData, is no longer the shared save.
                            AvatarHurdle.m_saves = (SummerGamesSave)Load(filename, typeof(SummerGamesSave));

                        }

                        else
                        {
                            // When there is no save file yet, this instance takes a fresh copy of
                            // the defaults.
                            m_event_records = AvatarHurdle.DEFAULT_WORLD_RECORDS.ToArray();
                            Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
                        }


                        container.Dispose();
                        // Set for both branches after the container is released; on the
                        // missing-file branch this repeats the earlier assignment.
                        Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;

                    }

                    else
                    {
                        Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }
                else
                {
                    // A null device, as when the selector is cancelled, leaves default records.
                    m_event_records = AvatarHurdle.DEFAULT_WORLD_RECORDS.ToArray();
                    Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            catch (Exception)
            {
               
                // Any failure, including an unreadable file, still marks loading done and keeps
                // whatever records m_saves holds.
                Calvovio.EvGameState.EvGameScreens.EvSplashScreen.PlayerSavesLoaded = true;
            }
        }
    }


}
