/*
 * Runs one sprinter through a state machine with four states. In the start state, a human leaves
 * the blocks on a button press, and a computer runner leaves after a random delay once the gun has
 * gone. In the race state, the avatar moves along its lane until it reaches the race distance. In
 * the bad-start state, the runner surges, slows and kneels, and the podium state ends the race.
 * Update ticks the state machine first and then moves the particle emitter to the avatar's new
 * pose. Distance, speed, final time and the bad-start and wipeout flags are shared between the
 * states and read through properties and CompareTo, which ranks the results.
 */
using System;
using System.Diagnostics;
using Calvovio;
using Calvovio.EvAssets;
using Calvovio.EvCameras;
using Calvovio.EvCollisions;
using Calvovio.EvDebug;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGraphics;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using Calvovio.EvMaterials;
using Calvovio.EvShaders;
using SummerGames.GameScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;

namespace SummerGames.Game.GameObject
{
    partial class Dash100mRunner : DrawableGameComponent, IEvFSMObject, IComparable
    {
        #region Constants
        /// <summary>
        /// Index 0 is the running loop and index 1 the crouch in the blocks. ResetToStartPosition
        /// plays index 1, and every switch to running plays index 0.
        /// </summary>
        public static readonly string[] ANIMATIONS_NAME = new string[] { "run", "anim_startingblocks" }; // start & run

        /// <summary>
        /// Speed set when a runner leaves the blocks. With ANIMATION_SPEED_FACTOR it gives an
        /// animation rate of 5 × 0.2 = 1.0.
        /// </summary>
        private const float START_SPEED = 5.0f;
        private const float TIME_TO_BLEND_WITHIN_START_AND_RUN = 0.25f;
        /// <summary>
        /// The animation playback rate is AvatarSpeed times this value, so a speed of 10 plays the
        /// run loop at 2.0.
        /// </summary>
        public const float ANIMATION_SPEED_FACTOR = 0.2f;
        /// <summary>
        /// Seconds of running before StopRunning blends to its end pose, plus a random 0 to
        /// MIN_START_SHIFT. BAD_START_RUN_DURATION is used after a false start and
        /// END_RACE_RUN_DURATION after crossing the line.
        /// </summary>
        private const float BAD_START_RUN_DURATION = 0.5f;
        private const float END_RACE_RUN_DURATION = 1.5f;
        /// <summary>
        /// Multiplier applied to the speed on every StopRunning call, not scaled by frame time.
        /// From a speed of 10, about 170 calls bring it under the 0.01 cutoff.
        /// </summary>
        private const float STOP_RUNNING_SPEED_FACTOR = 0.96f;
        private const float STOP_RUNNING_ANIMATION_BLENDING_TIME = 0.45f;
        private const float PLAYER_CHRONO_FONT_SIZE = 0.8f;
        private const float BAD_START_TEXT_SIZE = 1.0f;

        /// <summary>
        /// Range of the random delay a computer runner waits after the gun. MIN_START_SHIFT also
        /// bounds the random jitter added in StopRunning.
        /// </summary>
        private const float MIN_START_SHIFT = 0.1f;
        private const float MAX_START_SHIFT = 0.7f;
        /// <summary>
        /// Seconds after a reset before any runner, human or computer, may leave the blocks.
        /// </summary>
        private const float TIME_TO_WAIT_AFTER_LOADING = 1.5f;

        private static readonly Color BAD_START_TEXT_COLOR = Color.Red;

        /// <summary>
        /// Camera position relative to the avatar, in the avatar's local axes, indexed by
        /// (int)m_player_index. Vector3.TransformNormal rotates it by the avatar's world matrix and
        /// ignores its translation. All six entries are equal.
        /// </summary>
        private readonly Vector3[] CAMERA_OFFSET = new Vector3[6]
        {
            new Vector3(0.0f, 2.0f, -5.0f),
            new Vector3(0.0f, 2.0f, -5.0f),
            new Vector3(0.0f, 2.0f, -5.0f),
            new Vector3(0.0f, 2.0f, -5.0f),
            new Vector3(0.0f, 2.0f, -5.0f),
            new Vector3(0.0f, 2.0f, -5.0f)
        };

