/*
 * Runs one track racer as a game component whose per-frame work is driven by a four-state machine:
 * start, race, bad start and podium. Update steps the state machine first, then moves the dust
 * emitter to the avatar's new world matrix and position. The start state waits for a button press
 * from a human, or for a random delay after the gun from an AI. The race state turns speed into
 * distance, asks the event for the matching position and orientation, and keeps the camera
 * following. CompareTo and SetPodiumPosition rank runners afterwards, update saved records and
 * pose each avatar on its podium block.
 */
#region

using System;
using System.Diagnostics;
using AvatarHurdle.GameScreen;
using Calvovio;
using Calvovio.EvCameras;
using Calvovio.EvDebug;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;

#endregion

namespace AvatarHurdle.Game.GameObject
{
    internal class Dash100mRunner : DrawableGameComponent, IEvFSMObject, IComparable
    {
        #region constants

        protected const float SPEED_SUBTRACTED               = 0.998f;
        protected const float SPEED_MINIMUM = 5f;
        protected const byte AI_DIFFICULTY = 3;
        protected const float START_SPEED  = 5f;
        protected const float TIME_TO_BLEND_WITHIN_START_AND_RUN = 0.25f;

        /// <summary>
        /// Each of the three speed tables has eight entries, in the same order as the labels placed
        /// between the values.
        /// </summary>
        protected static readonly float[] SPEED_THRESHOLD = new[]
        {
            10.43f, /*NPC_MARCHE_RAPIDE*/10.42f, /*NPC_MARCHE_RAPIDE_2*/ 9.26f, /*NPC_MARCHE_LENTE*/7.77f, /*NPC_MARCHE_LENTE_2*/
            6.27f, /*NPC_TROTTINE*/7.27f, /*HUMAN_MARCHE_RAPIDE*/10.43f, /*HUMAN_MARCHE_RAPIDE_2*/9.26f /*HUMAN_MARCHE_LENTE*/
        };

        protected static readonly float[] SPEED_ADDED_BELOW_THRESHOLD = new[]
        {
            0.42f, /*NPC_MARCHE_RAPIDE*/0.36f, /*NPC_MARCHE_RAPIDE_2*/ 0.24f, /*NPC_MARCHE_LENTE*/0.27f, /*NPC_MARCHE_LENTE_2*/
            0.07f, /*NPC_TROTTINE*/0.17f, /*HUMAN_MARCHE_RAPIDE*/0.42f, /*HUMAN_MARCHE_RAPIDE_2*/0.24f /*HUMAN_MARCHE_LENTE*/
        };

        protected static readonly float[] SPEED_ADDED_ABOVE_THRESHOLD = new[]
        {
            0.07f, /*NPC_MARCHE_RAPIDE*/0.06f, /*NPC_MARCHE_RAPIDE_2*/ 0.04f, /*NPC_MARCHE_LENTE*/0.027f, /*NPC_MARCHE_LENTE_2*/
            0.037f, /*NPC_TROTTINE*/0.027f, /*HUMAN_MARCHE_RAPIDE*/0.07f, /*HUMAN_MARCHE_RAPIDE_2*/0.04f /*HUMAN_MARCHE_LENTE*/
        };

        private const float BAD_START_RUN_DURATION = 0.5f;
        protected const float END_RACE_RUN_DURATION = 1.5f;
        private const float STOP_RUNNING_SPEED_FACTOR                     = 0.96f;
        private const float STOP_RUNNING_ANIMATION_BLENDING_TIME          = 0.45f;
        private const float PLAYER_CHRONO_FONT_SIZE = 0.8f;

        public const float ANIMATION_SPEED_FACTOR = 0.2f;

        /// <summary>
        /// Position 1 is the starting-blocks crouch used by ResetToStartPosition; other code
        /// indexes this table with an AvatarAnimation value cast to int.
        /// </summary>
        public static readonly string[] ANIMATIONS_NAME =
        {
            "run",
            "anim_startingblocks",
            "longjump",
            "longjump02",
            "idle_arbitre",
            "arbitre_white_flag",
            "arbitre_red_flag",
            "highjump",
            "highjump_2",
            "triplejump01",
            "triplejump02",
            "triplejump03",
            "hurdle_no_jump",
            "hurdle_jump",
            "hurdle_fail"
        };


        private static readonly Color BAD_START_TEXT_COLOR = Color.Red;
        private const float BAD_START_TEXT_SIZE = 1.0f;

