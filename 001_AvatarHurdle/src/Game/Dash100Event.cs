using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Calvovio;
using Calvovio.EvDebug;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using System.Diagnostics;
using AvatarHurdle.GameScreen;
using System.IO;
using Calvovio.EvInput;
using AvatarHurdle.Game.GameObject;

namespace AvatarHurdle.Game
{
    //classe commune pour les evenements de course à pied
    class Dash100Event : DrawableGameComponent, IEvFSMObject
    {
        /// <summary>
        /// Order matters in this constructor: the content manager field must be set before the
        /// fireworks are created, because they read it back through the ContentManager property.
        /// </summary>
        public Dash100Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen, EventType a_event_type) : base(a_engine.Game)
        {
            m_event_type = a_event_type;
            // The event type's numeric value minus one indexes the race names, so the enum value
            // must be at least 1 and within that array's length.
            m_event_name = HighScoreScreen.RACES_NAMES[(int)a_event_type - 1];

            //arret des vibrations avant le début de la course
            EvGamePadsManager.StopAllVibrations();

            // A float distance in metres taken from the event type; DisplayWorldRecord later
            // compares it exactly against 100 and 200, which works because the values are whole
            // numbers.
            m_distance_to_run = GetDistanceAccordingToEvent(a_event_type);

            // The machine gets this instance as its owner; the states that follow are registered
            // on it, but no state is entered here.
            m_FSM = new EvFSMTemplate<Dash100Event>(this);

            ///setting de l'état "demarrage de l'épreuve"
            m_start_event_state = new EvStateTemplate<Dash100Event>();
            m_start_event_state.Set(
                this,
                //création de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(BeginStartEventState),
                //action liée a l'état
                new EvStateTemplate<Dash100Event>.PFNSTATET(StartEventState),
                //fin de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(EndStartEventState)
            );
            ///setting de l'état "evenement"
            m_race_event_state = new EvStateTemplate<Dash100Event>();
            m_race_event_state.Set(
                this,
                //création de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(BeginRaceEventState),
                //action liée a l'état
                new EvStateTemplate<Dash100Event>.PFNSTATET(RaceEventState),
                //fin de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(EndRaceEventState)
            );

            ///setting de l'état "course du podium"
            m_podium_race_state = new EvStateTemplate<Dash100Event>();
            m_podium_race_state.Set(
                this,
                //création de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(BeginPodiumEventState),
                //action liée a l'état
                new EvStateTemplate<Dash100Event>.PFNSTATET(PodiumEventState),
                //fin de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(EndPodiumEventState)
            );

            //ajout d'un état pour l'affichage des medailles
            m_display_medals_state = new EvStateTemplate<Dash100Event>();
            m_display_medals_state.Set(
                this,
                //création de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(BeginDisplayMedalsState),
                //action liée a l'état
                new EvStateTemplate<Dash100Event>.PFNSTATET(DisplayMedalsState),
                //fin de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(EndDisplayMedalsState)
            );

            ///setting de l'état "bad start"
            m_bad_start_state = new EvStateTemplate<Dash100Event>();
            m_bad_start_state.Set(
                this,
                //création de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(BeginBadStartEventState),
                //action liée a l'état
                new EvStateTemplate<Dash100Event>.PFNSTATET(BadStartEventState),
                //fin de l'état
                new EvStateTemplate<Dash100Event>.PFNSTATE(EndBadStartEventState)
            );
            
            // Kept for player configurations, the screen manager used for textures, exiting and
            // pausing.
            m_game_screen = a_game_screen;  //permet à ENGLOBER de connaitre le jeu. ENGLOBER décide de l'event à faire, EVENEMENT défini l'event tel quel

            m_content_manager = a_content_manager;

            m_engine = a_engine;
            // Only creates the world here; LoadContent later loads it with LoadWorld.
            m_engine.CreateWorld(STADIUM_FILE_NAME, a_content_manager);
            // Set here as well as on entering the start state, so the countdown already holds a
            // full 5 seconds before the first state is entered.
            m_countdown = TimeSpan.FromSeconds(COUNTDOWN_LENGTH);

            m_human_players_count = 0;
            // Walks four slots (the runner array length) into PlayerConfigArray, so the game
            // screen must provide at least four configurations.
            for (int i = 0; i < m_runners.Length; i++)
            {
                if (m_game_screen.PlayerConfigArray[i].IsHuman)
                    m_human_players_count++;
            }

            // Both systems are disposed in Dispose and the emitters are only started when a new
            // world record is flagged.
            m_particle_system_fireworks = m_engine.CreateParticleSystem("fireworks_03", ContentManager);
            m_particle_system_fireworks_2 = m_engine.CreateParticleSystem("fireworks_04", ContentManager);

            m_particle_emitter_fireworks = new Calvovio.EvGraphics.EvParticles.EvParticlesEmitter(m_particle_system_fireworks);
            m_particle_emitter_fireworks_2 = new Calvovio.EvGraphics.EvParticles.EvParticlesEmitter(m_particle_system_fireworks_2);
        }

        //Accesseurs
        //Content Manager
        public ContentManager ContentManager
        {
            // Returns the manager passed to the constructor; it is null until the constructor has
            // stored it.
            get { return m_content_manager; }
        }

        //Chronometre
        public TimeSpan Chronometer { get { return m_chronometer; } }

        //Bool qui dit si l'evenement a commencé ou non
        public bool Started { get { return m_chronometer_started; } }

        //Type de l'evenement
        public EventType EventType { get { return m_event_type; } }

        //nombre de participants humains à l'evenement
        public int HumanPlayersCount { get { return m_human_players_count; } }

        /// <summary>
        /// True while the machine sits in the bad start state; used by SetBadStartState to avoid
        /// re-entering it.
        /// </summary>
        public bool IsBadStartState { get { return m_FSM.IsState(m_bad_start_state); } }

        /// <summary>
        /// Lets outside code tell whether the results screen is showing.
        /// </summary>
        public bool IsPodiumState { get { return m_FSM.IsState(m_podium_race_state); } }

        public string Name { get { return m_event_name; } }

        /// <summary>
        /// Write-only flag read when the podium starts fireworks and the blinking record text;
        /// BeginPodiumEventState clears it before ranking.
        /// </summary>
        public bool NewWorldRecord { set { m_new_world_record = value; } } 

        //ajout d'uene commande debug pour arrêter la course en cours
        [Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            // Compiled in only for DEBUG builds because of the Conditional attribute; the command
            // jumps straight to the podium.
            EvDebugCommand.AddCommand("EndRace", EndRaceCmd, "Ends the actual race");
        }

        /// <summary>
        /// Removes the debug command by name; called from UnloadContent.
        /// </summary>
        private void DeleteDebugCmds()
        {
            EvDebugCommand.DelCommand("EndRace");
        }

