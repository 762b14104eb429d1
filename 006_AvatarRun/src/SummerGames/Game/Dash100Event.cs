using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using EvSharedStruct;

using Calvovio;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Calvovio.EvCameras;
using Calvovio.EvHelpers;
using Calvovio.EvDebug;
using Calvovio.EvInput;

using SummerGames.GameScreen;
using SummerGames.Game.GameObject;

namespace SummerGames.Game
{
    /// <summary>
    /// Runs one sprint through an FSM: countdown start, race, then podium. A bad start loops back
    /// through the bad start state to the countdown, and the championship medal table is entered
    /// only through DisplayMedals.
    /// </summary>
    class Dash100Event : DrawableGameComponent, IEvFSMObject
    {
        /// <summary>
        /// The maximum number of players who can run these events.
        /// </summary>
        public const int MAX_PLAYERS_COUNT = 4;

        #region Consts and variables definition

        private const string STADIUM_FILE_NAME = "Dash100Event";
        private static readonly string BAD_START_ICON_FILE_NAME = "foul";
        /// <summary>
        /// The quadrants are in runner slot order 0 to 3, matching the four-way split.
        /// </summary>
        private static readonly Rectangle[] BAD_START_ICON_RECTANGLE = { new Rectangle(480, 90, 64, 64),
                                                                       new Rectangle(1120, 90, 64, 64),
                                                                       new Rectangle(480, 450, 64, 64),
                                                                       new Rectangle(1120, 450, 64, 64) };
        private static readonly Rectangle ONE_PLAYER_BAD_START_ICON_RECTANGLE = new Rectangle(200, 90, 128, 128);
        private static readonly Rectangle[] TWO_PLAYERS_BAD_START_ICON_RECTANGLE = { new Rectangle(280, 90, 64, 64),
                                                                       new Rectangle(280, 450, 64, 64) };
        private static readonly string DISQUALIFIED_ICON_FILE_NAME = "disqualified";
        private static readonly Rectangle[] DISQUALIFIED_ICON_RECTANGLE = { new Rectangle(210, 70, 256, 256),
                                                                       new Rectangle(850, 70, 256, 256),
                                                                       new Rectangle(210, 410, 256, 256),
                                                                       new Rectangle(850, 410, 256, 256) };
        private static readonly Rectangle ONE_PLAYER_DISQUALIFIED_ICON_RECTANGLE = new Rectangle(150, 90, 512, 512);
        private static readonly Rectangle[] TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE = { new Rectangle(210, 70, 256, 256),
                                                                       new Rectangle(210, 410, 256, 256) };

        private static readonly string CHRONO_BG_FILE_NAME = "chronoBack";
        private static readonly Rectangle ONE_PLAYER_CHRONO_BG_RECTANGLE = new Rectangle(670, 86, 378, 72);
        private readonly Vector2 ONE_PLAYER_CHRONOMETER_POSITION = new Vector2(700, 90);
        private static readonly Rectangle CHRONO_BG_RECTANGLE = new Rectangle(451, 324, 378, 72);
        private readonly Vector2 CHRONOMETER_POSITION = new Vector2(480, 326);

        private static readonly string BLACKBG_FILE_NAME = "blackBG";
        private static readonly Rectangle BLACKBG_RECTANGLE = new Rectangle(120, 325, 1040, 265);
        private static readonly Rectangle CHAMPIONSHIP_BLACKBG_RECTANGLE = new Rectangle(120, 290, 1040, 265);

        private static readonly string[] MEDALS_ARRAY_FILE_NAMES = { "medalGold", "medalSilver", "medalBronze" };
        private static readonly Rectangle[] MEDALS_ARRAY_RECTANGLE = { new Rectangle(160, 345, 55, 55),
                                                                       new Rectangle(160, 400, 55, 55),
                                                                       new Rectangle(160, 455, 55, 55) };
        private static readonly Rectangle[] CHAMPIONSHIP_MEDALS_ARRAY_RECTANGLE = { new Rectangle(245, 290, 55, 55),
                                                                       new Rectangle(295, 290, 55, 55),
                                                                       new Rectangle(345, 290, 55, 55) };
        private static readonly Rectangle[] FLAG_ARRAY_RECTANGLE = { new Rectangle(240, 350, 64, 52), 
                                                                       new Rectangle(240, 405, 64, 52),
                                                                       new Rectangle(240, 460, 64, 52),
                                                                       new Rectangle(240, 515, 64, 52) };
        private static readonly Rectangle[] CHAMPIONSHIP_FLAG_ARRAY_RECTANGLE = { new Rectangle(160, 350, 64, 52), 
                                                                       new Rectangle(160, 405, 64, 52),
                                                                       new Rectangle(160, 460, 64, 52),
                                                                       new Rectangle(160, 515, 64, 52) };

        private static readonly Vector2 ONE_PLAYER_WORLD_RECORD_POSITION = new Vector2(750, 60);
        private static readonly Vector2 WORLD_RECORD_POSITION = new Vector2(527, 296);
        private static readonly float WORLD_RECORD_FONT_SIZE = 0.5f;
        private static readonly Vector2 START_TO_CONTINUE_TEXT_POSITION = new Vector2(340, 615);