        /// <summary>
        /// Range for the random start delay given to AI runners. MIN_START_SHIFT also caps the
        /// random jitter that StopRunning adds to its wait.
        /// </summary>
        private const float MIN_START_SHIFT = 0.1f;
        private const float MAX_START_SHIFT = 0.7f;
        /// <summary>
        /// Seconds after entering the start state before any press or gun can start the runner.
        /// </summary>
        protected const float TIME_TO_WAIT_AFTER_LOADING = 1.5f;

        #endregion

        #region attributes

        /// <summary>
        /// Indexed by m_player_index, so the block ID given to the constructor must lie within the
        /// array length set there.
        /// </summary>
        protected readonly Vector3[] CAMERA_OFFSET;
        protected readonly Vector3[] CAMERA_TARGET_OFFSET;

        // State Machine
        protected EvFSMTemplate<Dash100mRunner> m_FSM;
        EvStateTemplate<Dash100mRunner> m_start_event_state;

        EvStateTemplate<Dash100mRunner> m_race_event_state;
        EvStateTemplate<Dash100mRunner> m_podium_race_state;
        EvStateTemplate<Dash100mRunner> m_bad_start_state;

        protected EvStartingBlock m_starting_block;
        protected Microsoft.Xna.Framework.PlayerIndex m_player_index;
        protected EvAvatar m_avatar;
        protected bool m_is_running;
        protected EvEngine m_engine;
        protected float m_distance_run;
        protected float m_best_runner_distance_run;
        protected EvBaseCamera m_camera;
        protected float m_avatar_speed;
        TimeSpan m_final_time;
        bool m_final_time_stored;
        protected Dash100Event m_event;
        protected EvStartingBlockSettings.EvStartingEntityBlockID m_starting_block_id;
        /// <summary>
        /// Set on the first false start and kept until Restart or the podium. A second false start
        /// while it is set marks the runner wiped out instead.
        /// </summary>
        bool m_bad_start;
        protected bool m_wiped_out;
        protected bool m_stop_running_animation_played;
        /// <summary>
        /// True only for the runner whose own early press triggered the current bad start; it
        /// chooses the animation BadStartState ends on.
        /// </summary>
        bool m_is_guilty;
        /// <summary>
        /// Shared timer that StopRunning uses both after a false start and after the finish line.
        /// </summary>
        protected float m_time_elapsed_since_bad_start;

        protected bool m_is_human;
        protected string m_nick_name;
        /// <summary>
        /// Counts down once the event has started; an AI runner leaves the blocks when it reaches
        /// zero.
        /// </summary>
        protected float m_time_to_wait_after_start;
        protected bool m_is_stopping_running;
        protected float m_distance_to_run;
        PlayerSelectionScreen.PlayerCountry m_country;

        protected EvParticlesSystem m_particle_system;
        protected EvParticlesEmitter m_particle_emitter;

        protected float m_time_elpased_since_loading;

        protected bool m_A_button_pressed;
        protected bool m_B_button_pressed;
        protected int m_event_index;
        protected int m_button_pressed_count;
        protected float m_debug_race_duration;
        protected bool m_can_update;

        #endregion

        #region constructor

        /// <summary>
        /// Name of the dust particle system that follows each runner.
        /// </summary>
        const string DUST_PARTICLES_NAME = "dust";