        /// <summary>
        /// Point the camera looks at, 1.8 up in the avatar's local axes. It is indexed and
        /// transformed the same way as CAMERA_OFFSET.
        /// </summary>
        private readonly Vector3[] CAMERA_TARGET_OFFSET = new Vector3[6]
        {
            new Vector3(0.0f, 1.8f, 0.0f),
            new Vector3(0.0f, 1.8f, 0.0f),
            new Vector3(0.0f, 1.8f, 0.0f),
            new Vector3(0.0f, 1.8f, 0.0f),
            new Vector3(0.0f, 1.8f, 0.0f),
            new Vector3(0.0f, 1.8f, 0.0f)
        };
        #endregion

        #region States
        /// <summary>
        /// Update advances this machine each frame, and all transitions go through GoToState.
        /// </summary>
        EvFSMTemplate<Dash100mRunner> m_FSM;
        EvStateTemplate<Dash100mRunner> m_start_event_state;
        EvStateTemplate<Dash100mRunner> m_race_event_state;
        EvStateTemplate<Dash100mRunner> m_podium_race_state;
        EvStateTemplate<Dash100mRunner> m_bad_start_state;
        #endregion

        #region Fields
        private EvStartingBlock m_starting_block;
        protected PlayerIndex m_player_index;
        EvAvatar m_avatar;
        bool m_is_running;
        EvEngine m_engine;
        float m_distance_run;
        /// <summary>
        /// Distance of the leading runner, set from outside through BestRunnerEventDistanceRun.
        /// Computer runners in PlayerRunner only gain speed while behind it.
        /// </summary>
        float m_best_runner_distance_run;
        EvBaseCamera m_camera;
        /// <summary>
        /// Units per second along the lane. CalculateAvatarPosition multiplies it by the frame's
        /// elapsed seconds.
        /// </summary>
        float m_avatar_speed;
        TimeSpan m_final_time;
        /// <summary>
        /// Stops StoreFinalTime from overwriting a time once one has been taken. Cleared by
        /// ResetFinalTime.
        /// </summary>
        bool m_final_time_stored;
        Dash100Event m_event;
        EvSharedStruct.EvStartingBlockSettings.EvStartingEntityBlockID m_starting_block_id;
        /// <summary>
        /// Set on the first false start. A second false start while this is still set turns into
        /// m_wiped_out.
        /// </summary>
        bool m_bad_start;
        /// <summary>
        /// Marks a disqualified runner. Such a runner counts as Finished, takes no race movement,
        /// sorts last in CompareTo and kneels at reset.
        /// </summary>
        protected bool m_wiped_out;
        bool m_stop_running_animation_played;
        /// <summary>
        /// True only for a runner who pressed before the gun. It chooses which end pose
        /// BadStartState blends to.
        /// </summary>
        bool m_is_guilty;
        /// <summary>
        /// Seconds counted by StopRunning. It is reset only in BeginBadStartState.
        /// </summary>
        float m_time_elapsed_since_bad_start;
        protected bool m_is_human;
        string m_nick_name;
        /// <summary>
        /// Remaining random delay for a computer runner after the gun, counted down in
        /// StartEventState.
        /// </summary>
        float m_time_to_wait_after_start;
        /// <summary>
        /// While true, PlayerRunner stops clamping the speed to its minimum, so StopRunning can
        /// bring it to zero.
        /// </summary>
        bool m_is_stopping_running;
        /// <summary>
        /// Race length. The values 100, 200 and 400 choose the starting block, the record slot and
        /// PlayerRunner's speed tables.
        /// </summary>
        protected float m_distance_to_run;
        GameScreen.PlayerSelectionScreen.PlayerCountry m_country;
        EvParticlesSystem m_particle_system;
        EvParticlesEmitter m_particle_emitter;
        /// <summary>
        /// Seconds since the last reset. StartEventState compares it with
        /// TIME_TO_WAIT_AFTER_LOADING before accepting any start.
        /// </summary>
        float m_time_elpased_since_loading;
        #endregion