        private static readonly Vector2 NEW_WORLD_RECORD_TEXT_POSITION = new Vector2(575, 50);

        private readonly Vector2 PODIUM_TIME_DISPLAY_POSITION = new Vector2(340, 345);

        // The countdown length before the race start.
        private const float COUNTDOWN_LENGTH = 5.0f;

        private readonly Color FINAL_TIMES_COLOR = Color.Yellow;
        private const float FINAL_TIMES_SIZE = 0.7f;
        private const float FINAL_TIMES_INTERLIGN = 55;
        /// <summary>
        /// Ten entries, one per country value loaded in Initialize.
        /// </summary>
        EvTexture[] m_flags_array = new EvTexture[10];

        private const float TIME_TO_WAIT_AFTER_A_BAD_START = 5.0f;

        private const float CHRONOMETER_FONT_SIZE = 1.0f;

        private readonly Vector3 CAMERA_PODIUM_OFFSET = new Vector3(-0.35f, 1.25f, 5.3f);
        private readonly Vector3 CAMERA_PODIUM_TARGET_OFFSET = new Vector3(0f, 0f, -0.0f);
        private readonly Vector3 CAMERA_PODIUM_TARGET_POSITION = new Vector3(22.5f, 0.35f, -7.0f);

        private readonly Vector2 CHAMPION_SHIP_PODIUM_TEXT_POSITION = new Vector2(255, 345);

        private readonly Color CHRONOMETER_COLOR = Color.Gainsboro;

        // The distance each runner run during this event.
        private float m_distance_to_run;
        protected string m_event_name;
        // The Finite States Machine that represents this route.
        private EvFSMTemplate<Dash100Event> m_FSM;
        // The state of the level event.
        private EvStateTemplate<Dash100Event> m_start_event_state;
        // The state of the race event.
        private EvStateTemplate<Dash100Event> m_race_event_state;
        // The state of the podium event.
        private EvStateTemplate<Dash100Event> m_podium_race_state;
        // The state of the bad start event.
        private EvStateTemplate<Dash100Event> m_bad_start_state;
        // The state of the display medals event.
        private EvStateTemplate<Dash100Event> m_display_medals_state;
        // The contents the content manager.
        private ContentManager m_content_manager;
        // The bad start icons.
        private EvTexture m_bad_start_icon;
        private EvTexture m_blackbg;
        private EvTexture m_chrono_bg;
        // The disqualified icons.
        private EvTexture m_disqualifed_icon;
        // The medals array icons.
        private EvTexture[] m_medals_array;
        
        // The array of runners who will run the event.
        private Dash100mRunner[] m_runners = new Dash100mRunner[Dash100Event.MAX_PLAYERS_COUNT];
        /// <summary>
        /// Filled only by RankPlayers; before the first ranking its entries are null.
        /// </summary>
        private Dash100mRunner[] m_ranked_runners = new Dash100mRunner[Dash100Event.MAX_PLAYERS_COUNT];
        private PlayerSelectionScreen.PlayerConfig[] m_podium_medals = new PlayerSelectionScreen.PlayerConfig[Dash100Event.MAX_PLAYERS_COUNT];

        private bool m_new_world_record = false;
        // The engine running this component.
        private EvEngine m_engine;
        // The current time.
        private TimeSpan m_chronometer;
        // True when the chronometer was started on the green light.
        private bool m_chronometer_started;
        // The elapsed time from the start of the countdown.
        private TimeSpan m_countdown;
        // The game screen which create this component.
        private GameScreen.GameScreen m_game_screen;
        // Time elapsed since the beginning of the bad start event state.
        private float m_time_elapsed_since_bad_start;

        /// <summary>
        /// Counted once in the constructor; the split layouts and icon placement all depend on it.
        /// </summary>
        private int m_human_players_count;
        private bool m_paused = false;

        #endregion Consts and variables definition