        /// <summary>
        /// Runner a_ID (lane and pad) of a_event, on a_avatar, running the distance of a_event_type.
        /// </summary>
        public Dash100mRunner(EvEngine a_engine, Dash100Event a_event, EvStartingBlockSettings.EvStartingEntityBlockID a_ID, EvAvatar a_avatar,
                              bool a_is_human, string a_nick_name, PlayerSelectionScreen.PlayerCountry a_country, EventType a_event_type)
            : base(a_engine.Game)
        {
            m_engine = a_engine;
            m_event = a_event;
            m_starting_block_id = a_ID;
            // The lane ID doubles as the gamepad index, the camera-manager index and the lane
            // index passed to the event's position maths.
            m_player_index = (Microsoft.Xna.Framework.PlayerIndex)a_ID;
            m_avatar = a_avatar;
            m_is_human = a_is_human;
            m_nick_name = a_nick_name;
            m_country = a_country;
            // Target distance that Finished and RaceEventState compare against;
            // ResetToStartPosition also uses it to pick the warm-up block set.
            m_distance_to_run = Dash100Event.GetDistanceAccordingToEvent(a_event_type);

            // One offset per camera manager (0 to 5): behind and above the runner, looking at its head.
            CAMERA_OFFSET = new Vector3[6];
            CAMERA_TARGET_OFFSET = new Vector3[6];
            for (int i = 0; i < CAMERA_OFFSET.Length; i++)
            {
                CAMERA_OFFSET[i] = new Vector3(0.0f, 2.0f, -5.0f);
                CAMERA_TARGET_OFFSET[i] = new Vector3(0.0f, 1.8f, 0.0f);
            }

            // The first press that counts is A: it needs B to be the last one pressed.
            m_B_button_pressed = true;

            // Each state is built once with its enter, per-frame and exit callbacks; later
            // transitions reuse these same objects.
            m_FSM = new EvFSMTemplate<Dash100mRunner>(this);
            m_start_event_state = new EvStateTemplate<Dash100mRunner>();
            m_start_event_state.Set(this, BeginStartEventState, StartEventState, EndStartEventState);
            m_race_event_state = new EvStateTemplate<Dash100mRunner>();
            m_race_event_state.Set(this, BeginRaceEventState, RaceEventState, EndRaceEventState);
            m_podium_race_state = new EvStateTemplate<Dash100mRunner>();
            m_podium_race_state.Set(this, BeginPodiumEventState, PodiumEventState, EndPodiumEventState);
            m_bad_start_state = new EvStateTemplate<Dash100mRunner>();
            m_bad_start_state.Set(this, BeginBadStartState, BadStartState, EndBadStartState);

            // The particle system is owned by this runner and released in Dispose. The emitter
            // wraps it and is moved every Update.
            m_particle_system = a_engine.CreateParticleSystem(DUST_PARTICLES_NAME, a_event.ContentManager);
            m_particle_emitter = new EvParticlesEmitter(m_particle_system);
        }

        #endregion

        #region accessors

        internal EvAvatar Avatar
        {
            get { return m_avatar; }
        }


        public float AvatarSpeed
        {
            get { return m_avatar_speed; }
            protected set { m_avatar_speed = value; }
        }


        public PlayerSelectionScreen.PlayerCountry Country
        {
            get { return m_country; }
        }

        public float DistanceRun
        {
            get { return m_distance_run; }
        }

        /// <summary>
        /// Returns 0 here; SetPodiumPosition compares it against the jump records, so those records
        /// only change when a subclass overrides it.
        /// </summary>
        public virtual float BestJump
        {
            get { return 0f; }
        }

        /// <summary>
        /// Writable from outside; ResetToStartPosition sets it back to 0.
        /// </summary>
        public float BestRunnerEventDistanceRun
        {
            get { return m_best_runner_distance_run; }
            set { m_best_runner_distance_run = value; }
        }

        public bool IsHuman
        {
            get { return m_is_human; }
        }

        public bool IsRunning
        {
            get { return m_is_running; }
            protected set { m_is_running = value; }
        }

        protected bool IsStoppingRunning
        {
            get { return m_is_stopping_running; }
        }

        /// <summary>
        /// True once the target distance is covered or the runner is wiped out, so a wiped-out
        /// runner counts as done without crossing the line.
        /// </summary>
        public virtual bool Finished
        {
            get { return (m_distance_run >= m_distance_to_run) || m_wiped_out; }
        }

        public TimeSpan FinalTime
        {
            get { return m_final_time; }
        }

        public bool HasDoneBadStart
        {
            get { return m_bad_start; }
        }

        public string NickName
        {
            get { return m_nick_name; }
        }

        public Microsoft.Xna.Framework.PlayerIndex PlayerIndex
        {
            get { return m_player_index; }
        }

        public Vector3 Position
        {
            get { return m_avatar.Position; }
        }


