#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGraphics;
using Calvovio.EvEngine3D;
using Calvovio.EvGame;
using Calvovio.EvDebug;
using Calvovio.EvInput;
using Calvovio.EvNet.EvSessions;
using SummerGames.GameScreen;
#endregion

namespace SummerGames
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class SummerGames : Microsoft.Xna.Framework.Game
    {

        EvEngine m_engine;

        #region Variable persos
        public static SummerGamesSave m_saves;
        #endregion


        public SummerGames()
        {
            EvEngine.GameTitle = "Avatar Run";

            Content.RootDirectory = "Content";
            // Create the game m_engine
            m_engine = new EvEngine(this);
            // Registered at construction because the engine may call LoadData before any engine
            // reference exists here.
            EvEngine.m_load_player_data_delagate = new EvEngine.EvLoadPlayerDataDelegate(LoadData);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Display main menu
            m_engine.AddPendingScreen(new MainMenuScreen("",m_engine));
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
            // Save data
            SaveDatas();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }

        /// <summary>
        ///  Load user data when the player profile changes
        ///  /!\ the function is called in the m_engine constructor : Engine reference is not accessible
        /// </summary>
        public static void LoadData(bool a_do_not_save)
        {
            // A fresh save object replaces the old one on every profile change, so no data carries
            // over between profiles.
            m_saves = new SummerGamesSave();

            // Its argument is passed through unchanged to the save object.
            m_saves.LoadData(a_do_not_save);
        }

        public static void SaveDatas()
        {
            // Nothing is written in trial mode; progress kept in m_saves is lost when the game
            // closes.
            if(!Guide.IsTrialMode)
            {
                // Saves the shared static instance, so whichever profile last loaded gets the
                // data.
                SummerGamesSave.SaveData(SummerGames.m_saves);
            }
        }


    }
}
