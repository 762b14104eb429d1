using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using JigLibX.Physics;
using EvSharedStruct;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;
using Calvovio.EvSettings;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvSound;
using Calvovio.EvHelpers;
using Calvovio.EvHighScores;
using AvatarPenaltyKick.GameScreen;
using AvatarPenaltyKick.Game;
using System.IO;
using System.Xml.Serialization;

namespace AvatarPenaltyKick
{
    ///
    /// This is the main type for your game
    ///
    public class AvatarPenaltyKick : Microsoft.Xna.Framework.Game
    {
        EvEngine m_engine; 
        public static PenaltyKick m_saves;

        public AvatarPenaltyKick()
        {
            EvEngine.GameTitle = "Avatar Penalty Kick";
            Content.RootDirectory = "Content";

            m_engine = new EvEngine(this);

            // The engine calls this delegate to load player data; the flag lets a player skip
            // saving altogether.
            EvEngine.m_load_player_data_delagate = LoadData;
        }

        ///
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        ///
        protected override void Initialize()
        {
            // The first screen is queued before base.Initialize so that it is present when the
            // engine component initializes.
            m_engine.AddPendingScreen(new MainMenuScreen("", m_engine));

            base.Initialize();
        }

        ///
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        ///
        protected override void LoadContent()
        {
        }

        ///
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        ///
        protected override void UnloadContent()
        {
            // Saves are written when the game unloads content, which happens on shutdown.
            SaveDatas();
        }

        ///
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        ///
        ///Provides a snapshot of timing values.
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        ///
        /// This is called when the game should draw itself.
        ///
        ///Provides a snapshot of timing values.
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Replaces the shared save object with a fresh one holding the default records before the
        /// asynchronous load begins, so the game always has records to read even if loading fails.
        /// </summary>
        public static void LoadData(bool a_do_not_save)
        {
            m_saves = new PenaltyKick();
            m_saves.LoadData(a_do_not_save);
        }

        public static void SaveDatas()
        {
            // Trial players never get their records written to storage.
            if (!Guide.IsTrialMode)
            {
                PenaltyKick.SaveData(m_saves);
            }
        }


    }

    /// <summary>
    /// Player save data, serialized as XML through the engine's settings base; public fields are
    /// what the serializer persists.
    /// </summary>
    public class PenaltyKick : EvSettings
    {
        public float[] m_event_records;

        public PenaltyKick()
        {
            // Default records used when no save file exists; the same three values are restored
            // below, so keep all copies in step.
            m_event_records         = new float[3];
            m_event_records[0]      = 09.58f;
            m_event_records[1]      = 19.19f;
            m_event_records[2]      = 43.18f;
        }


        public static void SaveData(PenaltyKick a_save)
        {
            try
            {
                // Saving is skipped silently when no device is chosen, the device was removed, or
                // nobody is signed in.
                if (EvEngine.StorageDevice != null && EvEngine.StorageDevice.IsConnected && Gamer.SignedInGamers.Count > 0)
                {
                    StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);

                    // Build the name of the file we want to save.
                    string filename = Path.Combine(container.Path, "AvatarRun.xml");

                    a_save.Save(filename, typeof(PenaltyKick));

                    // The container has to be disposed for the write to be committed; an exception
                    // thrown before this point skips it.
                    container.Dispose();
                }
            }
            catch
            {
                //User probably cancelled the Storage Device selection dialog box.

            }
        }

        public void LoadData(bool a_do_not_save)
        {
            #region If player does not want to save
            // With saving declined, loading is marked finished at once so the splash screen does
            // not wait.
            if (a_do_not_save)
            {
                EvSplashScreen.PlayerSavesLoaded = true;
                return;
            }
            #endregion

            try
            {
                // The device selector cannot open while the Guide is already showing; loading is
                // then marked finished without a save.
                if (!Guide.IsVisible)
                {
                    object gamer = "GetDevice for Player One";
                    // The state object is only a label passed through to the callback; GetDevice
                    // does not read it.
                    Guide.BeginShowStorageDeviceSelector(EvEngine.DefaultPlayerIndex, new AsyncCallback(GetDevice), gamer);
                }
                else
                {
                    EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            catch
            {
                EvSplashScreen.PlayerSavesLoaded = true;
            }
        }

        /// Called when the guide code returns.
        public void GetDevice(IAsyncResult result)
        {
            try
            {
                // Runs on the Guide's callback, not the game thread; every exit path below sets
                // PlayerSavesLoaded so the splash screen can move on.
                EvEngine.StorageDevice = Guide.EndShowStorageDeviceSelector(result);

                if (EvEngine.StorageDevice != null)
                {
                    //A StorageDevice was selected and is ready for use.


                    if (EvEngine.StorageDevice.IsConnected && Gamer.SignedInGamers.Count > 0)
                    {
                        StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);
                        // Check to see whether the save exists.
                        string filename = Path.Combine(container.Path, "AvatarRun.xml");


                        // A saved file replaces the shared static object outright; this instance's
                        // own records are then no longer the ones in use.
                        if (File.Exists(filename))
                        {
                            // 3: Load the data from the file that was saved.
                            AvatarPenaltyKick.m_saves = (PenaltyKick)Calvovio.EvSettings.EvSettings.Load(filename, typeof(PenaltyKick));

                        }
                        else
                        {
                            // No file yet: this instance, which LoadData made the shared object,
                            // keeps or restores the defaults.
                            m_event_records[0] = 09.58f;
                            m_event_records[1] = 19.19f;
                            m_event_records[2] = 43.18f;

                            EvSplashScreen.PlayerSavesLoaded = true;
                        }

                        container.Dispose();

                        // Set whether or not the file existed.
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                    else
                    {
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }
                else
                {
                    // A null device means the player cancelled the selector; the game goes on with
                    // defaults and no device, so SaveData later writes nothing.
                    m_event_records[0] = 09.58f;
                    m_event_records[1] = 19.19f;
                    m_event_records[2] = 43.18f;

                    EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            catch (System.Exception)
            {
                EvSplashScreen.PlayerSavesLoaded = true;
            }
        }
    }
}