        #region Properties
        internal EvAvatar Avatar
        {
            get
            {
                return m_avatar;
            }
        }
        public float AvatarSpeed
        {
            get
            {
                return m_avatar_speed;
            }
            protected set
            {
                m_avatar_speed = value;
            }
        }
        public global::SummerGames.GameScreen.PlayerSelectionScreen.PlayerCountry Country
        {
            get
            {
                return m_country;
            }
        }
        public float DistanceRun
        {
            get
            {
                return m_distance_run;
            }
        }
        public float BestRunnerEventDistanceRun
        {
            get
            {
                return m_best_runner_distance_run;
            }
            set
            {
                m_best_runner_distance_run = value;
            }
        }
        public bool IsHuman
        {
            get
            {
                return m_is_human;
            }
        }
        public bool IsRunning
        {
            get
            {
                return m_is_running;
            }
            protected set
            {
                m_is_running = value;
            }
        }
        protected bool IsStoppingRunning
        {
            get
            {
                return m_is_stopping_running;
            }
        }
        /// <summary>
        /// A wiped-out runner counts as finished even though it never reaches the distance.
        /// </summary>
        public bool Finished
        {
            get
            {
                return (m_distance_run >= m_distance_to_run || m_wiped_out);
            }
        }
        public TimeSpan FinalTime
        {
            get
            {
                return m_final_time;
            }
        }
        public bool HasDoneBadStart
        {
            get
            {
                return m_bad_start;
            }
        }
        public string NickName
        {
            get
            {
                return m_nick_name;
            }
        }
        public PlayerIndex PlayerIndex
        {
            get
            {
                return m_player_index;
            }
        }
        public Vector3 Position
        {
            get
            {
                return m_avatar.Position;
            }
        }
        public bool Wipeout
        {
            get
            {
                return m_wiped_out;
            }
        }
        #endregion
        
        #region
        /// <summary>
        /// Does nothing once the event is already in its bad-start state. Otherwise the first call
        /// marks a bad start, and a call with m_bad_start already set disqualifies the runner.
        /// BeginBadStartState calls this before m_event.SetBadStartState, so it is the runner who
        /// triggers the false start that gets marked.
        /// </summary>
        void CheckForBadStart()
        {
            if (!m_event.IsBadStartState)
            {
                if (!m_bad_start)
                {
                    m_bad_start = true;
                }
                else
                {
                    m_wiped_out = true;
                }
            }
        }
        #endregion

        #region XNA Methods
        public override void Initialize()
        {
            // The camera is set up first so that ResetToStartPosition can place it relative to the
            // avatar.
            InitCamera();
            ResetToStartPosition();

            base.Initialize();
        }
        public virtual void ResetToStartPosition()
        {
            m_time_elpased_since_loading = 0.0f;

            if (!m_is_human)
            {
                // Human runners get no delay, because they start on a button press.
                m_time_to_wait_after_start = EvRandom.GetRandomFloat(MIN_START_SHIFT, MAX_START_SHIFT);
            }

            m_is_guilty = false;
            ResetFinalTime();

            // Type 0 is kept for any distance other than 200 and 400, such as 100.
            EvStartingBlockSettings.EvStartingBlockType starting_block_type = 0;

            if (m_distance_to_run == 200.0f)
            {
                starting_block_type = EvStartingBlockSettings.EvStartingBlockType.HURDLE_BLOCK;
            }
            else if (m_distance_to_run == 400.0f)
            {
                starting_block_type = EvStartingBlockSettings.EvStartingBlockType.SMALL_BLOCK;
            }

            m_starting_block = m_engine.GetStartingBlock(starting_block_type, m_starting_block_id);

            // If no block is found, the avatar keeps its current world matrix.
            if (m_starting_block != null)
            {
                m_avatar.World = m_starting_block.World;
            }

            // m_wiped_out is not cleared here, so a disqualified runner kneels instead of
            // crouching in the blocks.
            if (!m_wiped_out)
            {
                m_avatar.PlayAnimation(ANIMATIONS_NAME[1], true, 0.5f);
            }
            else
            {
                m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.IdleKneeling, true, 0.5f);
            }

            m_avatar.CurrentAnimationSpeedFactor = 1.0f;