        #region Construstor
        /// <summary>
        /// Initializes a new instance of the <see cref="Dash100Event"/> class.
        /// </summary>
        /// <param name="a_engine">A engine.</param>
        /// <param name="a_content_manager">A content manager.</param>
        /// <param name="a_game_screen">A game screen.</param>
        /// <param name="a_distance_to_run">The distance to run.</param>
        public Dash100Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen, float a_distance_to_run)
            : base(a_engine.Game)
        {
            // High scores are filed under this name whatever distance is passed in.
            m_event_name = HighScoreScreen.RACES_NAMES[0];

            EvGamePadsManager.StopAllVibrations();

            m_distance_to_run = a_distance_to_run;

            // Create the FSM object that contain the flow of the event.
            m_FSM = new EvFSMTemplate<Dash100Event>(this);

            m_start_event_state = new EvStateTemplate<Dash100Event>();
            m_start_event_state.Set(this, BeginStartEventState, StartEventState, EndStartEventState);

            m_race_event_state = new EvStateTemplate<Dash100Event>();
            m_race_event_state.Set(this, BeginRaceEventState, RaceEventState, EndRaceEventState);

            m_podium_race_state = new EvStateTemplate<Dash100Event>();
            m_podium_race_state.Set(this, BeginPodiumEventState, PodiumEventState, EndPodiumEventState);

            m_display_medals_state = new EvStateTemplate<Dash100Event>();
            m_display_medals_state.Set(this, BeginDisplayMedalsState, DisplayMedalsState, EndDisplayMedalsState);

            m_bad_start_state = new EvStateTemplate<Dash100Event>();
            m_bad_start_state.Set(this, BeginBadStartEventState, BadStartEventState, EndBadStartEventState);

            m_game_screen = a_game_screen;

            m_content_manager = a_content_manager;

            m_engine = a_engine;

            // Create the stadium world.
            m_engine.CreateWorld(Dash100Event.STADIUM_FILE_NAME, a_content_manager);

            m_countdown = TimeSpan.FromSeconds(Dash100Event.COUNTDOWN_LENGTH);

            // Create the runners objects.
            m_human_players_count = 0;
            for (int i = 0; i < m_runners.Length; ++i)
            {
                // One runner is built for each of the MAX_PLAYERS_COUNT slots, and the slot index
                // doubles as the starting block ID. PlayerConfigArray must therefore hold at least
                // that many entries.
                m_runners[i] = new PlayerRunner(m_engine, this, (EvStartingBlockSettings.EvStartingEntityBlockID)i,
                                                m_game_screen.PlayerConfigArray[i].Avatar,
                                                m_game_screen.PlayerConfigArray[i].IsHuman,
                                                m_game_screen.PlayerConfigArray[i].NickName,
                                                m_game_screen.PlayerConfigArray[i].Country,
                                                a_distance_to_run);

                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                    ++m_human_players_count;
            }

            // The split mode follows the human count. The default branch covers 0, 3 and 4 humans
            // and uses four viewports.
            switch (m_human_players_count) {
                case 1:
                    m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NON_SPLIT_SCREEN;
                    m_engine.DrawSplitBackground = false;
                    break;
                case 2:
                    m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.HORIZONTAL_SPLIT_SCREEN;
                    m_engine.DrawSplitBackground = true;
                    break;
                default:
                    m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.FULL_SPLIT_SCREEN;
                    m_engine.DrawSplitBackground = true;
                    break;
            }
        }
        #endregion Construstor

        #region Properties
        /// <summary>
        /// Gets the content manager
        /// </summary>
        /// <value>The content manager.</value>
        public ContentManager ContentManager
        {
            get
            {
                return m_content_manager;
            }
        }

        /// <summary>
        /// Gets the chronometer.
        /// </summary>
        /// <value>The chronometer.</value>
        public TimeSpan Chronometer
        {
            get
            {
                return m_chronometer;
            }
        }
        /// <summary>
        /// Determines whether this instance is started.
        /// </summary>
        /// <returns><c>true</c> if this instance is started; otherwise, <c>false</c>.</returns>
        public bool Started
        {
            get
            {
                return m_chronometer_started;
            }
        }

        public int HumanPlayersCount
        {
            get
            {
                return m_human_players_count;
            }
        }

        /// <summary>
        /// Determines whether this instance is in bad start state.
        /// </summary>
        /// <returns><c>true</c> if this instance is in bad start state; otherwise, <c>false</c>.</returns>
        public bool IsBadStartState
        {
            get
            {
                return m_FSM.IsState(m_bad_start_state);
            }
        }

        /// <summary>
        /// Sets a value indicating whether this <see cref="Dash100Event"/> has a new world record.
        /// </summary>
        /// <value><c>true</c> if new world record; otherwise, <c>false</c>.</value>
        public bool NewWorldRecord
        {
            set {
                m_new_world_record = value;
            }
        }

        #endregion Properties

        #region Debug mode methods

        /// <summary>
        /// Adds the debug command.
        /// </summary>
        [Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            EvDebugCommand.AddCommand("EndRace", EndRaceCmd, "Ends the actual race");
        }

        /// <summary>
        /// Deletes the debug commands.
        /// </summary>
        private void DeleteDebugCmds()
        {
            // Not marked Conditional, so this runs in every build, unlike AddDebugCmd.
            EvDebugCommand.DelCommand("EndRace");
        }

        /// <summary>
        /// End Race command method.
        /// </summary>
        /// <param name="a_parameters_array">The command parameters.</param>
        private void EndRaceCmd(string[] a_parameters_array)
        {
            int parameters_count = a_parameters_array.Length;

            // Accepted only with exactly one entry in the parameter array; anything else prints
            // the usage line.
            if(parameters_count == 1)
            {
                // Jumping to the podium ranks the runners with whatever final times they hold at
                // that moment.
                m_FSM.GoToState(m_podium_race_state);
            } else {
                EvDebugCommand.Print("Ends the actual race. Usage: EndRace ");
            }
            
        }
        #endregion Debug mode methods
        