        private void EndRaceCmd(string[] a_parameters_array)
        {
            int l_parameter_num = a_parameters_array.Length;
            // The parameter array is expected to hold exactly one entry, the command name itself;
            // any other count prints usage instead.
            if (l_parameter_num == 1)
            {
                m_FSM.GoToState(m_podium_race_state);
            }
            else
            {
                EvDebugCommand.Print("Ends the actual race. Usage: EndRace ");
            }
        }

        /// <summary>
        /// Runners are drawn before base.Draw, so they come before any other drawing the base class
        /// does.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < m_runners.Length; i++)
                m_runners[i].Draw(gameTime);

            base.Draw(gameTime);
        }

        //pour initialiser tout_ce_qui_n'a_rien_a_voir_avec_XNA
        public override void Initialize()
        {
            //initialise les textures a afficher
            m_chrono_bg = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, CHRONO_BG_FILE_NAME), m_game_screen.ScreenManager);
            // Textures are only constructed here; LoadContent, reached through base.Initialize
            // below, loads them, so they must exist first.
            m_blackbg = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, BLACKBG_FILE_NAME), m_game_screen.ScreenManager);
            m_bad_start_icon = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, BAD_START_ICON_FILE_NAME), m_game_screen.ScreenManager);
            m_disqualifed_icon = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, DISQUALIFIED_ICON_FILE_NAME), m_game_screen.ScreenManager);

            //création de plusieurs textures pour les médailles
            m_medals_array = new EvTexture[3];
            // Three medals, in gold, silver, bronze order; the index later matches a finishing
            // rank 0 to 2.
            for (int i = 0; i < m_medals_array.Length; i++)
            {
                m_medals_array[i] = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, MEDALS_ARRAY_FILE_NAMES[i]), m_game_screen.ScreenManager);
            }

            //création de plusieurs textures pour le drapeau nationnal
            for (int i = 0; i < m_flags_array.Length; i++)
            {
                // One flag per country value 0 to 9, the file name built from the enum's name; a
                // runner's Country value must stay under 10 to index this array.
                m_flags_array[i] = new EvTexture(Path.Combine(EvSharedStruct.EvDirectories.ContentTexture2DDirectory, "flags\\flag_" + (PlayerSelectionScreen.PlayerCountry)i), m_game_screen.ScreenManager);
            }

            // In XNA this call runs LoadContent, which loads the textures created above and the
            // stadium world.
            base.Initialize();
            // Runners are created after content loading and then initialised one by one.
            CreateAttendee();   //va chercher les infos du gameScreen (joueurs, persos, etc...), permet de les updater. Cf gameObject.runner

            //Update du splitscreen selon le nb de joueurs
            for (int i = 0; i < m_runners.Length; i++)
                m_runners[i].Initialize();

            // One human gives a single full view, two give a horizontal split, and any other
            // count, including zero, three or four, uses the four-way split.
            switch (m_human_players_count)
            {
                case 1: m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NONE;
                    m_engine.DrawSplitBackground = false;
                    break;
                case 2: m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.HORIZONTAL;
                    m_engine.DrawSplitBackground = true;
                    break;
                default: m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.SQUARE;
                    m_engine.DrawSplitBackground = true;
                    break;
            }
        }

        //pour charger tout_ce_qui_a XNA
        protected override void LoadContent()
        {
            // Loads the world created in the constructor, then every runner animation named by the
            // runner class.
            m_engine.LoadWorld();

            for (int i = 0; i < Dash100mRunner.ANIMATIONS_NAME.Length; i++)
                m_engine.LoadAnimation(Dash100mRunner.ANIMATIONS_NAME[i], m_content_manager);

            m_chrono_bg.Load(m_content_manager);
            m_blackbg.Load(m_content_manager);
            m_bad_start_icon.Load(m_content_manager);
            m_disqualifed_icon.Load(m_content_manager);
            
            for (int i = 0; i < m_medals_array.Length; i++)
            {
                m_medals_array[i].Load(m_content_manager);
            }
            for (int i = 0; i < m_flags_array.Length; i++)
            {
                m_flags_array[i].Load(m_content_manager);
            }

            base.LoadContent();
        }

        /// <summary>
        /// Reverses LoadContent and creation: the world and animation dictionary are cleared, the
        /// debug command removed and every runner disposed.
        /// </summary>
        protected override void UnloadContent()
        {
            m_engine.ResetGameWorld();
            m_engine.ClearAnimationsDictionary();

            DeleteDebugCmds();

            //plus besoin de ces objets
            for (int i = 0; i < m_runners.Length; i++)
                m_runners[i].Dispose();

            base.UnloadContent();
        }

        /// <summary>
        /// Ranks runners and records high scores; called once when the podium state begins.
        /// </summary>
        protected virtual void RankPlayersOnPodium()        //classe les joueurs sur le podium du GP grâce à leur temps
        {
            // After sorting, m_ranked_runners holds the runners in the runner class's own
            // comparison order, with index 0 as the winner.
            SortPlayers();

            //arrange les HUMAINS (donc SANS les bots) en fonction de leur classement et de leur temps, pour coller leurs meilleurs temps à la fin de l'épreuve (inutile d'arranger les IA car elle n'owne pas BB)
            for (int i = 0; i < m_ranked_runners.Length; i++)
            {
                // The rank index becomes the runner's podium position, 0 for first.
                m_ranked_runners[i].SetPodiumPosition(i);

                // Only human runners that did not wipe out send their final time to the high score
                // component; bots and wiped-out humans are skipped.
                if (m_ranked_runners[i].IsHuman && 
                    !m_ranked_runners[i].Wipeout)   //check si le temps court est meilleur qu'avant (du moins si l'attendee est un humain) + check si l'humain à wipeout ou non, on garde ou non le temps dans le high score
                {
                    // The empty string and 0f fill the high score entry's remaining arguments,
                    // which a race does not use.
                    m_game_screen.Engine.GetHighScoreComponent().SetNewScore(m_ranked_runners[i].PlayerIndex, m_ranked_runners[i].FinalTime, 
                        m_event_name, 
                         "",
                        0f);
                }
            }
        }
        /// <summary>
        /// Nothing happens while paused, not even base.Update, until Resume clears the flag.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!m_paused)
            {
                // Called on every unpaused frame.
                m_engine.SoundManager.PlayGameMusic("crowd_ambiance");
                // The machine is updated before the runners, so state handlers see last frame's
                // runner values.
                m_FSM.Update(gameTime);

                //cherche la position du meilleur humain sur la piste
                float l_best_human = 0.0f;
                // Finds the farthest distance any human has run; with no human players it stays 0.
                for (int i = 0; i < m_runners.Length; ++i)
                {
                    if (m_runners[i].IsHuman && l_best_human < m_runners[i].DistanceRun)
                    {
                        l_best_human = m_runners[i].DistanceRun;
                    }
                }
                //le meilleur humain sert de référence aux autres runners (pas utiles dans cette classe, mais dans la class 110 on en a besoin pour pouvoir gérer les sauts
                for (int i = 0; i < m_runners.Length; i++)
                {
                    // Every runner, human or bot, gets the same reference distance before its own
                    // update.
                    m_runners[i].BestRunnerEventDistanceRun = l_best_human;
                    m_runners[i].Update(gameTime);
                }

                //on vérif si on est PAS dans les states podium ou medals AINSI QUE si l'user à appuyé sur Start
                if (!m_FSM.IsState(m_podium_race_state) && !m_FSM.IsState(m_display_medals_state) && EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
                {
                    // Start from the default player pauses only outside the podium and medal
                    // states, where the same button exits instead; the early return skips
                    // base.Update on that frame.
                    m_paused = true;
                    m_game_screen.ScreenManager.AddScreen(new PauseScreen(m_engine, m_game_screen, this));
                    return;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the disqualified icon for runners that both made a bad start and wiped out, used
        /// during the race.
        /// </summary>
        private void DisplayDisqualifiedIcons()
        {
            for (int i = 0; i < m_runners.Length; i++)
            {
                if (m_runners[i].HasDoneBadStart && m_runners[i].Wipeout)
                {
                    // With one human, every flagged runner, bot or not, draws to the same large
                    // rectangle; with two, the default player uses the top slot and any other
                    // runner the bottom one; otherwise the runner's slot 0 to 3 picks a quadrant.
                    if (m_human_players_count == 1)
                        m_disqualifed_icon.RenderOnScreen(ONE_PLAYER_DISQUALIFIED_ICON_RECTANGLE);
                    else if (m_human_players_count == 2)
                    {
                        if (i == (int)EvEngine.DefaultPlayerIndex)
                            m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[0]);
                        else
                            m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[1]);
                    }
                    else
                        m_disqualifed_icon.RenderOnScreen(DISQUALIFIED_ICON_RECTANGLE[i]);
                }
            }
        }

        /// <summary>
        /// The position is passed by value, so moving it down between rows leaves the caller's
        /// vector unchanged.
        /// </summary>
        protected virtual void DisplayEventResults(Vector2 pos)
        {
            for (int i = 0; i < m_ranked_runners.Length; i++)                   //affiche les classements et les flags et les medailles
            {
                // Each row reads as final time, a space, then the nickname.
                TimeSpan l_runner_time = m_ranked_runners[i].FinalTime;
                StringBuilder l_player_name = new StringBuilder(EvDisplayHelper.DisplayTimeSpan(ref l_runner_time));
                l_player_name.Append(" ");
                l_player_name.Append(m_ranked_runners[i].NickName);

                string l_player_name_string = l_player_name.ToString();
                m_engine.FontManager.DrawString(ref l_player_name_string, pos, FINAL_TIMES_COLOR, EvFontManager.EvFontAlignment.NONE, 0, FINAL_TIMES_SIZE);
                // Rows are 55 pixels apart: starting at y 345, rows fall at 345, 400, 455 and 510,
                // matching the medal and flag rectangles.
                pos.Y += FINAL_TIMES_INTERLIGN;

                // Only the first three ranks get a medal; the fourth row shows time and flag only.
                if (i < 3)
                    m_medals_array[(int)i].RenderOnScreen(MEDALS_ARRAY_RECTANGLE[(int)i]);

                // The flag texture is chosen by the runner's country value, the rectangle by rank.
                m_flags_array[((int)m_ranked_runners[i].Country)].RenderOnScreen(FLAG_ARRAY_PODIUM_RECTANGLE[(int)i],Color.White,SpriteBlendMode.None);
            }
        }

        /// <summary>
        /// Used during the countdown and bad start wait: a runner with a bad start shows the foul
        /// icon, or the disqualified icon once it has also wiped out.
        /// </summary>
        private void DisplayBadStartIcons()
        {
            for (int i = 0; i < m_runners.Length; i++)
            {
                if (m_runners[i].HasDoneBadStart)
                {
                    // Placement follows the same rules as DisplayDisqualifiedIcons: one shared
                    // spot for a single human, top or bottom for two, a quadrant per slot
                    // otherwise.
                    if (!m_runners[i].Wipeout)
                    {
                        if (m_human_players_count == 1)
                            m_bad_start_icon.RenderOnScreen(ONE_PLAYER_BAD_START_ICON_RECTANGLE);
                        else if (m_human_players_count == 2)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                                m_bad_start_icon.RenderOnScreen(TWO_PLAYERS_BAD_START_ICON_RECTANGLE[0]);
                            else
                                m_bad_start_icon.RenderOnScreen(TWO_PLAYERS_BAD_START_ICON_RECTANGLE[1]);
                        }
                        else
                            m_bad_start_icon.RenderOnScreen(BAD_START_ICON_RECTANGLE[i]);
                    }
                    else
                    {
                        if (m_human_players_count == 1)
                            m_disqualifed_icon.RenderOnScreen(ONE_PLAYER_DISQUALIFIED_ICON_RECTANGLE);
                        else if (m_human_players_count == 2)
                        {
                            if (i == (int)EvEngine.DefaultPlayerIndex)
                                m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[0]);
                            else
                                m_disqualifed_icon.RenderOnScreen(TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE[1]);
                        }
                        else
                            m_disqualifed_icon.RenderOnScreen(DISQUALIFIED_ICON_RECTANGLE[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds this frame's elapsed time to the running chronometer and draws it each frame of the
        /// race state.
        /// </summary>
        private void DoChronometer(GameTime gameTime)
        {
            m_chronometer += gameTime.ElapsedGameTime;
            StringBuilder l_chrono_to_string = new StringBuilder("", 20);
            l_chrono_to_string.Append(EvDisplayHelper.DisplayTimeSpan(ref m_chronometer));
            string l_chrono_to_string_string = l_chrono_to_string.ToString();

            // With several humans the clock sits at the centre of the split views; with one it
            // moves to the upper right.
            if (m_human_players_count != 1)
            {
                m_chrono_bg.RenderOnScreen(CHRONO_BG_RECTANGLE);
                m_engine.FontManager.DrawString(ref l_chrono_to_string_string, CHRONOMETER_POSITION, CHRONOMETER_COLOR, EvFontManager.EvFontAlignment.NONE, 0, CHRONOMETER_FONT_SIZE);
            }
            else
            {
                m_chrono_bg.RenderOnScreen(ONE_PLAYER_CHRONO_BG_RECTANGLE);
                m_engine.FontManager.DrawString(ref l_chrono_to_string_string, ONE_PLAYER_CHRONOMETER_POSITION, CHRONOMETER_COLOR, EvFontManager.EvFontAlignment.NONE, 0, CHRONOMETER_FONT_SIZE);
            }

            DisplayWorldRecord();
        }

        /// <summary>
        /// Shows the saved record, stored in seconds, for this event's distance; a stored 12.5
        /// becomes a 12.5 second TimeSpan before formatting.
        /// </summary>
        protected virtual void DisplayWorldRecord()
        {
            StringBuilder l_world_record = new StringBuilder("WR: ", 20);

            // The single-player position is the default and is replaced when more than one human
            // plays.
            Vector2 l_position = ONE_PLAYER_WORLD_RECORD_POSITION;
            if (m_human_players_count != 1)
                l_position = WORLD_RECORD_POSITION;

            // 100 metres reads record slot 0 and 200 reads slot 1; every other distance, including
            // 110 and 400, reads slot 2.
            if (m_distance_to_run == 100)
            {
                var timeSpan = TimeSpan.FromSeconds(AvatarHurdle.m_saves.m_event_records[0]);
                l_world_record.Append(EvDisplayHelper.DisplayTimeSpan(ref timeSpan));
            }
            else if (m_distance_to_run == 200)
            {
                var timeSpan = TimeSpan.FromSeconds(AvatarHurdle.m_saves.m_event_records[1]);
                l_world_record.Append(EvDisplayHelper.DisplayTimeSpan(ref timeSpan));
            }
            else
            {
                var timeSpan = TimeSpan.FromSeconds(AvatarHurdle.m_saves.m_event_records[2]);
                l_world_record.Append(EvDisplayHelper.DisplayTimeSpan(ref timeSpan));
            }
            
            string l_world_record_string = l_world_record.ToString();
            m_engine.FontManager.DrawString(ref l_world_record_string, l_position, CHRONOMETER_COLOR, EvFontManager.EvFontAlignment.NONE, 0, WORLD_RECORD_FONT_SIZE);
        }

        /// <summary>
        /// Each particle system is set to null after disposal, so a second Dispose call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_particle_system_fireworks != null) 
            { 
                m_particle_system_fireworks.Dispose(); 
                m_particle_system_fireworks = null;
            }

            if (m_particle_system_fireworks_2 != null)
            {
                m_particle_system_fireworks_2.Dispose();
                m_particle_system_fireworks_2 = null; 
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Counts down by frame time and starts the race once it reaches zero or below; a 5 second
        /// countdown at 60 frames a second lasts about 300 frames.
        /// </summary>
        private void DoCountDown(GameTime gameTime)
        {
            m_countdown -= gameTime.ElapsedGameTime;
            if (m_countdown.TotalSeconds <= 0)
            {
                //fin du compte à rebours, on démarre l'epreuve
                m_FSM.GoToState(m_race_event_state);
            }
        }

        /// <summary>
        /// Calls are removed from non-DEBUG builds; draws the remaining countdown at the
        /// chronometer position.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugDisplayCountDown()
        {
            StringBuilder l_countdown = new StringBuilder("Start in:", 20);
            l_countdown.Append(EvDisplayHelper.DisplayTimeSpan(ref m_countdown));
            string l_countdown_string = l_countdown.ToString();
            m_engine.FontManager.DrawString(ref l_countdown_string, CHRONOMETER_POSITION);
        }

        /// <summary>
        /// Copies first so m_runners keeps its slot order while only m_ranked_runners is sorted.
        /// </summary>
        public void SortPlayers()
        {
            m_runners.CopyTo(m_ranked_runners, 0);
            Array.Sort(m_ranked_runners);
        }

        /// <summary>
        /// Plays the gun cue and restarts the clock from zero when the race state is entered.
        /// </summary>
        public void StartChronometer()
        {
            m_engine.SoundManager.Play2DCue("gunFire");
            m_chronometer_started = true;
            m_chronometer = TimeSpan.Zero;
        }

        /// <summary>
        /// Fireworks start only when a new world record has been flagged; both emitters start at
        /// their fixed stadium positions.
        /// </summary>
        private void StartFireWorks()
        {
            if (m_new_world_record)
            {
                if (m_particle_emitter_fireworks != null)
                {
                    m_particle_emitter_fireworks.Start(FIREWORKS_POS, new GameTime());
                }
                if (m_particle_emitter_fireworks_2 != null)
                {
                    m_particle_emitter_fireworks_2.Start(FIREWORKS_POS_2, new GameTime());
                }
            }
        }
        
        //IEvFSMObject Members
        public virtual void StateInitial(GameTime a_GameTime) //comprend le compte à rebours
        {
            // The initial state immediately hands over to the start state, where the countdown
            // runs.
            m_FSM.GoToState(m_start_event_state);
        }

        /// <summary>
        /// Entered at first start, after a bad start and on Restart, so each entry resets the clock
        /// flag and gives a full 5 second countdown.
        /// </summary>
        protected virtual void BeginStartEventState()
        {
            // High score input is kept off during the race and turned back on at the podium.
            m_engine.GetHighScoreComponent().Enabled = false;
            m_chronometer_started = false;
            m_countdown = TimeSpan.FromSeconds(COUNTDOWN_LENGTH);
            m_engine.SoundManager.Play2DCue("ready");
        }

        /// <summary>
        /// Runs each frame of the countdown; bad start icons stay visible for runners already
        /// flagged.
        /// </summary>
        protected virtual void StartEventState(GameTime a_game_time)
        {
            DoCountDown(a_game_time);
            DisplayWorldRecord();
            DisplayBadStartIcons();
        }

        //on ne fait rien de spécial à la fin des états start event
        protected virtual void EndStartEventState() {  }

        /// <summary>
        /// Entered when the countdown reaches zero.
        /// </summary>
        protected void BeginRaceEventState()
        {
            StartChronometer();
        }

        /// <summary>
        /// The early return leaves the race running while any runner is not yet finished; only when
        /// every runner reports Finished does the podium start.
        /// </summary>
        protected void RaceEventState(GameTime a_game_time)
        {
            DoChronometer(a_game_time);
            DisplayDisqualifiedIcons();

            for (int i = 0; i < m_runners.Length; i++)
            {
                if (!m_runners[i].Finished)
                    return;
            }
            //tous le monde a fini la course
            m_FSM.GoToState(m_podium_race_state);
        }

        //on ne fait rien de spécial à la fin des états race event
        protected void EndRaceEventState() { }

        /// <summary>
        /// Clears the record flag, switches to a single view, ranks the runners and aims the first
        /// player's camera at the podium, then plays the anthem.
        /// </summary>
        private void BeginPodiumEventState()
        {
            //reactive le high score component
            m_engine.GetHighScoreComponent().Enabled = true;
            // Cleared before RankPlayersOnPodium so the value StartFireWorks reads is whatever
            // gets set through NewWorldRecord from this point on.
            m_new_world_record = false;

            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NONE;
            //classe les joueurs en fonction de leur temps d'arrivée auquel on retire le temps mis avant d'avoir franchi la ligne de départ
            RankPlayersOnPodium();

            //positionne la caméra pour le podium
            m_engine.GetCameraManager(PlayerIndex.One).SetNextCameraState(Calvovio.EvCameras.EvCameraManager.CameraType.STOP_LOOK_AT, new GameTime());
            // The camera stops following any object and looks at a fixed podium point with fixed
            // offsets.
            m_engine.GetCameraManager(PlayerIndex.One).Target = null;
            m_engine.GetCameraManager(PlayerIndex.One).TargetPosition = CAMERA_PODIUM_TARGET_POSITION;
            m_engine.GetCameraManager(PlayerIndex.One).TargetShift = CAMERA_PODIUM_TARGET_OFFSET;
            m_engine.GetCameraManager(PlayerIndex.One).CameraOffset = CAMERA_PODIUM_OFFSET;
            PlayNationalAnthem();
            
        }

        /// <summary>
        /// Depends on m_ranked_runners already being sorted, since the winner at index 0 picks the
        /// anthem cue from its country's enum name.
        /// </summary>
        private void PlayNationalAnthem()
        {
            string national_anthem_cue = "anthem_" + m_ranked_runners[0].Country;
            m_engine.SoundManager.Play2DCue(national_anthem_cue);

            StartFireWorks();
        }

        /// <summary>
        /// Draws the results each frame, blinks the record text, exits on Start and advances both
        /// firework emitters.
        /// </summary>
        private void PodiumEventState(GameTime a_game_time)
        {
            //affiche les résutlats
            m_blackbg.RenderOnScreen(BLACKBG_PODIUM_RESULTS_RECTANGLE);
            DisplayEventResults(PODIUM_EVENT_RESULTS_DISPLAY_POSITION);

            if (m_new_world_record)
            {
                // Seconds is the whole-second part of total game time, so the text shows on even
                // seconds and hides on odd ones, a one second blink.
                if (a_game_time.TotalGameTime.Seconds % 2 == 0)
                {
                    string l_string = ("NEW WORLD RECORD");
                    m_engine.FontManager.DrawString(ref l_string, NEW_WORLD_RECORD_TEXT_POSITION, Color.Red, EvFontManager.EvFontAlignment.NONE, 0, 0.5f);                    
                }
            }

            string l_continue_string = ("Press Start to continue");
            m_engine.FontManager.DrawString(ref l_continue_string, START_TO_CONTINUE_TEXT_POSITION, Color.White, EvFontManager.EvFontAlignment.NONE, 0, 1f);

            // Start from the default player leaves the game screen; Update's pause check skips
            // this state so the press is not taken as a pause.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                m_game_screen.Exit();
            }

            //update emitter fireworks
            if (m_particle_emitter_fireworks != null)
            {
                m_particle_emitter_fireworks.Update(a_game_time, FIREWORKS_POS);
            }
            if (m_particle_emitter_fireworks_2 != null)
            {
                m_particle_emitter_fireworks_2.Update(a_game_time, FIREWORKS_POS_2);
            }
        }

        /// <summary>
        /// Stops both firework emitters when the podium state is left.
        /// </summary>
        private void EndPodiumEventState()
        {
            if (m_particle_emitter_fireworks != null)
            {
                m_particle_emitter_fireworks.Stop();
            }
            if (m_particle_emitter_fireworks_2 != null)
            {
                m_particle_emitter_fireworks_2.Stop();
            }
        }

        //state pour l'affichage des medailles
        private void BeginDisplayMedalsState()
        {
            // Starts a fade, switches to one view, orders the medal table and plays the leader's
            // anthem.
            m_engine.ScreenManager.StartFadeTransitionScreen(1);
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NONE;
            // Must run before the anthem, which reads the leader at index 0 of the sorted table.
            SetPodiumMedals();
            PlayChampionshipNationalAnthem();
        }

        /// <summary>
        /// Uses the championship leader's country rather than this race's winner.
        /// </summary>
        private void PlayChampionshipNationalAnthem()
        {
            string national_anthem_cue = "anthem_" + m_podium_medals[0].Country;
            m_engine.SoundManager.Play2DCue(national_anthem_cue);
        }

        /// <summary>
        /// Orders players by total medals: a selection sort, descending by gold, then silver, then
        /// bronze, followed by podium positions for the matching runners.
        /// </summary>
        private void SetPodiumMedals()
        {
            // CopyTo into a four-entry array needs PlayerConfigArray to hold no more than four
            // entries.
            m_game_screen.PlayerConfigArray.CopyTo(m_podium_medals, 0);
            
            // Each pass finds the best remaining player and swaps it into slot i; with gold counts
            // 1, 3, 3, 0 and silver 0, 1, 2, 0, the order becomes third, second, first, fourth.
            for (int i = 0; i < m_podium_medals.Length; i++)
            {
                int max_player = i;
                // Only strictly better counts replace the current best, so a full tie on all three
                // counts leaves the entry already earlier in the current order in front.
                for (int j = i+1; j < m_game_screen.PlayerConfigArray.Length; j++)
                {
                    if (m_podium_medals[j].m_gold_count > m_podium_medals[max_player].m_gold_count)
                    {
                        max_player = j;
                    }
                    else if (m_podium_medals[j].m_gold_count == m_podium_medals[max_player].m_gold_count)
                    {
                        if (m_podium_medals[j].m_silver_count > m_podium_medals[max_player].m_silver_count)
                        {
                            max_player = j;
                        }
                        else if (m_podium_medals[j].m_silver_count == m_podium_medals[max_player].m_silver_count)
                        {
                            if (m_podium_medals[j].m_bronze_count > m_podium_medals[max_player].m_bronze_count)
                            {
                                max_player = j;
                            }
                        }
                    }
                }

                // A swap happens only when a better player was found further down.
                if (max_player != i)
                {
                    PlayerSelectionScreen.PlayerConfig l_temp = m_podium_medals[i];
                    m_podium_medals[i] = m_podium_medals[max_player];
                    m_podium_medals[max_player] = l_temp;
                }
            }

            // Each table position is handed to the runner with the same player index, so runners
            // stand on the podium by championship rank.
            for (int i = 0; i < m_podium_medals.Length; i++)
            {
                for (int j = 0; j < m_runners.Length; j++)
                {
                    if (m_podium_medals[i].m_player_index == m_runners[j].PlayerIndex)
                    {
                        m_runners[j].SetPodiumPosition(i);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the championship table each frame and exits the game screen on Start.
        /// </summary>
        private void DisplayMedalsState(GameTime a_game_time)
        {
            // Each row lists gold, silver and bronze counts separated by two spaces, then the
            // nickname, moving down 55 pixels per row.
            Vector2 pos = CHAMPION_SHIP_PODIUM_TEXT_POSITION;
            m_blackbg.RenderOnScreen(CHAMPIONSHIP_BLACKBG_RECTANGLE);

            for (int i = 0; i < m_podium_medals.Length; i++)                   //affiche les classements et les flags et les medailles
            {
                StringBuilder l_player_name = new StringBuilder(m_podium_medals[i].m_gold_count.ToString());
                l_player_name.Append("  ");
                l_player_name.Append(m_podium_medals[i].m_silver_count);
                l_player_name.Append("  ");
                l_player_name.Append(m_podium_medals[i].m_bronze_count);
                l_player_name.Append("  ");
                l_player_name.Append(m_podium_medals[i].NickName);

                string l_player_name_string = l_player_name.ToString();
                m_engine.FontManager.DrawString(ref l_player_name_string, pos, FINAL_TIMES_COLOR, EvFontManager.EvFontAlignment.NONE, 0, FINAL_TIMES_SIZE);
                pos.Y += FINAL_TIMES_INTERLIGN;

                // These medal rectangles lie side by side in one row above the table, unlike the
                // stacked podium ones.
                if (i < 3)
                    m_medals_array[i].RenderOnScreen(CHAMPIONSHIP_MEDALS_ARRAY_RECTANGLE[i]);

                // Flags are indexed by country value, one per row.
                m_flags_array[(int)m_podium_medals[i].Country].RenderOnScreen(CHAMPIONSHIP_FLAG_ARRAY_RECTANGLE[i], Color.White, SpriteBlendMode.None);
            }

            string l_continue_string = ("Press Start to continue");
            m_engine.FontManager.DrawString(ref l_continue_string, START_TO_CONTINUE_TEXT_POSITION, Color.White, EvFontManager.EvFontAlignment.NONE, 0, 1f);

            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed)
            {
                m_game_screen.Exit();
            }
        }

        private void EndDisplayMedalsState()
        {

        }

        //Bad start State
        private void BeginBadStartEventState()
        {
            // The wait timer restarts on every entry, and the foul cue plays once.
            m_time_elapsed_since_bad_start = 0;
            m_engine.SoundManager.Play2DCue("foul");
        }

        private void BadStartEventState(GameTime a_game_time)
        {
            //on incremente de le compteur de temps
            m_time_elapsed_since_bad_start += (float)a_game_time.ElapsedGameTime.TotalSeconds;

            //si assez de temps s'est écoulé on reset l'affichage (commme au démarrage de l'évenement)
            if (m_time_elapsed_since_bad_start >= TIME_TO_WAIT_AFTER_A_BAD_START)
            {
                // After 5 seconds every runner is reset to its start state and the machine returns
                // to the countdown, which restarts from 5 seconds.
                m_FSM.GoToState(m_start_event_state);

                //On remet le runner au premier level
                for (int i = 0; i < m_runners.Length; i++)
                {
                    m_runners[i].SetStartEventState();
                }

                m_FSM.GoToState(m_start_event_state);
            }

            // Icons are drawn every frame of the wait, including the frame on which the timer
            // expires.
            DisplayBadStartIcons();
        }

        private void EndBadStartEventState()
        {
            
        }

        /// <summary>
        /// Called from outside when a bad start happens; the check keeps repeated reports during
        /// the wait from sending the machine to this state again.
        /// </summary>
        internal void SetBadStartState()
        {
            if (!IsBadStartState)
            {
                this.m_FSM.GoToState(m_bad_start_state);
            }
        }
               
        /// <summary>
        /// Straight-line placement: start position plus distance along the start direction, so a
        /// start at the origin with direction (1,0,0) after 40 metres gives (40,0,0); virtual so a
        /// derived event can bend the path.
        /// </summary>
        public virtual Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            Vector3 l_avatar_position = a_start_position + a_distance_run * a_start_direction;
            
            return l_avatar_position;
        }
        /// <summary>
        /// Only the translation row of the passed matrix changes; its rotation is kept.
        /// </summary>
        public virtual void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            a_avatar_orientation_matrix.Translation = a_avatar_position;
        }
        
        /// <summary>
        /// Fills all four slots with a PlayerRunner, the slot index doubling as the starting block
        /// ID and the PlayerConfigArray index.
        /// </summary>
        protected virtual void CreateAttendee()  //class permettant de gérer les temps des runners, utilisée pour l'affichage des scores (dans cette classe)
        {
            for (int i = 0; i < m_runners.Length; i++)
            {
                m_runners[i] = new PlayerRunner(
                                            m_engine,
                                            this,
                                            (EvSharedStruct.EvStartingBlockSettings.EvStartingEntityBlockID)i,
                                            m_game_screen.PlayerConfigArray[i].Avatar,
                                            m_game_screen.PlayerConfigArray[i].IsHuman,
                                            m_game_screen.PlayerConfigArray[i].NickName,
                                            m_game_screen.PlayerConfigArray[i].Country,
                                            m_event_type);
            }
        }

        /// <summary>
        /// Clearing the flag lets the next Update run the machine and runners again.
        /// </summary>
        internal void Resume()
        {
            m_paused = false;
        }

        //function who is called only when we choose to replay the event
        internal virtual void Restart()
        {
            // Resume first so the following frames run; every runner is restarted and reset before
            // the machine goes back to the countdown.
            this.Resume();

            for (int i = 0; i < m_runners.Length; i++)
            {
                m_runners[i].Restart();
                m_runners[i].SetStartEventState();
            }

            m_FSM.GoToState(m_start_event_state);
        }

        /// <summary>
        /// Returns the player's rank in m_ranked_runners, 0 for first; an unknown player returns 3,
        /// the same value as fourth place in a four-runner race.
        /// </summary>
        internal int GetMedalsForPlayer(PlayerIndex a_player_index)
        {
            for (int i = 0; i < m_ranked_runners.Length; i++)
            {
                if (m_ranked_runners[i].PlayerIndex == a_player_index)
                {
                    return i;
                }
            }

            // Falls through here when no ranked runner has that index, including before
            // SortPlayers has filled the array.
            return 3;
        }

        /// <summary>
        /// Switches to the championship medal table from outside this class.
        /// </summary>
        internal void DisplayMedals()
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

        /// <summary>
        /// Metres for each race type; any other value returns 0.
        /// </summary>
        internal static float GetDistanceAccordingToEvent(EventType a_event_type)
        {
            switch (a_event_type)
            {
                case EventType.DASH_100:
                    return 100;

                case EventType.DASH_200:
                    return 200;

                case EventType.DASH_400:
                    return 400;

                case EventType.HURDLE_110:
                    return 110;

                case EventType.HURDLE_400:
                    return 400;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Jumps straight to the podium, the same transition as the EndRace debug command.
        /// </summary>
        public void GotoPodiumState()
        {
            m_FSM.GoToState(m_podium_race_state);
        }

        /// <summary>
        /// These virtual members do nothing or return zero here and exist for derived events to
        /// override.
        /// </summary>
        internal virtual void SetNextAttendee()
        {
            
        }

        internal virtual void SetBestJump(float a_length, float a_angle, float a_speed)
        {
            
        }

        public virtual float BestHeightJumped
        {
            get
            {
                return 0;
            }
        }

        internal virtual float BestHumanAngle
        {
            get
            {
                return 0;
            }
        }

        internal virtual float BestHumanSpeed
        {
            get
            {
                return 0;
            }
        }

        internal virtual void DisplayAngle(float an_angle)
        {
        }

        internal virtual void RefereePlayValidTryAnimation()
        {
        }

        internal virtual void RefereePlayFoulTryAnimation(bool a_test_flag)
        {
        }

        internal virtual void DropBar(GameTime a_game_time)
        {
        }

        internal virtual void SetBarOnFloor()
        {
            
        }

        /// <summary>
        /// Base races return a zero position and zero parameter for any index.
        /// </summary>
        public virtual Vector3 GetHurdlePosition(int i)
        {
            return Vector3.Zero;
        }
        public virtual float GetHurdleParametricPosition(int i)
        {
            return 0;
        }

        //variables pour afficher les erreurs
        readonly static string BAD_START_ICON_FILE_NAME = "foul";
        /// <summary>
        /// One rectangle per runner slot, laid out as the four quadrants of the four-way split: x
        /// 480 or 1120, y 90 or 450.
        /// </summary>
        readonly static Rectangle[] BAD_START_ICON_RECTANGLE =
            {
                new Rectangle(480, 90, 64, 64),
                new Rectangle(1120, 90, 64, 64),
                new Rectangle(480, 450, 64, 64),
                new Rectangle(1120, 450, 64, 64)
            };

        /// <summary>
        /// Larger 128-pixel icon for the full single view.
        /// </summary>
        readonly static Rectangle ONE_PLAYER_BAD_START_ICON_RECTANGLE = new Rectangle(200, 90, 128, 128);
        /// <summary>
        /// Top and bottom slots for the horizontal two-player split; index 0 belongs to the default
        /// player.
        /// </summary>
        readonly static Rectangle[] TWO_PLAYERS_BAD_START_ICON_RECTANGLE =
            {
                new Rectangle(280, 90, 64, 64),
                new Rectangle(280, 450, 64, 64)
            };


        static readonly string DISQUALIFIED_ICON_FILE_NAME = "disqualified";
        /// <summary>
        /// Disqualified icons per slot, 256 pixels wide, following the same quadrant layout.
        /// </summary>
        readonly static Rectangle[] DISQUALIFIED_ICON_RECTANGLE =
            {
                new Rectangle(210, 70, 256, 256),
                new Rectangle(850, 70, 256, 256),
                new Rectangle(210, 410, 256, 256),
                new Rectangle(850, 410, 256, 256)
            };

        /// <summary>
        /// Single-player disqualified icon, 512 pixels wide.
        /// </summary>
        readonly static Rectangle ONE_PLAYER_DISQUALIFIED_ICON_RECTANGLE = new Rectangle(150, 90, 512, 512);
        readonly static Rectangle[] TWO_PLAYERS_DISQUALIFIED_ICON_RECTANGLE =
            {
                new Rectangle(210, 70, 256, 256),
                new Rectangle(210, 410, 256, 256)
            };

        //Infos sur le chrono on page top
        readonly static string CHRONO_BG_FILE_NAME = "chronoBack";
        /// <summary>
        /// Clock background in the upper right for one human; CHRONO_BG_RECTANGLE centres it where
        /// the split views meet.
        /// </summary>
        readonly static Rectangle ONE_PLAYER_CHRONO_BG_RECTANGLE = new Rectangle(670, 86, 378, 72);
        readonly static Rectangle CHRONO_BG_RECTANGLE = new Rectangle(451, 324, 378, 72);

        readonly static string BLACKBG_FILE_NAME = "blackBG";
        /// <summary>
        /// Black panels behind the podium results and the championship table.
        /// </summary>
        readonly static Rectangle BLACKBG_PODIUM_RESULTS_RECTANGLE = new Rectangle(120, 325, 1040, 265);
        readonly static Rectangle CHAMPIONSHIP_BLACKBG_RECTANGLE = new Rectangle(120, 290, 1040, 265);
        /// <summary>
        /// Start-results panel and the matching text and flag positions below are made available to
        /// derived events.
        /// </summary>
        readonly protected static Rectangle BLACKBG_START_RESULTS_RECTANGLE = new Rectangle(240, 140, 800, 265);

        /// <summary>
        /// Text positions for the chronometer, match the clock backgrounds above.
        /// </summary>
        readonly private Vector2 CHRONOMETER_POSITION = new Vector2(480, 326);
        readonly private Vector2 ONE_PLAYER_CHRONOMETER_POSITION = new Vector2(700, 90);
        readonly protected Vector2 PODIUM_EVENT_RESULTS_DISPLAY_POSITION = new Vector2(340, 345);
        readonly protected Vector2 START_EVENT_RESULTS_DISPLAY_POSITION = new Vector2(340, 160);
        protected readonly Color FINAL_TIMES_COLOR = Color.Yellow;
        protected const float FINAL_TIMES_SIZE = 0.7f;
        /// <summary>
        /// Vertical spacing between result rows; the medal and flag rectangles step by the same 55
        /// pixels.
        /// </summary>
        protected const float FINAL_TIMES_INTERLIGN = 55;
        readonly protected Color CHRONOMETER_COLOR = Color.Gainsboro;

        /// <summary>
        /// Gold, silver and bronze texture names, matching ranks 0 to 2.
        /// </summary>
        readonly static string[] MEDALS_ARRAY_FILE_NAMES =
            {
                "medalGold",
                "medalSilver",
                "medalBronze"
            };
        /// <summary>
        /// Stacked at y 345, 400 and 455 beside the podium results.
        /// </summary>
        readonly protected static Rectangle[] MEDALS_ARRAY_RECTANGLE =
            {
                new Rectangle(160, 345, 55, 55),
                new Rectangle(160, 400, 55, 55),
                new Rectangle(160, 455, 55, 55),
            };

        /// <summary>
        /// Laid out in one row above the championship table, one per medal column.
        /// </summary>
        readonly static Rectangle[] CHAMPIONSHIP_MEDALS_ARRAY_RECTANGLE =
            {
                new Rectangle(245, 290, 55, 55),
                new Rectangle(295, 290, 55, 55),
                new Rectangle(345, 290, 55, 55),
            };

        /// <summary>
        /// Four rows, one per rank, 55 pixels apart from y 350.
        /// </summary>
        readonly protected static Rectangle[] FLAG_ARRAY_PODIUM_RECTANGLE =
            {
                new Rectangle(240, 350, 64, 52),
                new Rectangle(240, 405, 64, 52),
                new Rectangle(240, 460, 64, 52),
                new Rectangle(240, 515, 64, 52)
            };

        /// <summary>
        /// Start-screen flag rows, 55 pixels apart from y 165.
        /// </summary>
        readonly protected static Rectangle[] FLAG_ARRAY_START_RECTANGLE =
            {
                new Rectangle(250, 165, 64, 52),
                new Rectangle(250, 220, 64, 52),
                new Rectangle(250, 275, 64, 52),
                new Rectangle(250, 330, 64, 52)
            };

        /// <summary>
        /// Championship flag rows, 55 pixels apart from y 350.
        /// </summary>
        readonly static Rectangle[] CHAMPIONSHIP_FLAG_ARRAY_RECTANGLE =
            {
                new Rectangle(160, 350, 64, 52),
                new Rectangle(160, 405, 64, 52),
                new Rectangle(160, 460, 64, 52),
                new Rectangle(160, 515, 64, 52)
            };


        /// <summary>
        /// Camera settings applied when the podium state begins.
        /// </summary>
        readonly private Vector3 CAMERA_PODIUM_OFFSET = new Vector3(-0.35f, 1.25f, 5.3f);
        readonly private Vector3 CAMERA_PODIUM_TARGET_OFFSET = new Vector3(0, 0, 0.0f);
        readonly private Vector3 CAMERA_PODIUM_TARGET_POSITION = new Vector3(22.5f, .35f, -7f);
        readonly private Vector2 CHAMPION_SHIP_PODIUM_TEXT_POSITION = new Vector2(255, 345);

        /// <summary>
        /// World record text sits just above the clock in each layout.
        /// </summary>
        static readonly protected Vector2 ONE_PLAYER_WORLD_RECORD_POSITION = new Vector2(800, 70);
        static readonly protected Vector2 WORLD_RECORD_POSITION = new Vector2(527, 296);
        static readonly protected float WORLD_RECORD_FONT_SIZE = 0.5f;
        readonly static private Vector2 START_TO_CONTINUE_TEXT_POSITION = new Vector2(340, 615);
        readonly static private Vector2 NEW_WORLD_RECORD_TEXT_POSITION = new Vector2(575, 50);

        /// <summary>
        /// Both firework emitters use these stadium positions.
        /// </summary>
        readonly static private Vector3 FIREWORKS_POS = new Vector3(21.57383f, 3.42f, -7.039733f);
        readonly static private Vector3 FIREWORKS_POS_2 = new Vector3(21.57383f, 3.42f, -7.039733f);

        //variables pour le temps du bad start
        const float TIME_TO_WAIT_AFTER_A_BAD_START = 5;

        //constantes très peu utilisée
        public const int MAX_PLAYERS_COUNT = 4;
        /// <summary>
        /// Name of the world created in the constructor.
        /// </summary>
        private const string STADIUM_FILE_NAME = "Dash100Event";
        private const float CHRONOMETER_FONT_SIZE = 1;
        /// <summary>
        /// Seconds of countdown before the race state is entered.
        /// </summary>
        private const float COUNTDOWN_LENGTH = 5;

        //les states
        protected EvFSMTemplate<Dash100Event> m_FSM;

        // The STATES
        private EvStateTemplate<Dash100Event> m_start_event_state;
        /// <summary>
        /// Each state is built and registered in the constructor; transitions compare against these
        /// references.
        /// </summary>
        private EvStateTemplate<Dash100Event> m_race_event_state;
        private EvStateTemplate<Dash100Event> m_podium_race_state;
        private EvStateTemplate<Dash100Event> m_bad_start_state;

        private EvStateTemplate<Dash100Event> m_display_medals_state;

        //le pointeur vers le content manager
        protected ContentManager m_content_manager = null;
        //textures pour chaque érreur (pour un joueur seulement)
        private EvTexture m_bad_start_icon;
        //textures pour chaque disqualification (pour un joueur seulement)
        private EvTexture m_disqualifed_icon;

        //textures des overlays
        protected EvTexture m_blackbg;
        private EvTexture m_chrono_bg;
        /// <summary>
        /// Ten flags, one per country value 0 to 9.
        /// </summary>
        protected EvTexture[] m_flags_array = new EvTexture[10];
        protected EvTexture[] m_medals_array;
        /// <summary>
        /// Runners in player slot order, created by CreateAttendee.
        /// </summary>
        protected Dash100mRunner[] m_runners = new Dash100mRunner[MAX_PLAYERS_COUNT];
        /// <summary>
        /// Holds nulls until SortPlayers first runs, which happens when the podium state begins.
        /// </summary>
        protected Dash100mRunner[] m_ranked_runners = new Dash100mRunner[MAX_PLAYERS_COUNT];    //m_runners réorganisé sur base de leur temps de finish

        /// <summary>
        /// Set through NewWorldRecord and read by the podium state for fireworks and the blinking
        /// text.
        /// </summary>
        private bool m_new_world_record = false;

        /// <summary>
        /// Player configurations ordered by championship medals, filled by SetPodiumMedals.
        /// </summary>
        private PlayerSelectionScreen.PlayerConfig[] m_podium_medals = new PlayerSelectionScreen.PlayerConfig[MAX_PLAYERS_COUNT];

        protected EvEngine m_engine = null;
        /// <summary>
        /// Grows only during the race state and is reset to zero by StartChronometer.
        /// </summary>
        private TimeSpan m_chronometer; //le chronometre. On le démarre lorsqu'il le faut
        private bool m_chronometer_started = false;
        private TimeSpan m_countdown;
        protected GameScreen.GameScreen m_game_screen = null;
        /// <summary>
        /// Seconds spent in the bad start state, compared against the 5 second wait.
        /// </summary>
        private float m_time_elapsed_since_bad_start = 0;
        /// <summary>
        /// Counted once in the constructor and used for split-screen and HUD placement.
        /// </summary>
        protected int m_human_players_count = 0;

        // The PARTICLES

        protected Calvovio.EvGraphics.EvParticles.EvParticlesSystem m_particle_system_fireworks;
        /// <summary>
        /// The emitters are updated during the podium and stopped when it ends.
        /// </summary>
        protected Calvovio.EvGraphics.EvParticles.EvParticlesSystem m_particle_system_fireworks_2;
        protected Calvovio.EvGraphics.EvParticles.EvParticlesEmitter m_particle_emitter_fireworks;
        protected Calvovio.EvGraphics.EvParticles.EvParticlesEmitter m_particle_emitter_fireworks_2;

        //Variables associées à la gestion d'un event
        private bool m_paused = false;
        /// <summary>
        /// Set once from the event type in the constructor and used to pick the world record slot.
        /// </summary>
        private float m_distance_to_run;
        protected string m_event_name;
        protected GameScreen.EventType m_event_type;

        protected bool m_referee_flag_shown = false;
    }
}
