/*
 * Hosts one track-and-field event on screen. LoadContent builds the event matching the chosen
 * type, and Update and Draw forward to it, with updates paused while another screen has focus or
 * covers it. Exit either returns to the main menu or, in championship mode, counts medals into the
 * shared player configs and loads the next event. Jumps go long, triple, then high; hurdles go 110
 * m, then 400 m. The last event of each series shows the medal screen, and a second Exit from
 * there goes back to the menu.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Calvovio.EvGameEntity;
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvInput;
using Calvovio.EvGameEntity.EvAvatar;
using EvSharedStruct;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using AvatarHurdle.Game;
using AvatarHurdle.Game.GameObject;

namespace AvatarHurdle.GameScreen
{
    class GameScreen : EvGameScreen
    {
        private Dash100Event m_event;
        private PlayerSelectionScreen.PlayerConfig[] m_player_config_array;

        /// <summary>
        /// Returns the same array the screen was built with, so changes to it are visible to the
        /// next chained screen.
        /// </summary>
        public PlayerSelectionScreen.PlayerConfig[] PlayerConfigArray
        {
            get { return m_player_config_array; }
        }

        private bool m_championship_mode;
        private EventType m_event_type;

        public GameScreen(EvEngine an_engine, PlayerSelectionScreen.PlayerConfig[] a_player_config_array, EventType a_type, bool a_championship)
        {
            m_engine = an_engine;
            m_player_config_array = a_player_config_array;
            m_event_type = a_type;
            // Zero transition time makes the screen appear without fading in.
            TransitionOnTime = TimeSpan.FromSeconds(0f);
            m_championship_mode = a_championship;
        }

        public override void  Draw(GameTime a_game_time)
        {
            m_engine.ClearScreen(Color.Black);
            m_event.Draw(a_game_time);
            // The base draw comes after the event, so anything it draws lies on top of the scene.
            base.Draw(a_game_time);
        }

        public override void Initialize()
        {
            // Championship screens re-register the players' existing avatars, except for 110 m
            // hurdles.
            if (m_championship_mode && m_event_type != EventType.HURDLE_110)
            {
                for (int i = 0; i < m_player_config_array.Length; i++)
                    m_engine.AddExisitingAvatar(m_player_config_array[i].Avatar);
            }
            base.Initialize();
        }

        public override void LoadContent()
        {
            // The content manager and event are created only once, but the event's Initialize runs
            // on every LoadContent.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }
            if (m_event == null)
            {
                switch (m_event_type)
                {
                    case EventType.LONG_JUMP:
                        m_event = new LongJumpEvent(m_engine, m_content, this, m_event_type);
                        break;
                    case EventType.HIGH_JUMP:
                        m_event = new HighJumpEvent(m_engine, m_content, this, m_event_type);
                        break;
                    case EventType.TRIPLE_JUMP:
                        m_event = new TripleJumpEvent(m_engine, m_content, this, m_event_type);
                        break;
                    case EventType.HURDLE_110:
                        m_event = new Hurdle110Event(m_engine, m_content, this, m_event_type);
                        break;
                    case EventType.HURDLE_400:
                        m_event = new Hurdle400Event(m_engine, m_content, this, m_event_type);
                        break;
                    default:
                        throw new ArgumentException("UNKNOWN GAME TYPE");
                }
            }
            m_event.Initialize();
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            m_event.Dispose();
            if (m_content != null)
            {
                m_content.Unload();
            }
            base.UnloadContent();
        }

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // The event is frozen while another screen has focus or covers this one; the base
            // update still runs.
            if (!an_other_screen_has_focus && !a_covered_by_another_screen)
            {
                m_event.Update(a_game_time);
            }
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        /// <summary>
		/// Exit game  and return to main menu
		/// </summary>
		internal void Exit()
        {
            // Leaving a single event saves, stops music, loads the main menu and disposes the
            // player configs, which ends their use.
            if (m_championship_mode == false)
            {
                AvatarHurdle.SaveDatas();
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.EV_SPLIT_SCREEN_MODE_NONE;
                m_engine.SoundManager.StopGameMusic();
                ScreenManager.StartFadeTransitionScreen(1.0f);
                EvLoadingScreen.Load(m_engine, ScreenManager, true, null, new MainMenuScreen("", m_engine));
                m_engine.GetHighScoreComponent().Enabled = true;
                for (int i = 0; i < m_player_config_array.Length; i++)
                    m_player_config_array[i].Dispose();
            }
            else
            {
                // Medals are added before saving, so each event's medals are saved once. Note that
                // Exit skips ComputeMedals when called from the medal screen.
                if (!m_event.IsDisplayingMedals)
                    ComputeMedals();
                AvatarHurdle.SaveDatas();
                m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.EV_SPLIT_SCREEN_MODE_NONE;
                m_engine.SoundManager.StopGameMusic();

                // Each case builds a fresh GameScreen with the same player configs, so medal
                // counts carry into the next event.
                switch (m_event_type)
                {
                    case EventType.LONG_JUMP:
                        m_event_type = EventType.TRIPLE_JUMP;
                        EvLoadingScreen.Load(m_engine, ScreenManager, true, "BGloading_t", new GameScreen(m_engine, m_player_config_array, m_event_type, true));
                        break;
                    case EventType.TRIPLE_JUMP:
                        m_event_type = EventType.HIGH_JUMP;
                        EvLoadingScreen.Load(m_engine, ScreenManager, true, "BGloading_h", new GameScreen(m_engine, m_player_config_array, m_event_type, true));
                        break;
                    case EventType.HIGH_JUMP:
                    case EventType.HURDLE_400:
                        // The first Exit in a final event only opens the medal screen. The second
                        // clears championship mode and re-enters Exit, taking the single-event
                        // path to the main menu and saving once more.
                        if (!m_event.IsDisplayingMedals)
                        {
                            m_event.DisplayMedals();
                        }
                        else
                        {
                            m_championship_mode = false;
                            Exit();
                        }
                        break;
                    case EventType.HURDLE_110:
                        m_event_type = EventType.HURDLE_400;
                        EvLoadingScreen.Load(m_engine, ScreenManager, true, null, new GameScreen(m_engine, m_player_config_array, m_event_type, true));
                        break;
                }
            }
        }


        private void ComputeMedals()
        {

            // Player config i is looked up as PlayerIndex i; ranks 0, 1 and 2 add gold, silver and
            // bronze, and any other rank adds nothing.
            for (int i = 0; i < m_player_config_array.Length; i++)
            {
                int l_rank = m_event.GetMedalsForPlayer((PlayerIndex)i);
                switch (l_rank)
                {
                    // rank en base 0
                    case 0:
                        ++m_player_config_array[i].m_gold_count;
                        break;
                    case 1:
                        ++m_player_config_array[i].m_silver_count;
                        break;
                    case 2:
                        ++m_player_config_array[i].m_bronze_count;
                        break;
                }
            }
        }
    }
}