        #region DrawableGameComponent methods
        /// <summary>
        /// Draw the game component
        /// </summary>
        /// <param name="gameTime">Game time</param>
        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < m_runners.Length; ++i)
            {
                m_runners[i].Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Initializes the contents.
        /// </summary>
        public override void Initialize()
        {
            m_chrono_bg = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, CHRONO_BG_FILE_NAME), m_game_screen.ScreenManager);
            m_blackbg = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, BLACKBG_FILE_NAME), m_game_screen.ScreenManager);

            m_bad_start_icon = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, BAD_START_ICON_FILE_NAME), m_game_screen.ScreenManager);
            m_disqualifed_icon = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, DISQUALIFIED_ICON_FILE_NAME), m_game_screen.ScreenManager);

            m_medals_array = new EvTexture[3];
            for (int i = 0; i < m_medals_array.Length; ++i)
            {
                m_medals_array[i] = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, MEDALS_ARRAY_FILE_NAMES[i]), m_game_screen.ScreenManager);
            }

            for (int i = 0; i < m_flags_array.Length; ++i)
            {
                // Flag i is loaded from the enum name of country i, so the file names and the
                // draw-time index stay in step for values 0 to 9.
                m_flags_array[i] = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, "flags\\flag_" + (PlayerSelectionScreen.PlayerCountry)i), m_game_screen.ScreenManager);
            }

            // DrawableGameComponent.Initialize calls LoadContent, so every EvTexture must be
            // constructed above this line; the runners are initialized only after the shared
            // content has loaded.
            base.Initialize();

            for (int i = 0; i < m_runners.Length; ++i)
            {
                m_runners[i].Initialize();
            }
        }

        /// <summary>
        /// Loads the contents.
        /// </summary>
        protected override void LoadContent()
        {
            // Load the general elements for all events.
            m_engine.LoadWorld();

            for (int i = 0; i < Dash100mRunner.ANIMATIONS_NAME.Length; ++i)
            {
                m_engine.LoadAnimation(Dash100mRunner.ANIMATIONS_NAME[i], m_content_manager);
            }

            m_chrono_bg.Load(m_content_manager);
            m_blackbg.Load(m_content_manager);

            m_bad_start_icon.Load(m_content_manager);
            m_disqualifed_icon.Load(m_content_manager);

            for (int i = 0; i < m_medals_array.Length; ++i)
            {
                m_medals_array[i].Load(m_content_manager);
            }

            for (int i = 0; i < m_flags_array.Length; ++i)
            {
                m_flags_array[i].Load(m_content_manager);
            }

            // The base content must be loaded after the specific events contents.
            base.LoadContent();
        }

        /// <summary>
        /// Unloads the contents.
        /// </summary>
        protected override void UnloadContent()
        {
            // Unloading clears the shared world and animations, drops the debug command and
            // disposes every runner.
            m_engine.ResetGameWorld();
            m_engine.ClearAnimationsDictionary();

            DeleteDebugCmds();

            for (int i = 0; i < m_runners.Length; ++i)
            {
                m_runners[i].Dispose();
            }

            base.UnloadContent();
        }

        private void RankPlayers()
        {
            // Ranks a copy so that m_runners keeps its slot order for drawing and input. The order
            // comes from the runners' own comparison. Index 0 is taken as the winner by
            // PlayNationalAnthem and GetMedalsForPlayer.
            m_runners.CopyTo(m_ranked_runners, 0);

            Array.Sort(m_ranked_runners);

            for (int i = 0; i < m_ranked_runners.Length; ++i)
            {
                m_ranked_runners[i].SetPodiumPosition(i);

                // Only humans who did not wipe out get a high score entry.
                if (m_ranked_runners[i].IsHuman && !m_ranked_runners[i].Wipeout)
                {
                    m_game_screen.Engine.GetHighScoreComponent().SetNewScore(m_ranked_runners[i].PlayerIndex,
                                                                             m_ranked_runners[i].FinalTime,
                                                                             m_event_name, "");
                }
            }
        }

        /// <summary>
        /// Updates the component.
        /// </summary>
        /// <param name="gameTime">The gameTime object.</param>
        public override void Update(GameTime gameTime)
        {
            // While paused, neither the FSM nor the runners are updated, so the countdown, the
            // chronometer and the bad start timer all freeze. Only Resume clears this flag.
            if (!m_paused)
            {
                // Requested on every unpaused frame.
                m_engine.SoundManager.PlayGameMusic("crowd_ambiance");

                m_FSM.Update(gameTime);

                // The best distance comes from human runners only. It stays 0 when there are no
                // humans or none has moved, and every runner, AI included, receives it.
                float best_distance_run = 0;
                for (int i = 0; i < m_runners.Length; ++i)
                {
                    if (m_runners[i].IsHuman && (best_distance_run < m_runners[i].DistanceRun))
                    {
                        best_distance_run = m_runners[i].DistanceRun;
                    }
                }

                for (int i = 0; i < m_runners.Length; ++i)
                {
                    m_runners[i].BestRunnerEventDistanceRun = best_distance_run;
                    m_runners[i].Update(gameTime);
                }
            }

            base.Update(gameTime);
        }

        #endregion DrawableGameComponent methods

        #region Event methods
        private void DisplayDisqualifiedIcons()
        {
            //display the disqualified icons
            for (int i = 0; i < m_runners.Length; ++i)
            {
                // The disqualified icon is shown only for a runner who made a bad start and was
                // wiped out.
                if (m_runners[i].HasDoneBadStart && m_runners[i].Wipeout)
                {
                    // With one human, a single large icon is drawn. With two, the default player's
                    // slot takes the top half and any other slot the bottom. Otherwise slot i
                    // picks its quadrant.
                    if (m_human_players_count == 1)
                    {
                        m_disqualifed_icon.RenderOnScreen(ONE_PLAYER_DISQUALIFIED_ICON_RECTANGLE);
                    }
                    else if (m_human_players_count == 2)
                    {
                        if (i == (int)EvEngine.DefaultPlayerIndex)
                        {
                            m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[0]);
                        }
                        else
                        {
                            m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[1]);
                        }
                    }
                    else
                    {
                        m_disqualifed_icon.RenderOnScreen(DISQUALIFIED_ICON_RECTANGLE[i]);
                    }
                }
            }
        }

        private void DisplayBadStartIcons()
        {
            //display the bad start icons
            for (int i = 0; i < m_runners.Length; ++i)
            {
                // During the countdown, a runner with a bad start gets the foul icon, unless
                // already wiped out, in which case the disqualified icon replaces it.
                if (m_runners[i].HasDoneBadStart)
                {
                    if (!m_runners[i].Wipeout)
                    {
                        if (m_human_players_count == 1) {
                            m_bad_start_icon.RenderOnScreen(ONE_PLAYER_BAD_START_ICON_RECTANGLE);
                        } else if (m_human_players_count == 2) {
                            if (i == (int)EvEngine.DefaultPlayerIndex) {
                                m_bad_start_icon.RenderOnScreen(TWO_PLAYERS_BAD_START_ICON_RECTANGLE[0]);
                            } else {
                                m_bad_start_icon.RenderOnScreen(TWO_PLAYERS_BAD_START_ICON_RECTANGLE[1]);
                            }
                        } else {
                            m_bad_start_icon.RenderOnScreen(BAD_START_ICON_RECTANGLE[i]);
                        }
                    }
                    else
                    {
                        if (m_human_players_count == 1)
                        {
                            m_disqualifed_icon.RenderOnScreen(ONE_PLAYER_DISQUALIFIED_ICON_RECTANGLE);
                        }
                        else if (m_human_players_count == 2)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                            {
                                m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[0]);
                            }
                            else
                            {
                                m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[1]);
                            }
                        }
                        else
                        {
                            m_disqualifed_icon.RenderOnScreen(DISQUALIFIED_ICON_RECTANGLE[i]);
                        }
                    }
               }
            }
        }

        /// <summary>
        /// Does the chronometer.
        /// </summary>
        /// <param name="gameTime">The gameTime.</param>
        private void DoChronometer(GameTime gameTime)
        {
            // The chronometer advances only while the race state runs and the game is not paused.
            // Each frame adds that frame's elapsed game time.
            m_chronometer += gameTime.ElapsedGameTime;

            // 20 is only the starting capacity; longer text still fits.
            StringBuilder string_builder = new StringBuilder("", 20);

            string_builder.Append(EvDisplayHelper.DisplayTimeSpan(ref m_chronometer));
            string string_toprint = string_builder.ToString();

            // With one human the chronometer sits top right. In split modes it is drawn at the
            // centre, between the views.
            if (m_human_players_count != 1)
            {
                m_chrono_bg.RenderOnScreen(CHRONO_BG_RECTANGLE);
                m_engine.FontManager.DrawString(ref string_toprint, CHRONOMETER_POSITION, CHRONOMETER_COLOR, 0, 0, CHRONOMETER_FONT_SIZE);
            } else {
                m_chrono_bg.RenderOnScreen(ONE_PLAYER_CHRONO_BG_RECTANGLE);
                m_engine.FontManager.DrawString(ref string_toprint, ONE_PLAYER_CHRONOMETER_POSITION, CHRONOMETER_COLOR, 0, 0, CHRONOMETER_FONT_SIZE);
            }

            DisplayWorldRecord();
        }

        /// <summary>
        /// Displays the world record.
        /// </summary>
        private void DisplayWorldRecord()
        {
            StringBuilder string_builder = new StringBuilder("WR: ", 20);
            Vector2 position = Dash100Event.ONE_PLAYER_WORLD_RECORD_POSITION;
            if (m_human_players_count != 1)
            {
                position = Dash100Event.WORLD_RECORD_POSITION;
            }

            // The distance is compared for exact equality with 100 and 200. Any other value shows
            // the 400 metre record. Records are stored in seconds, indexed by race distance.
            if(m_distance_to_run == 100.0f)
            {
                TimeSpan world_record = TimeSpan.FromSeconds(SummerGames.m_saves.m_event_records[(int)SummerGames.RACES_DISTANCES.RUN_100_METERS]);
                string_builder.Append(EvDisplayHelper.DisplayTimeSpan(ref world_record));
            }
            else if(m_distance_to_run == 200.0f)
            {
                TimeSpan world_record = TimeSpan.FromSeconds(SummerGames.m_saves.m_event_records[(int)SummerGames.RACES_DISTANCES.RUN_200_METERS]);
                string_builder.Append(EvDisplayHelper.DisplayTimeSpan(ref world_record));
            }
            else
            {
                TimeSpan world_record = TimeSpan.FromSeconds(SummerGames.m_saves.m_event_records[(int)SummerGames.RACES_DISTANCES.RUN_400_METERS]);
                string_builder.Append(EvDisplayHelper.DisplayTimeSpan(ref world_record));
            }

            string string_toprint = string_builder.ToString();

            m_engine.FontManager.DrawString(ref string_toprint, position, CHRONOMETER_COLOR, 0, 0, WORLD_RECORD_FONT_SIZE);
        }

        /// <summary>
        /// Does the count down.
        /// </summary>
        /// <param name="gameTime">The gameTime.</param>
        private void DoCountDown(GameTime gameTime)
        {
            // Counts down from COUNTDOWN_LENGTH. At about 16.7 ms per frame, 5 s takes roughly 300
            // frames. The race starts on the first frame at or below zero, so any overshoot is not
            // carried into the chronometer.
            m_countdown -= gameTime.ElapsedGameTime;

            if(m_countdown.TotalSeconds <= 0)
            {
                m_FSM.GoToState(m_race_event_state);
            }
        }

        /// <summary>
        /// Displays the countdown for the debug mode.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugDisplayCountDown()
        {
            StringBuilder string_builder = new StringBuilder("Start in:", 20);

            string_builder.Append(EvDisplayHelper.DisplayTimeSpan(ref m_countdown));
            string string_toprint = string_builder.ToString();

            m_engine.FontManager.DrawString(ref string_toprint, CHRONOMETER_POSITION);
        }
        #endregion Event methods

        #region Chronometer methods

        /// <summary>
        /// Starts the chronometer.
        /// </summary>
        public void StartChronometer()
        {
            m_engine.SoundManager.Play2DCue("gunFire");
            m_chronometer_started = true;

            // Reset the chronometer.
            m_chronometer = TimeSpan.Zero;
        }

        #endregion Chronometer methods

        #region IEvFSMObject methods
        /// <summary>
        /// The first state entry.
        /// </summary>
        /// <param name="a_GameTime">The gameTime object</param>
        public void StateInitial(GameTime a_GameTime)
        {
            m_FSM.GoToState(m_start_event_state);
        }
        #endregion IEvFSMObject methods

        #region States methods
        private void BeginStartEventState()
        {
            // Disable the high score behavior while the race will not finish.
            m_engine.GetHighScoreComponent().Enabled = false;

            // Re-entering after a bad start or a restart begins a fresh 5 s countdown with the
            // chronometer stopped, so Started reads false until the gun.
            m_chronometer_started = false;
            m_countdown = TimeSpan.FromSeconds(Dash100Event.COUNTDOWN_LENGTH);

            m_engine.SoundManager.Play2DCue("ready");
        }

        private void StartEventState(GameTime a_game_time)
        {
            DoCountDown(a_game_time);

            DisplayWorldRecord();

            // Display the bad starts for the players who make a bad start.
            DisplayBadStartIcons();
        }

        private void EndStartEventState()
        {

        }

        private void BeginRaceEventState()
        {
            //Start running.
            StartChronometer();
        }

        private void RaceEventState(GameTime a_game_time)
        {
            // Only the default player's pad can pause. The frame that opens the pause screen skips
            // the chronometer and the finish check.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                m_paused = true;
                m_game_screen.ScreenManager.AddScreen(new PauseScreen(m_engine, m_game_screen, this));
            }
            else
            {
                // Update and display the chronometer.
                DoChronometer(a_game_time);

                // Display the icons for any player who was disqualified.
                DisplayDisqualifiedIcons();

                // Go to the podium once every runner has finished.
                for (int i = 0; i < m_runners.Length; ++i)
                {
                    if (m_runners[i].Finished == false)
                    {
                        return;
                    }
                }
                m_FSM.GoToState(m_podium_race_state);
            }
        }

        private void EndRaceEventState()
        {

        }

        private void BeginPodiumEventState()
        {
            // Restart the high score behavior.
            m_engine.GetHighScoreComponent().Enabled = true;

            // Cleared on entering the podium. Only a later set through NewWorldRecord shows the
            // banner.
            m_new_world_record = false;

            // Set the non split screen mode.
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NON_SPLIT_SCREEN;

            // Rank the runners by their final time.
            RankPlayers();

            //Set the camera in place
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.PODIUM, new GameTime());
            // With no target object, the podium camera aims at the fixed TargetPosition instead of
            // following an avatar.
            m_engine.GetCameraManager(0).Target = null;
            m_engine.GetCameraManager(0).TargetPosition = CAMERA_PODIUM_TARGET_POSITION;
            m_engine.GetCameraManager(0).TargetShift = CAMERA_PODIUM_TARGET_OFFSET;
            m_engine.GetCameraManager(0).CameraOffset = CAMERA_PODIUM_OFFSET;
            // Play the champion nationality song.
            PlayNationalAnthem();
        }

        private void PlayNationalAnthem()
        {
            // The cue name is built from the winner's Country enum name, so a cue must exist for
            // each country that can win.
            string cue = "anthem_" + m_ranked_runners[0].Country;
            m_engine.SoundManager.Play2DCue(cue);
        }

        private void PodiumEventState(GameTime a_game_time)
        {
            //Display the final times of the runners
            Vector2 position = PODIUM_TIME_DISPLAY_POSITION;
            m_blackbg.RenderOnScreen(BLACKBG_RECTANGLE);
            for(int i = 0; i < m_ranked_runners.Length; ++i)
            {
                TimeSpan final_time = m_ranked_runners[i].FinalTime;
                StringBuilder string_builder = new StringBuilder(EvDisplayHelper.DisplayTimeSpan(ref final_time));
                string_builder.Append(" ");
                string_builder.Append(m_ranked_runners[i].NickName);
                string string_toprint = string_builder.ToString();
                m_engine.FontManager.DrawString(ref string_toprint, position, FINAL_TIMES_COLOR, 0, 0, FINAL_TIMES_SIZE);
                
                // Rows are 55 pixels apart. Starting at Y 345, the rows fall at 345, 400, 455 and
                // 510, matching the medal and flag rectangles.
                position.Y = position.Y + FINAL_TIMES_INTERLIGN;

                // Only the first three places get a medal, since the medal textures and rectangles
                // hold three entries.
                if(i < 3)
                {
                    m_medals_array[i].RenderOnScreen(MEDALS_ARRAY_RECTANGLE[i]);
                }

                // The Country enum value indexes m_flags_array, so it must be below 10. The flags
                // were loaded in that same enum order.
                m_flags_array[(int)m_ranked_runners[i].Country].RenderOnScreen(FLAG_ARRAY_RECTANGLE[i], Color.White, SpriteBlendMode.None);
            }

            if(m_new_world_record)
            {
                string new_world_record_string_toprint = "NEW WORLD RECORD";
                m_engine.FontManager.DrawString(ref new_world_record_string_toprint, NEW_WORLD_RECORD_TEXT_POSITION, Color.Red, 0, 0, 0.5f);
            }

            string string_toprint_2 = "Press Start to continue";
                m_engine.FontManager.DrawString(ref string_toprint_2, START_TO_CONTINUE_TEXT_POSITION, Color.White, 0, 0, 1.0f);

            // Start on the default pad leaves the event screen.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                m_game_screen.Exit();
            }
        }
        
        private void EndPodiumEventState()
        {
           
        }

        private void BeginDisplayMedalsState()
        {
            // Starts a 1 second fade before the medal table is drawn.
            m_engine.ScreenManager.StartFadeTransitionScreen(1.0f);

            // Set the non split screen mode.
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NON_SPLIT_SCREEN;

            // Rank the players by their medals.
            SetPodiumMedals();

            // Play the champion nationality song.
            PlayChampionshipNationalAnthem();
        }

        private void PlayChampionshipNationalAnthem()
        {
            // The championship leader is entry 0 after SetPodiumMedals, which must run first.
            string cue = "anthem_" + m_podium_medals[0].Country;
            m_engine.SoundManager.Play2DCue(cue);
        }

        private void SetPodiumMedals()
        {
            // Copies the configs, then selection-sorts them by gold, then silver, then bronze,
            // highest first. For example, (1,0,2) ranks below (1,1,0) on silver. A strict
            // comparison keeps the earlier entry on a full tie. CopyTo needs PlayerConfigArray to
            // fit in four slots, and the inner loop also indexes m_podium_medals up to
            // PlayerConfigArray.Length.
            m_game_screen.PlayerConfigArray.CopyTo(m_podium_medals, 0);
            for (int i = 0; i < m_podium_medals.Length; ++i)
            {
                int most_important_player = i;
                for (int j = i + 1; j < m_game_screen.PlayerConfigArray.Length; ++j)
                {
                    if ((m_podium_medals[j].m_gold_count > m_podium_medals[most_important_player].m_gold_count) ||
                        ((m_podium_medals[j].m_gold_count == m_podium_medals[most_important_player].m_gold_count) && (m_podium_medals[j].m_silver_count > m_podium_medals[most_important_player].m_silver_count)) ||
                        ((m_podium_medals[j].m_gold_count == m_podium_medals[most_important_player].m_gold_count) && (m_podium_medals[j].m_silver_count == m_podium_medals[most_important_player].m_silver_count) && m_podium_medals[j].m_bronze_count > m_podium_medals[most_important_player].m_bronze_count))
                    {
                        most_important_player = j;
                    }
                }

                if(most_important_player != i)
                {
                    PlayerSelectionScreen.PlayerConfig temp_player_config = m_podium_medals[i];
                    m_podium_medals[i] = m_podium_medals[most_important_player];
                    m_podium_medals[most_important_player] = temp_player_config;
                }
            }
            // Maps the medal order back onto the runners by player index. A config whose index
            // matches no runner gives no runner a position.
            for (int i = 0; i < m_podium_medals.Length; ++i)
            {
                for (int j = 0; j < m_runners.Length; ++j)
                {
                    if (m_podium_medals[i].m_player_index == m_runners[j].PlayerIndex)
                    {
                        m_runners[j].SetPodiumPosition(i);
                    }
                }
            }
        }

        private void DisplayMedalsState(GameTime a_game_time)
        {
            //Display the list of medals in the actual tournament
            Vector2 position = CHAMPION_SHIP_PODIUM_TEXT_POSITION;
            m_blackbg.RenderOnScreen(CHAMPIONSHIP_BLACKBG_RECTANGLE);
            for (int i = 0; i < m_podium_medals.Length; ++i)
            {
                StringBuilder string_builder = new StringBuilder(m_podium_medals[i].m_gold_count.ToString());
                string_builder.Append("  ");
                string_builder.Append(m_podium_medals[i].m_silver_count.ToString());
                string_builder.Append("  ");
                string_builder.Append(m_podium_medals[i].m_bronze_count.ToString());
                string_builder.Append("  ");
                string_builder.Append(m_podium_medals[i].NickName);
                string string_toprint = string_builder.ToString();
                m_engine.FontManager.DrawString(ref string_toprint, position, FINAL_TIMES_COLOR, 0, 0, FINAL_TIMES_SIZE);

                position.Y = position.Y + FINAL_TIMES_INTERLIGN;

                if (i < 3)
                {
                    m_medals_array[i].RenderOnScreen(CHAMPIONSHIP_MEDALS_ARRAY_RECTANGLE[i]);
                }

                m_flags_array[(int)m_podium_medals[i].Country].RenderOnScreen(CHAMPIONSHIP_FLAG_ARRAY_RECTANGLE[i], Color.White, SpriteBlendMode.None);
            }


            string string_toprint_2 = "Press Start to continue";
            m_engine.FontManager.DrawString(ref string_toprint_2, START_TO_CONTINUE_TEXT_POSITION, Color.White, 0, 0, 1.0f);

            // Start on the default pad leaves the event screen.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                m_game_screen.Exit();
            }
        }

        private void EndDisplayMedalsState()
        {

        }

        private void BeginBadStartEventState()
        {
            m_time_elapsed_since_bad_start = 0.0f;

            m_engine.SoundManager.Play2DCue("foul");
        }

        private void BadStartEventState(GameTime a_game_time)
        {
            m_time_elapsed_since_bad_start += (float)a_game_time.ElapsedGameTime.TotalSeconds;

            // After the wait the event returns to the countdown. Every runner is reset between the
            // two transitions into the start state, and the start state's entry resets the
            // countdown and stops the chronometer.
            if (m_time_elapsed_since_bad_start >= TIME_TO_WAIT_AFTER_A_BAD_START)
            {
                m_FSM.GoToState(m_start_event_state);
                for(int i = 0; i < m_runners.Length; ++i)
                {
                    m_runners[i].StartEventState();
                }
                m_FSM.GoToState(m_start_event_state);
            }

           // Runs on every frame of this state, including the frame that leaves it.
           DisplayBadStartIcons();
        }

        private void EndBadStartEventState()
        {

        }


        #endregion States methods

        /// <summary>
        /// Sets the bad start state.
        /// </summary>
        internal void SetBadStartState()
        {
            // Test if the event is already in bad start state.
            if(!IsBadStartState)
            {
                m_FSM.GoToState(m_bad_start_state);
            }
        }
        
        /// <summary>
        /// Calculates the avatar absolut  position on the slope.
        /// </summary>
        /// <param name="a_distance_run">The distance run.</param>
        /// <param name="a_start_position">The actual position.</param>
        /// <param name="a_start_direction">The direction.</param>
        /// <returns>The new position.</returns>
        public virtual Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            // The avatar moves in a straight line, start plus distance along the direction. For
            // example, start (0,0,0), direction (1,0,0) and distance 12.5 give (12.5,0,0). It is
            // virtual so another event can bend the path.
            Vector3 new_position = a_start_position +
                                    a_distance_run * a_start_direction;

            return new_position;

        }

        public virtual void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            // Only the translation is replaced; the rotation part of the matrix is left as passed
            // in.
            a_avatar_orientation_matrix.Translation = a_avatar_position;
            return;
        }

        internal void Resume()
        {
            m_paused = false;
        }

        internal void Restart()
        {
            // Clears the pause before the FSM changes state. Otherwise Update would keep skipping
            // the restarted event.
            Resume();
            m_FSM.GoToState(m_start_event_state);
            // Every runner is restarted and put back in its start state. This mirrors the bad
            // start recovery, with the start state entered before and after.
            for (int i = 0; i < m_runners.Length; ++i)
            {
                m_runners[i].Restart();
                m_runners[i].StartEventState();
            }
            m_FSM.GoToState(m_start_event_state);
        }

        /// <summary>
        /// Meaningful only after RankPlayers has filled m_ranked_runners. It returns the rank
        /// index, where 0 to 2 match the medal order. A player not found gets 3, the same value as
        /// fourth place.
        /// </summary>
        internal int GetMedalsForPlayer(PlayerIndex a_player_index)
        {
            for (int i = 0; i < m_ranked_runners.Length; ++i)
            {
                if (m_ranked_runners[i].PlayerIndex == a_player_index)
                {
                    return i;
                }
            }
            return 3;
        }

        internal void DisplayMedals(PlayerSelectionScreen.PlayerConfig[] m_player_config_array)
        {
            m_FSM.GoToState(m_display_medals_state);
        }
        
        internal bool IsDisplayingMedals
        {
            get
            {
                return m_FSM.IsState(m_display_medals_state);
            }
        }
    }
}