        public bool Wipeout
        {
            get { return m_wiped_out; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Must run before the event enters its bad-start state. Once the event reports that state
        /// this method changes nothing, which is why BeginBadStartState calls it before
        /// SetBadStartState.
        /// </summary>
        void CheckForBadStart()
        {
            if (m_event.IsBadStartState == false)
            {
                if (m_bad_start == false)
                {
                    m_bad_start = true;
                }
                else
                {
                    m_wiped_out = true;
                }
            }
        }


        public override void Initialize()
        {
            InitCamera();

            base.Initialize();
        }


        /// <summary>
        /// Puts the avatar back on its lane's block, clears race progress and points the camera
        /// behind it. An AI runner draws a new delay between 0.1 and 0.7 s, while a human keeps
        /// whatever value it had.
        /// </summary>
        public virtual void ResetToStartPosition(byte a_current_player_index)
        {
            m_time_elpased_since_loading = 0f;

            if (m_is_human == false)
            {
                m_time_to_wait_after_start = EvRandom.GetRandomFloat(MIN_START_SHIFT, MAX_START_SHIFT);
            }

            m_is_guilty = false;

            ResetFinalTime();

            // Any distance not matched below keeps the enum's zero value. The comparisons are
            // exact float equality against the event distance constants.
            EvStartingBlockSettings.EvStartingBlockType starting_block_type = 0;
            if (m_distance_to_run == RunnerEvent.EVENT_200)
            {
                starting_block_type = EvStartingBlockSettings.EvStartingBlockType.EVT_200_WARM_UP;
            }
            else if (m_distance_to_run == RunnerEvent.EVENT_400)
            {
                starting_block_type = EvStartingBlockSettings.EvStartingBlockType.EVT_400_WARM_UP;
            }
            else if (m_distance_to_run == Hurdle110Event.HURDLE_EVENT_110)
            {
                starting_block_type = EvStartingBlockSettings.EvStartingBlockType.EVT_110_HURDLE_WARM_UP;
            }
            m_starting_block =
                m_engine.GetStartingBlock(
                    starting_block_type,
                    m_starting_block_id);
            // With no block found, the avatar keeps its previous world matrix.
            if (m_starting_block != null)
            {
                m_avatar.World = m_starting_block.World;
            }

            // A runner already wiped out waits in a knocked-out pose instead of the crouch, and
            // StartEventState will not let it start.
            if (!m_wiped_out)
            {
                m_avatar.PlayAnimation(ANIMATIONS_NAME[1], true, 0.5F);
            }
            else
            {
                m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HARDFAN_KO, true, 0.5F);
            }
            m_avatar.CurrentAnimationSpeedFactor = 1f;
            if (m_camera != null)
            {
                m_camera.TargetPosition = m_avatar.Position;
                // TransformNormal rotates the local offsets by the avatar's orientation without
                // adding its translation, so the camera sits behind the runner whichever way the
                // block faces.
                m_camera.TargetShift =
                    Vector3.TransformNormal(CAMERA_TARGET_OFFSET[(int)m_player_index], m_avatar.World);
                m_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET[(int)m_player_index], m_avatar.World);
            }
            m_is_running = false;
            m_distance_run = 0f;
            m_best_runner_distance_run = 0;
            m_is_stopping_running = false;
            m_particle_system.Visible = false;
        }


        /// <summary>
        /// Chooses the camera manager from the number of human players. With three or more, every
        /// runner, AI included, takes the manager matching its own index. With one human, only that
        /// human takes manager 0. Otherwise the default-index human takes manager 4 and any other
        /// human takes manager 5. A runner that gets nothing keeps its earlier m_camera, which may
        /// be null.
        /// </summary>
        protected virtual void InitCamera()
        {
            if (m_event.HumanPlayersCount >= 3)
            {
                m_camera = m_engine.GetCameraManager((int)m_player_index).GetCamera(EvCameraManager.CameraType.RUN_CLOSE_CAMERA);

                // A fresh GameTime is passed because the camera switch happens outside the game
                // loop's timing.
                m_engine.SetNextCameraState(EvCameraManager.CameraType.RUN_CLOSE_CAMERA, new GameTime(), (int)m_player_index);
            }
            else if (m_event.HumanPlayersCount == 1)
            {
                if (m_is_human)
                {
                    m_camera = m_engine.GetCameraManager(0).GetCamera(EvCameraManager.CameraType.RUN_CLOSE_CAMERA);

                    m_engine.SetNextCameraState(EvCameraManager.CameraType.RUN_CLOSE_CAMERA, new GameTime(), 0);
                }
            }
            else
            {
                if (m_is_human)
                {
                    if (m_player_index == Calvovio.EvEngine.DefaultPlayerIndex)
                    {
                        m_camera =
                            m_engine.GetCameraManager(4).GetCamera(EvCameraManager.CameraType.RUN_CLOSE_CAMERA);
                        m_engine.SetNextCameraState(EvCameraManager.CameraType.RUN_CLOSE_CAMERA, new GameTime(),
                            4);
                    }
                    else
                    {
                        m_camera = m_engine.GetCameraManager(5).GetCamera(EvCameraManager.CameraType.RUN_CLOSE_CAMERA);
                        m_engine.SetNextCameraState(EvCameraManager.CameraType.RUN_CLOSE_CAMERA, new GameTime(),
                            5);
                    }
                }
            }
        }


