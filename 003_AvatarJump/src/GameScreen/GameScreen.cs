/*
 * Runs one athletics event on screen and chains the events of a championship. The constructor
 * stores the player configs, the event type and the distance matching that type. LoadContent
 * creates the matching event object once and initializes it. Update and Draw forward to the event,
 * and Update does so only while the screen is focused and uncovered. Exit either returns to the
 * main menu or, in championship mode, counts medals and loads a new GameScreen for the next event.
 * The chain ends with a medal display, then a second Exit call that falls through to the menu
 * path.
 */
using System;
using Calvovio;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using AvatarJump.Game;
using AvatarJump.Game.GameObject;

namespace AvatarJump.GameScreen
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    class GameScreen : EvGameScreen
    {
        #region Fields
        /// <summary>
        /// Player setups shared by every screen of a championship. ComputeMedals raises their medal
        /// counters, and Exit disposes them when play returns to the main menu.
        /// </summary>
        private PlayerSelectionScreen.PlayerConfig[] m_player_config_array;
       
        /// <summary>
        /// La distance a parcourir pendant le 100m
        /// </summary>
        private float m_distance_to_run;

        /// <summary>
        /// The chosen event. In championship mode Exit overwrites it with the next event before
        /// building the next screen.
        /// </summary>
        private EventType m_event_type;

        /// <summary>
        /// True while a championship is running. Exit clears it after the final medal display, so
        /// its recursive call takes the main-menu path.
        /// </summary>
        private bool m_championship_mode;


        /// <summary>
        /// le current event
        /// </summary>
        private Dash100Event m_event;

        #endregion

        #region Properties
        /// <summary>
        /// Exposes the shared configs without allowing the array itself to be replaced.
        /// </summary>
        public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
        {
            get { return m_player_config_array; }
        }
        #endregion

        #region constructeur
        public GameScreen(EvEngine an_engine, 
            PlayerSelectionScreen.PlayerConfig[] a_player_config_array, 
            EventType a_type, bool a_championship)
        {
            m_engine = an_engine;
            m_player_config_array = a_player_config_array;
            m_event_type = a_type;
            // A dash event is chosen in LoadContent by the distance of its type.
            m_distance_to_run = (a_type == EventType.DASH_400) ? 400f : ((a_type == EventType.DASH_200) ? 200f : 100f);

            // A zero transition time makes the screen appear at once.
            this.TransitionOnTime = TimeSpan.FromSeconds(0);

            m_championship_mode = a_championship;
      
        }
        #endregion
        #region Draw
        /// <summary>
        /// Draws the current event.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            // The event draws after the black clear and before the base screen, so base-screen
            // content lands on top of it.
            m_engine.ClearScreen(Color.Black);

            m_event.Draw(a_game_time);

            base.Draw(a_game_time);
        }

        public override void Initialize()
        {
            //en mode championship, pour chaque événement qui suit le long jump,
            //on doit rajouter les avatars existants
            if (m_championship_mode && m_event_type != EventType.LONG_JUMP)
            {
                // For every championship event after the long jump, the avatars held in the player
                // configs are handed back to the engine before base initialization.
                for (int i = 0; i < m_player_config_array.Length; i++)
                {
                    m_engine.AddExisitingAvatar(m_player_config_array[i].Avatar);
                }
            }

            base.Initialize();
        }


        public override void LoadContent()
        {

            // The content manager is built only once, so a later load reuses it.
            if (m_content == null)
            {

                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }


            // The event is created only on the first load. Later loads run Initialize again on the
            // same object.
            if (this.m_event == null)
            {
                switch(m_event_type)
                {
                    case EventType.LONG_JUMP:
                        m_event = new LongJumpEvent(m_engine, m_content, this, EventType.LONG_JUMP); break;
                    case EventType.HIGH_JUMP:
                        m_event = new HighJumpEvent(m_engine, m_content, this, EventType.HIGH_JUMP); break;
                    case EventType.TRIPLE_JUMP:
                        m_event = new TripleJumpEvent(m_engine, m_content, this, EventType.TRIPLE_JUMP); break;
                    default:
                        {
                            // Distance is 400 for DASH_400, 200 for DASH_200 and 100 for every
                            // other type. The jump types are caught by the earlier cases, so any
                            // remaining type gets a Dash100Event carrying its own type.
                            if (m_distance_to_run == (float)(100))
                            {
                                m_event = new Dash100Event(m_engine, m_content, this, m_event_type);
                            }
                            else if (m_distance_to_run == (float)(200))
                            {
                                 m_event = new Dash200Event(m_engine, m_content, this);
                            }
                            else if (m_distance_to_run == (float)(400))
                            {
                                m_event = new Dash400Event(m_engine, m_content, this);
                            }
                            break;
                        }

                }
              
            }


            // Runs on every load, whether the event was just created or reused.
            m_event.Initialize();

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Relies on LoadContent having created the event.
            this.m_event.Dispose();

            if(this.m_content != null)
            {
                this.m_content.Unload();
            }
            
            base.UnloadContent();
        }

        #endregion
        #region Update

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime a_game_time,bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {

            // Only a focused, uncovered screen advances the event, so an overlaid pause menu
            // freezes play while the base update still runs.
            if (!an_other_screen_has_focus && !a_covered_by_another_screen)
            {
                this.m_event.Update(a_game_time);
            }


            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

      
        #endregion




        /// <summary>
        /// permet de quitter proprement l'écran de jeu
        /// </summary>
        internal void Exit()
        {
            // Outside championship mode: save, restore full screen, stop the music, and fade into
            // the main menu. It then re-enables the high-score component and releases every player
            // config.
            if (!this.m_championship_mode)
            {
                AvatarJump.SaveDatas();
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.FULLSCREEN;
                m_engine.SoundManager.StopGameMusic();

                this.ScreenManager.StartFadeTransitionScreen(1.0f);
                EvLoadingScreen.Load(m_engine, ScreenManager, true, null, new MainMenuScreen("", m_engine));

                this.Engine.GetHighScoreComponent().Enabled = true;

                for (int i = 0; i < this.m_player_config_array.Length; i++)
                {
                    this.m_player_config_array[i].Dispose();
                }
            }
            else
            {

                //on calcul les médailles
                if (!this.m_event.IsDisplayingMedals)
                {
                    // Skipped once medals are on display, so the second Exit of the final event
                    // does not count medals twice.
                    ComputeMedals();
                }

                AvatarJump.SaveDatas();
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.FULLSCREEN;
                m_engine.SoundManager.StopGameMusic();

                // Championship order is long jump, then triple jump, then high jump. Each step
                // loads a fresh championship GameScreen with the same configs and its own loading
                // background.
                switch (m_event_type)
                {

                    //long jump terminé
                    case EventType.LONG_JUMP:
                        m_event_type = EventType.TRIPLE_JUMP;
                        EvLoadingScreen.Load(m_engine, ScreenManager, true, "BGloading_t", new GameScreen(m_engine, m_player_config_array, m_event_type, true));
                        break;
                    //triple jump terminé
                    case EventType.TRIPLE_JUMP:
                        m_event_type = EventType.HIGH_JUMP;
                        EvLoadingScreen.Load(m_engine, ScreenManager, true, "BGloading_h", new GameScreen(m_engine, m_player_config_array, m_event_type, true));
                        break;
                    //high jump finit; on affiche ou lance le championnat
                    case EventType.HIGH_JUMP:
                    // High jump and any other type end the chain. The first call shows the medals;
                    // the next call turns championship mode off and re-enters Exit to go back to
                    // the menu.
                    default:

                        //affichage des médaille.
                        if (!this.m_event.IsDisplayingMedals)
                        {
                            this.m_event.DisplayMedals();
                        }
                        else
                        {


                            //si on etait en mode championship on revient au main menu
                            this.m_championship_mode = false;
                            this.Exit();

                        }

                        break;
                  
                }
            

            }
             


        }

        /// <summary>
        /// Computes the medals won by the player in the current event.
        /// </summary>
        private void ComputeMedals()
        {
            {
                // One medal lookup per configured player, adding to that player's running totals
                // kept across the championship.
                for (int j = 0; j < m_player_config_array.Length; ++j)
                {



                    // The j-th config is matched with PlayerIndex j, so config order has to follow
                    // player index order.
                    int medal = m_event.GetMedalsForPlayer((Microsoft.Xna.Framework.PlayerIndex)j);
                    // Code 0 is gold, 1 silver and 2 bronze. Code 3 and any other value add
                    // nothing. Example: a player whose lookup returns 1 gets one more silver.
                    switch (medal)
                    {
                        case 3:
                            break;
                        case 0:
                            ++m_player_config_array[j].m_gold_count;
                            break;
                        case 1:
                            ++m_player_config_array[j].m_silver_count;
                            break;
                        case 2:
                            ++m_player_config_array[j].m_bronze_count;
                            break;
                    }


                }
            }
        }
    }
}