            if (m_camera != null)
            {
                m_camera.TargetPosition = m_avatar.Position;
                // The offsets follow the avatar's facing. CalculateAvatarPosition refreshes them
                // on every race frame.
                m_camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET[(int)m_player_index], m_avatar.World);
                m_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET[(int)m_player_index], m_avatar.World);
            }
            
            // m_bad_start and m_wiped_out survive this reset. Restart and BeginPodiumEventState
            // are the methods that clear them.
            m_is_running = false;
            m_distance_run = 0.0f;
            m_best_runner_distance_run = 0.0f;
            m_is_stopping_running = false;
            m_particle_system.Visible = false;
        }
        public override void Update(GameTime gameTime)
        {
            // The state machine moves the avatar first, so the emitter below takes this frame's
            // pose.
            m_FSM.Update(gameTime);

            //Update the particle
            m_particle_emitter.Orientation = m_avatar.World;
            m_particle_emitter.Update(gameTime, Position);

            base.Update(gameTime);
        }
        #endregion

        #region FSM
        /// <summary>
        /// Entry state of the machine, which hands over to the start state at once.
        /// </summary>
        public void StateInitial(GameTime a_GameTime)
        {
            m_FSM.GoToState(m_start_event_state);
        }

        #region State: Start Event

        private void BeginStartEventState()
        {
            ResetToStartPosition();
            InitCamera();
        }
        /// <summary>
        /// Chooses the camera manager by the number of human players. With three or more, each
        /// runner uses the manager at its own player index. With one, only the human uses manager
        /// 0. Otherwise each human uses manager 4 if it holds EvEngine.DefaultPlayerIndex and
        /// manager 5 if not. A runner given no camera keeps m_camera as it was.
        /// </summary>
        private void InitCamera()
        {
            if (m_event.HumanPlayersCount >= 3)
            {
                m_camera = m_engine.GetCameraManager((int)m_player_index).GetCamera(EvCameraManager.CameraType.LIFT_OFF);
                m_engine.SetNextCameraState(EvCameraManager.CameraType.LIFT_OFF, new GameTime(), (int)m_player_index);
            }
            else
            {
                if (m_event.HumanPlayersCount == 1)
                {
                    if (m_is_human)
                    {
                        m_camera = m_engine.GetCameraManager(0).GetCamera(EvCameraManager.CameraType.LIFT_OFF);
                        m_engine.SetNextCameraState(EvCameraManager.CameraType.LIFT_OFF, new GameTime(), 0);
                    }
                }
                else
                {
                    if (m_is_human)
                    {
                        if (m_player_index == EvEngine.DefaultPlayerIndex)
                        {
                            m_camera = m_engine.GetCameraManager(4).GetCamera(EvCameraManager.CameraType.LIFT_OFF);
                            m_engine.SetNextCameraState(EvCameraManager.CameraType.LIFT_OFF, new GameTime(), 4);
                        }
                        else
                        {
                            m_camera = m_engine.GetCameraManager(5).GetCamera(EvCameraManager.CameraType.LIFT_OFF);
                            m_engine.SetNextCameraState(EvCameraManager.CameraType.LIFT_OFF, new GameTime(), 5);
                        }
                    }
                }
            }

        }

        private void StartEventState(GameTime a_game_time)
        {
            // The wait counts from the last reset, about 90 frames at 60 frames per second.
            m_time_elpased_since_loading += (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (!m_wiped_out && m_time_elpased_since_loading > TIME_TO_WAIT_AFTER_LOADING)
            {
                if (m_is_human)
                {
                    // Either A or B takes the runner out of the blocks. After that, PlayerRunner
                    // sets the pace from alternating the two.
                    if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed || EvGamePadsManager.GetGamePad(m_player_index).BJustPressed)
                    {
                        m_avatar.PlayAnimation(ANIMATIONS_NAME[0], true, TIME_TO_BLEND_WITHIN_START_AND_RUN);
                        m_is_running = true;
                        AvatarSpeed = START_SPEED;
                        m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;

                        // When the event is already in its bad-start state, the runner is set
                        // running but stays in this state.
                        if (!m_event.IsBadStartState)
                        {
                            if (m_event.Started)
                            {
                                m_FSM.GoToState(m_race_event_state);
                            }
                            else if (!m_wiped_out)
                            {
                                // Pressing before the gun makes this runner the guilty one.
                                m_is_guilty = true;
                                m_FSM.GoToState(m_bad_start_state);
                            }
                        }
                    }
                }
                else
                {
                    if (m_event.Started)
                    {
                        // The check comes before the countdown, so the runner leaves one frame
                        // after the delay runs out. For example, a delay of 0.3 s at 60 frames per
                        // second starts the run about 19 frames after the gun.
                        if (m_time_to_wait_after_start <= 0.0f) // NPC
                        {
                            m_avatar.PlayAnimation(ANIMATIONS_NAME[0], true, TIME_TO_BLEND_WITHIN_START_AND_RUN);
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
        public void EndStartEventState()
        {
        }
        #endregion

        #region State: Race

        /// <summary>
        /// Clears the stop flags left over from a bad start so that running can resume, and shows
        /// the running particles.
        /// </summary>
        private void BeginRaceEventState()
        {
            // The emitter starts at the avatar's current position, and Update keeps it on the
            // avatar after that.
            m_particle_emitter.Start(Position, new GameTime());
            m_is_stopping_running = false;
            m_stop_running_animation_played = false;
            m_particle_system.Visible = true;
        }
        private void RaceEventState(GameTime a_game_time)
        {
            if (!m_wiped_out)
            {
                // Once the stop animation has played, movement and the finish check end for this
                // runner.
                if (m_is_running && !m_stop_running_animation_played)
                {
                    CalculateAvatarPosition(a_game_time);

                    // After the line is crossed, this branch runs every frame until the end pose
                    // plays. The time is taken on the first of those frames only, while
                    // StopRunning slows the runner each frame.
                    if (m_distance_run >= m_distance_to_run)
                    {
                        StoreFinalTime();
                        StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.IdleStanding, END_RACE_RUN_DURATION);
                        m_engine.SoundManager.Play2DCue("crowd_cheer");
                    }
                }
            }
            else
            {
                // A disqualified runner gets a fixed time of one hour. CompareTo ranks such
                // runners by the flag in any case.
                m_final_time = TimeSpan.FromSeconds(3600);
            }
        }

        private void StoreFinalTime()
        {
            if (!m_final_time_stored)
            {
                // The chronometer is read on the first frame at or past the distance, so the time
                // is only as fine as one frame.
                m_final_time = m_event.Chronometer;
                m_final_time_stored = true;
            }
        }

        private void ResetFinalTime()
        {
            m_final_time = TimeSpan.Zero;
            m_final_time_stored = false;
        }

        private void CalculateAvatarPosition(GameTime a_game_time)
        {
            // Distance grows by speed times frame time. For example, a speed of 10 over 1/60 s
            // adds about 0.167. The event then turns that distance into a lane position and world
            // matrix from the starting block, which must therefore be set.
            m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;
            float distance_run_increment = (float)a_game_time.ElapsedGameTime.TotalSeconds * m_avatar_speed;
            m_distance_run += distance_run_increment;

            Vector3 position = m_event.CalculateAvatarPosition((int)m_player_index, m_distance_run, m_starting_block.Position, m_starting_block.World.Forward);
            Matrix world = m_avatar.World;
            m_event.CalculateAvatarWorld(ref world, position, m_distance_run, (int)m_player_index);
            m_avatar.World = world;
            
            if (m_camera != null)
            {
                m_camera.TargetShift = Vector3.TransformNormal(CAMERA_TARGET_OFFSET[(int)m_player_index], m_avatar.World);
                m_camera.CameraOffset = Vector3.TransformNormal(CAMERA_OFFSET[(int)m_player_index], m_avatar.World);
                m_camera.TargetPosition = m_avatar.Position;
            }
        }

        /// <summary>
        /// The particle system is released and nulled. The emitter is not touched here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_particle_system != null)
            {
                m_particle_system.Dispose();
                m_particle_system = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Stops the particles and the running flag when the race state is left.
        /// </summary>
        private void EndRaceEventState()
        {
            m_particle_emitter.Stop();
            m_is_running = false;
        }
        #endregion

        #region State: Podium

        /// <summary>
        /// Clears the disqualification and bad-start flags for the next race.
        /// </summary>
        private void BeginPodiumEventState()
        {
            m_wiped_out = false;
            m_bad_start = false;
            m_particle_system.Visible = false;
        }
        private void PodiumEventState(GameTime a_game_time)
        {
        }
        private void EndPodiumEventState()
        {
        }
        #endregion

        #region State: Bad Start

        /// <summary>
        /// Every runner entering this state starts running at START_SPEED, so runners who are not
        /// guilty also surge before halting.
        /// </summary>
        private void BeginBadStartState()
        {
            m_avatar.PlayAnimation(ANIMATIONS_NAME[0], true, TIME_TO_BLEND_WITHIN_START_AND_RUN);
            m_is_running = true;
            AvatarSpeed = START_SPEED;
            m_time_elapsed_since_bad_start = 0.0f;
            m_stop_running_animation_played = false;

            CheckForBadStart();

            m_event.SetBadStartState();
            m_particle_system.Visible = true;
        }

        /// <summary>
        /// Called every frame while a runner stops. The speed decays by STOP_RUNNING_SPEED_FACTOR
        /// per call until it falls under 0.01, then snaps to 0 with the animation rate back at 1.0.
        /// Separately, once the elapsed time passes the given wait plus a random 0 to 0.1 s
        /// (redrawn on each call), the given pose blends in a single time and the particles stop.
        /// </summary>
        private void StopRunning(GameTime a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset an_animation_to_blend, float a_time_to_wait_before_blending)
        {
            // Tells PlayerRunner to stop forcing its minimum speed, which would otherwise undo
            // this slowdown.
            m_is_stopping_running = true;

            if (AvatarSpeed >= 0.01f)
            {
                AvatarSpeed *= STOP_RUNNING_SPEED_FACTOR;
            }
            else
            {
                m_particle_emitter.Stop();
                m_particle_system.Visible = false;

                AvatarSpeed = 0.0f;
                m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            }

            // The same counter also times the end-of-race stop, and only BeginBadStartState resets
            // it.
            m_time_elapsed_since_bad_start += (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (m_time_elapsed_since_bad_start >= a_time_to_wait_before_blending + EvRandom.GetRandomFloat(0.0f, MIN_START_SHIFT) && !m_stop_running_animation_played)
            {
                m_stop_running_animation_played = true;
                m_avatar.PlayAnimation(an_animation_to_blend, true, STOP_RUNNING_ANIMATION_BLENDING_TIME, 1.0f);

                m_particle_emitter.Stop();
                m_particle_system.Visible = false;
            }
        }

        /// <summary>
        /// The runner keeps moving along the lane while slowing. The guilty runner kneels after 0.5
        /// s, in the false-start pose or, once disqualified, the plain kneel. Other runners blend
        /// to a hesitating pose after 1 s.
        /// </summary>
        private void BadStartState(GameTime a_game_time)
        {
            CalculateAvatarPosition(a_game_time);

            if (m_is_guilty)
            {
                if (!m_wiped_out)
                {
                    StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.FalseStartKnee, BAD_START_RUN_DURATION);
                }
                else
                {
                    StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.IdleKneeling, BAD_START_RUN_DURATION);
                }
            }
            else
            {
                StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.HesitatingKneeAfterFalseStartP1, 1.0f);
            }
        }
        private void EndBadStartState()
        {
        }
        #endregion

        #endregion

        #region IComparable Members

        /// <summary>
        /// Wiped-out runners sort last. Lower final time sorts first. On a tie, a human is placed
        /// ahead. Two wiped-out runners, or tied runners of the same kind, compare as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A null argument or an object of any other type falls through to the exception.
            if (obj is Dash100mRunner)
            {
                Dash100mRunner run = (Dash100mRunner)obj;

                // bool.CompareTo orders false before true, so a wiped-out runner compares after a
                // clean one, and two wiped-out runners compare as 0.
                if (run.m_wiped_out || m_wiped_out)
                {
                    return m_wiped_out.CompareTo(run.m_wiped_out);
                }

                // For example, 10.20 s against 10.55 s returns -1.
                if (this.FinalTime.TotalSeconds < run.FinalTime.TotalSeconds)
                {
                    return -1;
                }
                else
                {
                    if (this.FinalTime.TotalSeconds == run.FinalTime.TotalSeconds)
                    {
                        if (this.IsHuman == run.IsHuman)
                        {
                            return 0;
                        }
                        // With equal times, a computer runner here and a human there reaches the
                        // return of 1 below.
                        if (this.IsHuman)
                        {
                            return -1;
                        }
                    }
                    return 1;
                }
            }
            throw new ArgumentException("Object is not a Dash100mRunner");
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The argument i is the 0-based finishing place. A human in first place who was not
        /// disqualified and beat the stored time for this distance (slot 0, 1 or 2 for 100, 200 or
        /// 400) writes the new time into the save and flags the event. The runner then moves to
        /// podium block i and takes the pose for its place. Places above 3 keep their current
        /// animation.
        /// </summary>
        internal void SetPodiumPosition(int i)
        {
            if (m_distance_to_run == 100.0f && m_is_human && m_final_time.TotalSeconds < SummerGames.m_saves.m_event_records[0] && i == 0 && !m_wiped_out)
            {
                SummerGames.m_saves.m_event_records[0] = (float)m_final_time.TotalSeconds;
				m_event.NewWorldRecord = true;
            }

            if (m_distance_to_run == 200.0f && m_is_human && m_final_time.TotalSeconds < SummerGames.m_saves.m_event_records[1] && i == 0 && !m_wiped_out)
            {
                SummerGames.m_saves.m_event_records[1] = (float)m_final_time.TotalSeconds;
				m_event.NewWorldRecord = true;
            }

            if (m_distance_to_run == 400.0f && m_is_human && m_final_time.TotalSeconds < SummerGames.m_saves.m_event_records[2] && i == 0 && !m_wiped_out)
            {
                SummerGames.m_saves.m_event_records[2] = (float)m_final_time.TotalSeconds;
				m_event.NewWorldRecord = true;
            }

			m_FSM.GoToState(m_podium_race_state);

            // The podium block ID is the place cast to the enum.
            EvStartingBlock starting_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.PODIUM_BLOCK, (EvStartingBlockSettings.EvStartingEntityBlockID)i);

            if (starting_block != null)
            {
                m_avatar.World = starting_block.World;
            }

            switch (i)
            {
                case 0:
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.PodiumFirstPlace1, true, 0.5f, 1.0f);
                    break;
                case 1:
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.PodiumSecondPlace2, true, 0.5f, 1.0f);
                    break;
                case 2:
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.PodiumThirdPlace3, true, 0.5f, 1.0f);
                    break;
                case 3:
                    m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Idle2, true, 0.5f, 1.0f);
                    break;
                default:
                    break;
            }
        }
        internal void StartEventState()
        {
            m_FSM.GoToState(m_start_event_state);
        }
        /// <summary>
        /// Clears the false-start flags and rebinds the camera. Position is reset by
        /// ResetToStartPosition, which BeginStartEventState calls.
        /// </summary>
        internal void Restart()
        {
            m_bad_start = false;
            m_wiped_out = false; 
            InitCamera();
        }
        #endregion

        #region Debug

        /// <summary>
        /// Calls to this method are removed unless DEBUG_TUNE_GAME is defined. Once the event has
        /// started, it sends the runner straight into the race.
        /// </summary>
        [Conditional("DEBUG_TUNE_GAME")]
        protected void DebugQuickStart()
        {
            if (m_event.Started && !m_FSM.IsState(m_race_event_state))
            {
                m_avatar.PlayAnimation(ANIMATIONS_NAME[0], true, TIME_TO_BLEND_WITHIN_START_AND_RUN);
                AvatarSpeed = START_SPEED;
                m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;
                m_is_running = true;

                m_FSM.GoToState(m_race_event_state);
            }
        }
        #endregion
    }
}