        public override void Update(GameTime gameTime)
        {
            // The state machine runs first so the emitter below follows the position computed this
            // frame.
            m_FSM.Update(gameTime);

            m_particle_emitter.Orientation = m_avatar.World;
            m_particle_emitter.Update(gameTime, Position);

            base.Update(gameTime);
        }

        #region FSM state

        /// <summary>
        /// Entry point for the state machine; it jumps straight to the start state.
        /// </summary>
        public virtual void StateInitial(GameTime a_GameTime)
        {
            m_FSM.GoToState(m_start_event_state);
        }

        #region start event

        protected void BeginStartEventState()
        {
            // The argument is not read by ResetToStartPosition in this class.
            ResetToStartPosition(0);
            InitCamera();
        }


        protected void StartEventState(GameTime a_game_time)
        {
            // The counter is reset in ResetToStartPosition, so every return to the start state
            // restarts the 1.5 s wait.
            m_time_elpased_since_loading += (float)a_game_time.ElapsedGameTime.TotalSeconds;
            if (!m_wiped_out && m_time_elpased_since_loading > TIME_TO_WAIT_AFTER_LOADING)
            {
                if (m_is_human)
                {
                    // Either face button starts a human runner, and so does a press before the
                    // gun. The running animation and START_SPEED are applied before the state
                    // checks below.
                    if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed || EvGamePadsManager.GetGamePad(m_player_index).BJustPressed)
                    {
                        m_avatar.PlayAnimation(ANIMATIONS_NAME[(int)AvatarAnimation.RUN], true,
                                               TIME_TO_BLEND_WITHIN_START_AND_RUN);
                        m_is_running = true;
                        AvatarSpeed = START_SPEED;
                        m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;
                        // While the event is already in its bad-start state, the press changes
                        // only the animation and speed; no transition is made.
                        if (m_event.IsBadStartState == false)
                        {
                            if (m_event.Started)
                            {
                                m_FSM.GoToState(m_race_event_state);
                            }
                            else
                            {
                                if (m_wiped_out == false)
                                {
                                    // An early press makes this runner the guilty one;
                                    // BeginBadStartState then counts the offence through
                                    // CheckForBadStart.
                                    m_is_guilty = true;
                                    m_FSM.GoToState(m_bad_start_state);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (m_event.Started)
                    {
                        // The countdown is checked before it is decreased. For example, with a 0.3
                        // s delay at 60 frames per second, it reaches about zero after roughly 18
                        // started frames, and the runner leaves on the next one.
                        if (m_time_to_wait_after_start <= 0f)
                        {
                            m_avatar.PlayAnimation(ANIMATIONS_NAME[(int)AvatarAnimation.RUN], true,
                                TIME_TO_BLEND_WITHIN_START_AND_RUN);
                            m_is_running = true;
                            AvatarSpeed = START_SPEED;
                            m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;
                            m_FSM.GoToState(m_race_event_state);

                        }
                        m_time_to_wait_after_start -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    }
                }
            }
        }


        protected void EndStartEventState()
        {
        }

        #endregion

        #region race event

        void BeginRaceEventState()
        {
            // The emitter is started from the current position, which is the block position set by
            // ResetToStartPosition.
            m_particle_emitter.Start(Position, new GameTime());

            // Clearing these flags and the shared timer lets StopRunning run its finish sequence
            // from zero even after an earlier bad start.
            m_is_stopping_running = false;
            m_stop_running_animation_played = false;
            m_time_elapsed_since_bad_start = 0f;
            m_particle_system.Visible = true;
        }


        void RaceEventState(GameTime a_game_time)
        {
            if (m_wiped_out == false)
            {
                // Movement stops once the stop animation has been blended in, so the runner keeps
                // moving while slowing down past the line.
                if (m_is_running && m_stop_running_animation_played == false)
                {
                    CalculateAvatarPosition(a_game_time);
                    if (m_distance_run >= m_distance_to_run)
                    {
                        // StoreFinalTime keeps only the first crossing, although this branch runs
                        // on every frame until the victory blend starts.
                        StoreFinalTime();
                        StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.VICTORY1,
                            END_RACE_RUN_DURATION);
                        m_engine.SoundManager.Play2DCue("crowd_cheer");
                    }
                }
            }
            else
            {
                // A wiped-out runner gets a one-hour time every frame, which puts it behind any
                // real finishing time.
                m_final_time = TimeSpan.FromHours(1);
            }
        }


        /// <summary>
        /// The stored flag makes the chronometer reading taken on the first call final until
        /// ResetFinalTime runs.
        /// </summary>
        void StoreFinalTime()
        {
            if (m_final_time_stored == false)
            {
                m_final_time = m_event.Chronometer;
                m_final_time_stored = true;
            }
        }

        void ResetFinalTime()
        {
            m_final_time = TimeSpan.Zero;
            m_final_time_stored = false;
        }


        /// <summary>
        /// Needs m_starting_block from ResetToStartPosition, which is dereferenced here without a
        /// check. Distance grows by speed times frame time; for example, speed 5 at 1/60 s adds
        /// about 0.083 per frame, and the animation plays at 5 × 0.2 = 1.0.
        /// </summary>
        protected void CalculateAvatarPosition(GameTime a_game_time)
        {
            m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;

            float elapsed = (float)a_game_time.ElapsedGameTime.TotalSeconds * m_avatar_speed;
            m_distance_run += elapsed;
            Vector3 new_position =
                m_event.CalculateAvatarPosition(
                (int)m_player_index, m_distance_run, m_starting_block.Position,
                m_starting_block.World.Forward);
            Matrix new_world = m_avatar.World;
            // The current world matrix is passed by reference as the starting point, and the event
            // overwrites it for the new distance and lane.
            m_event.CalculateAvatarWorld(ref new_world, new_position, m_distance_run, (int)m_player_index);
            m_avatar.World = new_world;
            UpdateAvatarCamera();
        }

        /// <summary>
        /// Same offsets as in ResetToStartPosition, recomputed from the new world matrix each frame
        /// so the camera turns with the runner on curved lanes.
        /// </summary>
        internal virtual void UpdateAvatarCamera()
        {
            if (m_camera != null)
            {
                m_camera.TargetShift =
                    Vector3.TransformNormal(CAMERA_TARGET_OFFSET[(int) m_player_index], m_avatar.World);
                m_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET[(int) m_player_index], m_avatar.World);
                m_camera.TargetPosition = m_avatar.Position;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (m_particle_system != null)
            {
                // Setting the field to null makes a second Dispose skip the release.
                m_particle_system.Dispose();
                m_particle_system = null;
            }
            base.Dispose(disposing);
        }


        void EndRaceEventState()
        {
            m_particle_emitter.Stop();

            // Clearing the flag here means leaving the race state always reports the runner as
            // stopped.
            m_is_running = false;
        }

        #endregion

        #region podium eventstate

        /// <summary>
        /// Clearing these flags lets the next race start clean. SetPodiumPosition checks
        /// m_wiped_out for records before it enters this state.
        /// </summary>
        void BeginPodiumEventState()
        {
            m_wiped_out = false;
            m_bad_start = false;
            m_particle_system.Visible = false;
        }


        void PodiumEventState(GameTime a_game_time)
        {
        }


        void EndPodiumEventState()
        {
        }

        #endregion

        #region bad start eventstate

        /// <summary>
        /// Starts the runner moving at START_SPEED so it can coast to a stop. The shared timer and
        /// stop flag are cleared for StopRunning.
        /// </summary>
        void BeginBadStartState()
        {
            m_avatar.PlayAnimation(ANIMATIONS_NAME[(int)AvatarAnimation.RUN], true,
                                   TIME_TO_BLEND_WITHIN_START_AND_RUN);
            m_is_running = true;
            AvatarSpeed = START_SPEED;
            m_time_elapsed_since_bad_start = 0f;
            m_stop_running_animation_played = false;

            CheckForBadStart();
            // Called after CheckForBadStart; the reverse order would make the check see the
            // bad-start state and skip the count.
            m_event.SetBadStartState();
            m_particle_system.Visible = true;
        }


        /// <summary>
        /// Called every frame while stopping. Speed drops to 96% per call and is zeroed below 0.01,
        /// for example 10 → 9.6 → 9.216 and so on. After the wait plus up to 0.1 s of random
        /// jitter, the given animation is blended in once. At the finish, with a 1.5 s wait at 60
        /// fps, roughly 90 frames pass and speed is near 10 × 0.96^90 ≈ 0.25 when the victory
        /// animation starts.
        /// </summary>
        protected void StopRunning(GameTime a_game_time,
                                   EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset
                                       an_animation_to_blend,
                                   float a_time_to_wait_before_blending)
        {
            m_is_stopping_running = true;
            if (AvatarSpeed >= 0.01f)
            {
                AvatarSpeed *= STOP_RUNNING_SPEED_FACTOR;
            }
            else
            {
                m_particle_emitter.Stop();
                m_particle_system.Visible = false;
                AvatarSpeed = 0;
                // At zero speed the animation rate returns to normal instead of freezing at 0 ×
                // ANIMATION_SPEED_FACTOR.
                m_avatar.CurrentAnimationSpeedFactor = 1f;
                
            }
            // The same timer serves both the bad start and the finish; BeginBadStartState and
            // BeginRaceEventState reset it.
            m_time_elapsed_since_bad_start += (float)a_game_time.ElapsedGameTime.TotalSeconds;
            // A fresh random jitter is drawn on every call, so the threshold shifts slightly from
            // frame to frame until the flag is set.
            if (m_time_elapsed_since_bad_start >= a_time_to_wait_before_blending + EvRandom.GetRandomFloat(0f, MIN_START_SHIFT) &&
                m_stop_running_animation_played == false)
            {
                m_stop_running_animation_played = true;
                m_avatar.PlayAnimation(an_animation_to_blend, true, STOP_RUNNING_ANIMATION_BLENDING_TIME, 1f);
                m_particle_emitter.Stop();
                m_particle_system.Visible = false;
            }
        }


        /// <summary>
        /// The runner still advances while slowing. The guilty runner ends in a gesture pose, or a
        /// knockout pose once wiped out. Any other runner in this state coasts for 1 s before going
        /// idle.
        /// </summary>
        void BadStartState(GameTime a_game_time)
        {
            CalculateAvatarPosition(a_game_time);
            if (m_is_guilty)
            {
                if (!m_wiped_out)
                {
                    StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.FREE_THROW_ACQUIRE, BAD_START_RUN_DURATION);
                }
                else
                {
                    StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HARDFAN_KO, BAD_START_RUN_DURATION);
                }
            }
            else
            {
                StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.IDLE, 1.0f);
            }
        }


