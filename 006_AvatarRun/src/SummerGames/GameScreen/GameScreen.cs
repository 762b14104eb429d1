/*
 * Runs one dash race as a screen and, in championship mode, chains the 100, 200 and 400 races.
 * LoadContent picks the event class from the distance, Update and Draw forward to it, and
 * UnloadContent disposes it. Exit is the way out of a race. In single-race mode it saves and
 * returns to the main menu. In championship mode it tallies medals, saves, and loads a new
 * GameScreen for the next distance with the same player config array, so medal counts carry over.
 * After the 400 race, Exit must be called twice: once to show the medals and once to leave.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Calvovio;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.Ev2DItems;
using Calvovio.EvGame;
using Calvovio.EvAudio;
using Calvovio.EvGameState.EvGameScreens;
using EvSharedStruct;
using SummerGames.Game;
using Calvovio.EvInput;
using Calvovio.EvGameState;
using SummerGames.GameScreen;
#endregion

namespace SummerGames.GameScreen
{
    class GameScreen : EvGameScreen
    {
        #region vars

        /// <summary>
        /// Holds the current race whatever its distance, since the 200 and 400 events derive from
        /// Dash100Event.
        /// </summary>
        private Dash100Event m_dash_100_event;
        private PlayerSelectionScreen.PlayerConfig[] m_player_config_array;

        // Dash distance
        private float m_distance_to_run;

        // Championship mode
        private bool m_championship_mode;

        // medals mode
        private bool m_display_medals;
        #endregion

        #region getter/setter
        public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
        {
            get { return m_player_config_array; }
        }
        #endregion


        // Constructor
        // a_championship is used when looping the same screen for different distance
        public GameScreen(EvEngine an_engine, PlayerSelectionScreen.PlayerConfig[] a_player_config_array, float a_distance_to_run, bool a_championship)
        {
            m_engine = an_engine;
            m_player_config_array = a_player_config_array;
            m_distance_to_run = a_distance_to_run;
            this.TransitionOnTime = TimeSpan.FromSeconds(0.0);
            m_championship_mode = a_championship;
        }

        #region Draw
        public override void Draw(GameTime a_game_time)
        {
            m_engine.ClearScreen(Color.Black);

            if(!m_display_medals)
            {
                m_dash_100_event.Draw(a_game_time);
            }

            base.Draw(a_game_time);
        }
        #endregion

        public override void Initialize()
        {
            // Avatars are registered before base.Initialize, and only for championship races other
            // than the 100, which starts the chain.
            if(m_championship_mode)
            {
                // Add avatar so avatar don't have to be loaded everytime
                if (m_distance_to_run != 100f)
                {
                    for (int i = 0; i < m_player_config_array.Length; ++i)
                    {
                        m_engine.AddExisitingAvatar(m_player_config_array[i].Avatar);
                    }
                }
            }

            
            base.Initialize();
        }

        #region Load and Unload
        public override void LoadContent()
        {
            // The manager and the event are created once and reused on later calls, but the
            // event's Initialize runs every time.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }

            if (m_dash_100_event == null)
            {
                // Create event
                if (m_distance_to_run == 100f)
                {
                    m_dash_100_event = new Dash100Event(m_engine, m_content, this, 100f);
                }
                else if (m_distance_to_run == 200f)
                {
                    m_dash_100_event = new Dash200Event(m_engine, m_content, this);
                }
                else if (m_distance_to_run == 400f)
                {
                    m_dash_100_event = new Dash400Event(m_engine, m_content, this);
                }
            }

            m_dash_100_event.Initialize();   

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // The event is disposed before the content manager it was built with is unloaded.
            m_dash_100_event.Dispose();

            if (m_content != null)
            {
                m_content.Unload();
            }

            base.UnloadContent();
        }
        #endregion

        #region Update
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // The race advances only while this screen has focus and is not covered, so an overlay
            // pauses it. base.Update still runs every frame.
            if (!an_other_screen_has_focus && !a_covered_by_another_screen)
            {

                m_dash_100_event.Update(a_game_time);


            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

        }
        #endregion



        internal void Exit()
        {
            // Player configs are disposed only on this path; the championship path hands them to
            // the next GameScreen instead.
            if(!m_championship_mode)
            {
                SummerGames.SaveDatas();

                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;
                m_engine.SoundManager.StopGameMusic();
                ScreenManager.StartFadeTransitionScreen(1.0f);
                EvLoadingScreen.Load(m_engine, ScreenManager, true, new MainMenuScreen("", m_engine));
                m_engine.GetHighScoreComponent().Enabled = true;

                for (int i = 0; i < m_player_config_array.Length; ++i)
                {
                    m_player_config_array[i].Dispose();
                }
            }
            else
            {
                // Skips the tally on the second Exit of the 400 race, when medals are already on
                // show, so that race's medals are counted only once.
                if (!(m_distance_to_run == 400f && m_dash_100_event.IsDisplayingMedals))
                {
                    ComputeMedals();
                }

                SummerGames.SaveDatas();

                // Go to next distance
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NO_SPLIT;
                m_engine.SoundManager.StopGameMusic();
                // Distance to run is the last distance run so we compare it to keywords
                if (m_distance_to_run == 100f)
                {
                    m_distance_to_run = 200f;
                    EvLoadingScreen.Load(m_engine, ScreenManager, true, new GameScreen(m_engine, m_player_config_array, m_distance_to_run, true));
                }
                else if(m_distance_to_run == 200f)
                {
                    m_distance_to_run = 400f;
                    EvLoadingScreen.Load(m_engine, ScreenManager, true, new GameScreen(m_engine, m_player_config_array, m_distance_to_run, true));
                }
                else if (m_distance_to_run == 400f)
                {
                    // The first call after the 400 race shows the medals and stays on this screen.
                    // The next call clears championship mode and re-enters Exit to take the
                    // single-race path, which saves again and returns to the main menu.
                    if(!m_dash_100_event.IsDisplayingMedals)
                    {
                        // Display medals
                        m_dash_100_event.DisplayMedals(m_player_config_array);
                    }
                    else
                    {
                        m_championship_mode = false;
                        this.Exit();
                    }
                }


            }
        }

        /// <summary>
        /// Adds one medal per player from the event's rank: 0 gives gold, 1 silver and 2 bronze,
        /// and any other rank adds nothing. Config i is queried as PlayerIndex i, so the array
        /// order must match player indices.
        /// </summary>
        private void ComputeMedals()
        {
            for(int i = 0;i < m_player_config_array.Length;++i)
            {
                int player_rank = m_dash_100_event.GetMedalsForPlayer((PlayerIndex)i);


                switch (player_rank)
                {
                    case 0: ++m_player_config_array[i].m_gold_count; break;
                    case 1: ++m_player_config_array[i].m_silver_count; break;
                    case 2: ++m_player_config_array[i].m_bronze_count; break;
                }
            }
        }
    }
}