        void EndBadStartState()
        {
        }

        #endregion

        #endregion


        /// <summary>
        /// Sorts in ascending order: runners who did not wipe out first, then lower final time, and
        /// on equal times a human before an AI. For example, 10.2 s against 10.5 s returns -1. Any
        /// other object type throws ArgumentException.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (obj is Dash100mRunner)
            {
                Dash100mRunner runner = (Dash100mRunner)obj;
                // A runner who wiped out ranks behind one who did not; two who wiped out compare
                // equal.
                if (runner.m_wiped_out || m_wiped_out)
                {
                    // false.CompareTo(true) is negative, so the runner who did not wipe out sorts
                    // first.
                    return m_wiped_out.CompareTo(runner.m_wiped_out);
                }
                if (FinalTime.TotalSeconds < runner.FinalTime.TotalSeconds)
                {
                    return -1;
                }
                if (FinalTime.TotalSeconds == runner.FinalTime.TotalSeconds)
                {
                    if (IsHuman == runner.IsHuman)
                    {
                        return 0;
                    }
                    if(IsHuman)
                    {
                        return -1;
                    }

                    return +1;
                    
                }
                return 1;
            }
            throw new ArgumentException("Object is not a Dash100mRunner");
        }


        /// <summary>
        /// i is the finishing rank, with 0 meaning first. Only a human ranked first who did not
        /// wipe out can set a time record, and only when beating the stored seconds. The rank also
        /// selects the podium block and the victory animation.
        /// </summary>
        internal void SetPodiumPosition(int i)
        {
            switch (m_event.EventType)
            {
                case EventType.HURDLE_400:
                    if (m_event is Hurdle400Event)
                    {
                        // Hurdle records are stored at the event type's value minus 4 in the saved
                        // records array.
                        if (m_is_human && m_final_time.TotalSeconds < AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_400 - 4] && i == 0 && !m_wiped_out)
                        {
                            AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_400 - 4]= (float)m_final_time.TotalSeconds;
                            m_event.NewWorldRecord = true;
                        }
                    }
                    break;
                case EventType.HURDLE_110:
                    if (m_event is Hurdle110Event)
                    {
                        if (m_is_human && m_final_time.TotalSeconds < AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_110 - 4] && i==0 && !m_wiped_out)
                        {
                            AvatarHurdle.m_saves.m_event_records[(int)EventType.HURDLE_110 - 4] = (float)m_final_time.TotalSeconds;
                            m_event.NewWorldRecord = true;
                        }
                    }
                    break;

                default:

                    // Flat-race time records sit at positions 0, 1 and 2 for the 100, 200 and 400
                    // distances.
                    if (m_distance_to_run == RunnerEvent.EVENT_100 && m_is_human && m_final_time.TotalSeconds < AvatarHurdle.m_saves.m_event_records[0] && i == 0 && !m_wiped_out)
                    {
                        AvatarHurdle.m_saves.m_event_records[0] = (float)m_final_time.TotalSeconds;
                        m_event.NewWorldRecord = true;
                    }
                    if (m_distance_to_run == RunnerEvent.EVENT_200 && m_is_human && m_final_time.TotalSeconds < AvatarHurdle.m_saves.m_event_records[1] && i == 0 && !m_wiped_out)
                    {
                        AvatarHurdle.m_saves.m_event_records[1] = (float)m_final_time.TotalSeconds;
                        m_event.NewWorldRecord = true;
                    }
                    if (m_distance_to_run == RunnerEvent.EVENT_400 && m_is_human && m_final_time.TotalSeconds < AvatarHurdle.m_saves.m_event_records[2] && i == 0 && !m_wiped_out)
                    {
                        AvatarHurdle.m_saves.m_event_records[2] = (float)m_final_time.TotalSeconds;
                        m_event.NewWorldRecord = true;
                    }
                    // Jump records keep the higher value and do not depend on rank or wipeout;
                    // they use the same minus-4 indexing as the hurdles.
                    if(m_is_human && BestJump > AvatarHurdle.m_saves.m_event_records[(int)(m_event.EventType)-4])
                    {
                        AvatarHurdle.m_saves.m_event_records[(int)(m_event.EventType) - 4] = BestJump;
                        m_event.NewWorldRecord = true;
                    }
                    break;
            }
            // Entering the podium state clears the wipeout and bad-start flags, so the record
            // checks above must run first.
            m_FSM.GoToState(m_podium_race_state);

            // The rank doubles as the podium block ID; with no block found, the avatar stays where
            // it is.
            EvStartingBlock starting_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.EVA_PODIUM,
                                                                       (EvStartingBlockSettings.EvStartingEntityBlockID)i);
            if (starting_block != null)
            {
                m_avatar.World = starting_block.World;
            }

            // Only ranks 0 to 3 get a victory animation; any other rank keeps its current
            // animation.
            switch (i)
            {
                case 0:
                {
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.VICTORY1,
                                           true, 0.5f, 1.0f);
                    break;
                }
                case 1:
                {
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.VICTORY2, true, 0.5f,
                                           1.0f);
                    break;
                }

                case 2:
                {
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.VICTORY3, true, 0.5f, 1.0f);
                    break;
                }

                case 3:
                {
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.VICTORY5, true, 0.5f, 1.0f);
                    break;
                }
            }
        }

        internal virtual void SetStartEventState()
        {
            m_FSM.GoToState(m_start_event_state);
        }

        /// <summary>
        /// Clears both false-start flags and rebinds the camera, but leaves the state machine where
        /// it is; SetStartEventState performs that transition.
        /// </summary>
        internal virtual void Restart()
        {
            m_bad_start = false;
            m_wiped_out = false;
            InitCamera();
        }



        /// <summary>
        /// Calls to this method are compiled out unless DEBUG_TUNE_GAME is defined. When present,
        /// it starts the runner as soon as the gun fires, skipping the button press or AI delay.
        /// </summary>
        [Conditional("DEBUG_TUNE_GAME")]
        protected void DebugQuickStart()
        {
            if (m_event.Started && m_FSM.IsState(m_race_event_state) == false)
            {
                m_avatar.PlayAnimation(ANIMATIONS_NAME[(int)AvatarAnimation.RUN], true, TIME_TO_BLEND_WITHIN_START_AND_RUN);
                AvatarSpeed = START_SPEED;
                m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;

                m_is_running = true;
                m_FSM.GoToState(m_race_event_state);
            }
        }

        [Conditional("DEBUG")]
        protected void DebugShowButtonFrequency()
        {
            // The guard avoids dividing by a zero duration. The printed value is presses per
            // second followed by the current speed, one row per runner 15 pixels apart.
            if (m_debug_race_duration != 0)
            {
                EvDebugText.Print(new Vector2(100, 300 + (int)m_player_index * 15),
                                  ((m_button_pressed_count / m_debug_race_duration).ToString() + " " + AvatarSpeed));
            }
        }

        [Conditional("DEBUG")]
        protected void DebugCountButtonTimesPressed()
        {
            // Only presses made while running are counted, so the rate shown reflects the race
            // itself.
            if (IsRunning)
            {
                m_button_pressed_count++;
            }
        }


        /// <summary>
        /// Loops the idle animation.
        /// </summary>
        internal virtual void SetStartRaceAnimation()
        {
            m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.IDLE, true);
        }
    }

        #endregion
}
