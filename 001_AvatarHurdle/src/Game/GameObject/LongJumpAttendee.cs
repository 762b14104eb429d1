using System;
using System.IO;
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
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using AvatarHurdle.GameScreen;
using EvSharedStruct;


namespace AvatarHurdle.Game.GameObject
{
    /// <summary>
    /// attendeee of the long jump event
    /// </summary>
    internal class LongJumpAttendee : Dash100mRunner
    {
        /// <summary>
        /// jumping animation length 
        /// </summary>
        private const float JUMP_ANIM_LENGTH = 1.328f;

        /// <summary>
        /// Take off speed: horizontal kinematic energy transformed in vertical energy
        /// </summary>
        protected const float TAKE_OFF_SPEED = 0.0f;
     
        /// <summary>
        /// celebration duration after jump (s)
        /// </summary>
        private const float CELEBRATION_DURATION = 5.0f;

        /// <summary>
        /// amount of jumps for the avatar
        /// </summary>
        private const int MAX_TRIES = 6;

        #region States
        /// <summary>
        /// State for the start event: The playe beginning the starting sequence
        /// </summary>
        private EvStateTemplate<Dash100mRunner> m_start_jump_event_state;

        /// <summary>
        /// state for the race sequenc: the avatar running to the jump
        /// </summary>
        protected EvStateTemplate<Dash100mRunner> m_race_jump_event_state;

        /// <summary>
        /// State for the jumping sequence
        /// </summary>
        protected EvStateTemplate<Dash100mRunner> m_long_jump_state;

        /// <summary>
        /// state when the avatar stand up and does a victory gesture if above the longest jump
        /// </summary>
        protected EvStateTemplate<Dash100mRunner> m_stand_up_state;
        #endregion
        
        #region Jump Var
        /// <summary>
        /// angle of the avatar jump
        /// </summary>
        protected float m_angle;

        /// <summary>
        /// distance on where to jump
        /// </summary>
        protected float m_take_off_distance;
        
        /// <summary>
        /// the speed of the avatar at the time of taking off, in meters per seconds
        /// </summary>
        protected float m_take_off_speed;
        
        /// <summary>
        /// tyme since take off
        /// </summary>
        protected float m_takeoff_time;

        /// <summary>
        /// this boolean is the only true at the beginning, and when the avatar click the A button to continue
        /// </summary>
        protected bool m_waiting_for_podium_state;

        /// <summary>
        /// if the avatar is doing the victory gesture
        /// </summary>
        protected bool m_celebrating;
        
        #endregion

        #region Jump Anim Var
        /// <summary>
        /// Index of jump animation
        /// </summary>
        protected int m_jump_animation_index;
        
        /// <summary>
        /// jump animation time, used to compate with the animation speed factor
        /// </summary>
        protected float m_jump_animation_length;
        #endregion

        #region Rendering in 2D
        /// <summary>
        /// back ground of the past tries
        /// </summary>
        private EvTexture m_tries_back_ground;

        /// <summary>
        /// repository of particles system
        /// </summary>
        private EvParticlesSystem m_particles_system_hit_ground;

        /// <summary>
        /// emitter of particles
        /// </summary>
        protected EvParticlesEmitter m_particle_emitter_hit_ground;
        #endregion

        #region Position Variables
        /// <summary>
        /// The most important and big screen camera offset
        /// </summary>
        protected readonly Vector3 CAMERA_START_JUMP_TARGET_OFFSET = new Vector3(0f, 1f, 0f);
        protected readonly Vector3 CAMERA_START_JUMP_OFFSET = new Vector3(0, 1.5f, -3.5f);

        protected readonly Vector3 CAMERA_RACE_JUMP_TARGET_OFFSET = new Vector3(0f, 1f, -0.5f);
        protected readonly Vector3 CAMERA_RACE_JUMP_OFFSET = new Vector3(3.5f, 1.5f, 0f);


        #endregion

        #region Tries
        /// <summary>
        /// storage of the tries of each attendee
        /// </summary>
        protected float[] m_long_jump_tries = new float[MAX_TRIES];

        /// <summary>
        /// Number of this attendee 
        /// </summary>
        protected int m_current_try;
        #endregion

        #region Other Helper Variables
        /// <summary>
        /// if the avatar is the attendee on the standstart
        /// </summary>
        protected bool m_is_current_attendee;

        private static readonly Point TRIES_BACK_GROUND_POSITION = new Point(100, 535);
        private static readonly string TRIES_BG_FILE_NAME = "essais";

        /// <summary>
        /// max angle for the AI
        /// </summary>
        protected static readonly float MAX_JUMP_ANGLE = MathHelper.ToRadians(70);

        /// <summary>
        /// position in bottom right corner to instruct the player to continue
        /// </summary>
        public static readonly Vector2 PRESS_A_POS = new Vector2(540, 150);

        /// <summary>
        /// position of the button A in bottom right corner to instruct the player to continue
        /// </summary>
        public static readonly Vector2 PRESS_A_BUTTON_POS = new Vector2(540, 150);

        /// <summary>
        /// position in bottom right corner to instruct the player to skip the jump
        /// </summary>
        public static readonly Vector2 PRESS_Y_POS = new Vector2(540, 600);

        /// <summary>
        /// position of the button A in bottom right corner to instruct the player to skip the jump
        /// </summary>
        public static readonly Vector2 PRESS_Y_BUTTON_POS = new Vector2(540, 600);

        /// <summary>
        /// m_timeout time left until next avatar
        /// </summary>
        private float m_time_left_celebrating;

        private static readonly float ANGLE_ADDED_PER_SEC = MathHelper.ToRadians(100f / 60f);
        protected bool m_AI_skipped_jump;
        protected bool m_angle_chosen;

        /// <summary>
        /// last game time received in update
        /// </summary>
        protected GameTime m_game_time;

        private static readonly Vector2[] TRIES_DISPLAY_POSITION = 
        {
                         new Vector2(135,610),
                         new Vector2(135,685),
                         new Vector2(135+155,685),
                         new Vector2(135+155*2,685),
                         new Vector2(135+155*3,685),
                         new Vector2(135+155*4,685),
                         new Vector2(135+155*5,685),
        };
        private const float DISPLAY_TRIES_SIZE = 0.7f;
        protected static byte m_first_spectator_empty_pos = 1;
        /// <summary>
        /// the best player will successfully pass this line
        /// </summary>
        public const float LONG_JUMP_TRESHOLD_DISTANCE_TO_JUMP = 34.165f;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor of a long jump attendee
        /// </summary>
        /// <param name="a_engine"></param>
        /// <param name="a_event"></param>
        /// <param name="a_ID"></param>
        /// <param name="a_avatar"></param>
        /// <param name="a_is_human"></param>
        /// <param name="a_nick_name"></param>
        /// <param name="a_country"></param>
        /// <param name="a_event_type"></param>
        public LongJumpAttendee(
            EvEngine a_engine,
            Dash100Event a_event,
            EvStartingBlockSettings.EvStartingEntityBlockID a_ID,
            EvAvatar a_avatar,
            bool a_is_human,
            string a_nick_name,
            PlayerSelectionScreen.PlayerCountry a_country,
            GameScreen.EventType a_event_type)
            
            : base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_event_type)
        {
            // Event types are assumed to start at 1, so this gives a 0-based index into the
            // per-event speed tables.
            m_event_index = (int)a_event_type - 1;
            m_jump_animation_index = 2;
            m_jump_animation_length = JUMP_ANIM_LENGTH;

            // The same 37.165 m appears in GetJumpLimitPos and StoreJump; all three must match, or
            // the foul line, the drawn limit and the score will disagree.
            m_distance_to_run = 37.165f;

            m_race_jump_event_state = new EvStateTemplate<Dash100mRunner>();
            m_race_jump_event_state.Set(this,
                                        BeginRaceJumpEventState,
                                        RaceJumpEventState,
                                        EndRaceJumpEventState);

            // Init States for long jump event
            m_start_jump_event_state = new EvStateTemplate<Dash100mRunner>();
            m_start_jump_event_state.Set(this,
                                             BeginStartJumpEventState,
                                             StartJumpEventState,
                                             EndStartJumpEventState);

            m_long_jump_state = new EvStateTemplate<Dash100mRunner>();
            m_long_jump_state.Set(this,
                                         BeginJumpState,
                                         JumpState,
                                         EndJumpState);

            m_stand_up_state = new EvStateTemplate<Dash100mRunner>();
            m_stand_up_state.Set(this,
                                        BeginStandUpState,
                                        StandUpState,
                                        EndStandUpState);

            // Create the particle system
            m_particles_system_hit_ground = m_engine.CreateParticleSystem("hit_sand", m_event.ContentManager);

            // Create the emitter
            m_particle_emitter_hit_ground = new EvParticlesEmitter(m_particles_system_hit_ground);


        }
        #endregion

        #region Properties
        /// <summary>
        /// Property that return the best jump
        /// </summary>
        public override float BestJump
        {
            get
            {
                // Untried slots hold 0, and negative scores are floored to 0 when stored, so
                // taking the maximum over all six slots gives the best jump.
                float best_jump = 0.0f;
                for (int i = 0; i < m_long_jump_tries.Length; i++)
                {
                    if (best_jump < m_long_jump_tries[i]) best_jump = m_long_jump_tries[i];
                }
                return best_jump;
            }
        }

        /// <summary>
        /// finished event?
        /// </summary>
        public override bool Finished
        {
            get { return m_current_try >= MAX_TRIES; }
        }

        public bool IsAISkipped
        {
            get { return m_AI_skipped_jump; }
        }
        #endregion

        #region Starting Block Functions
        /// <summary>
        /// Handle how the avatar got back at the start of the race
        /// </summary>
        public override void ResetToStartPosition(byte a_current_player_index)
        {
            m_button_pressed_count = 0;
            EvStartingBlockSettings.EvStartingBlockType type = EvStartingBlockSettings.EvStartingBlockType.BLOCK_TYPE_LONG_JUMP;
            // Every attendee other than the current one is put on the next free spectator block.
            // The counter is static and is shared by all attendees until ResetSpectatorPosIndex.
            if ((int)m_player_index != a_current_player_index)
            {
                // Location of the avatar is not the collumn where the current attendee is
                m_starting_block = m_engine.GetStartingBlock(type, (EvStartingBlockSettings.EvStartingEntityBlockID)m_first_spectator_empty_pos );
                if (m_starting_block != null)
                {
                    m_avatar.World = m_starting_block.World;
                }
                m_avatar.PlayRandomStandAnimation(true);
                m_avatar.CurrentAnimationSpeedFactor = 1.0f;
                // Spectator blocks are assigned in call order; without a reset between rounds, the
                // index keeps growing past the blocks that exist.
                m_first_spectator_empty_pos++;

                m_is_current_attendee = false;
            }
            else
            {// Here we have the current attendee. We put him at the good place at the beginning of the race
                m_is_current_attendee = true;
                m_wiped_out = false;

                m_starting_block = m_engine.GetStartingBlock(type, (EvStartingBlockSettings.EvStartingEntityBlockID)0);
                if (m_starting_block != null)
                {
                    m_avatar.World = m_starting_block.World;
                }

                SetCameraOnAvatarFace();
                m_avatar.PlayRandomStandAnimation(true);
                m_avatar.CurrentAnimationSpeedFactor = 1.0f;

            }

            m_is_running = false;
            m_distance_run = 0.0f;
            m_best_runner_distance_run = 0.0f;
            m_is_stopping_running = false;
            m_particle_system.Visible = false;
            m_AI_skipped_jump = false;
        }

        protected void SetCameraOnAvatarFace()
        {
            if (m_camera != null)
            {
                m_camera.TargetPosition = m_avatar.Position;
                m_camera.TargetShift = Vector3.TransformNormal(CAMERA_START_JUMP_TARGET_OFFSET, m_avatar.World);
                m_camera.CameraOffset = Vector3.TransformNormal(CAMERA_START_JUMP_OFFSET, m_avatar.World);
                // Clears the animation callbacks, since this method is itself used as one; without
                // this it would be called again on every animation change.
                m_avatar.SetNextAnimationCallback(null);
                m_avatar.SetCurrentAnimationCallback(null);
                m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.LONG_JUMP_CAM, new GameTime());
            }


        }

        public static void ResetSpectatorPosIndex()
        {
            // Must be called before each round of ResetToStartPosition calls, so spectators are
            // placed again from block 1; block 0 is the current attendee's.
            m_first_spectator_empty_pos = 1;
        }
        #endregion

        #region Functions

    

        /// <summary>
        /// method called when player press A on the parking
        /// </summary>
        internal override void Restart()
        {
            m_current_try = 0;
            m_wiped_out = false;

            // Jump Variables
            m_waiting_for_podium_state = false;
            m_celebrating = false;

            m_long_jump_tries = new float[MAX_TRIES];

            InitCamera();
        }

        public Vector3 GetJumpLimitPos()
        {
            if (m_starting_block != null)
            {
                // The same foul-line distance as m_distance_to_run, measured from the starting
                // block along its forward axis.
                return m_starting_block.Position + 37.165f * m_starting_block.World.Forward;
            }
            else return Vector3.Zero;
        }

        /// <summary>
        /// method to init the camera
        /// </summary>
        protected override void InitCamera()
        {
            // Init the camera to the first view so the avatar is sure to be correctly shown
            m_camera = m_engine.GetCameraManager(0).GetCamera(EvCameraManager.CameraType.LONG_JUMP_CAM);
            m_engine.SetNextCameraState(EvCameraManager.CameraType.LONG_JUMP_CAM, new GameTime(), 0);

        }

        /// <summary>
        /// abstract initialize method, must define the force with the script and the
        /// set the callback methods of the arrow
        /// </summary>
        public override void Initialize()
        {
            

            m_tries_back_ground = new EvTexture(Path.Combine(EvDirectories.ContentTexture2DDirectory,
                                                             TRIES_BG_FILE_NAME),
                                                             m_engine.ScreenManager);

            // Current try is a try finished. All the jumps saved in list is a try, not a try in progress
            m_current_try = 0;
            base.Initialize();
        }

        /// <summary>
        /// always used for music, back ground texture which doesn't require all the screen
        /// </summary>
        protected override void LoadContent()
        {
            m_tries_back_ground.Load(m_event.ContentManager);
            base.LoadContent();
        }
        #endregion

        #region StartJumpState

        /// <summary>
        /// State of the start event. It wait for the player to press a.
        /// </summary>
        protected void BeginStartJumpEventState()
        {
            InitCamera();
            m_AI_skipped_jump = false;
            m_time_elapsed_since_bad_start = 0.0f;
        }

        protected void StartJumpEventState(GameTime a_game_time)
        {
        }

        protected void EndStartJumpEventState()
        {

        }
        #endregion

        #region Jump Functions
        public override void Draw(GameTime gameTime)
        {
            m_can_update = true;

            base.Draw(gameTime);
        }
        /// <summary>
        /// Calculate the entering params to begin the jump state of the machine
        /// </summary>
        protected virtual void BeginJumpState()
        {
            // We store the position of the avatar on the running plane 
            m_take_off_distance = m_distance_run;

            // The time of jump is set to 0
            m_takeoff_time = 0.0f;
            m_take_off_speed = TAKE_OFF_SPEED; //...And the take off speed reset
            m_angle_chosen = false;
            if (!m_is_human)
            {
                if (m_event.BestHumanAngle != 0.0f)
                {
                    // AI angles are spread ±15° around the best human angle so that AI results
                    // follow the humans'. A best angle of 0 means no human has jumped yet.
                    m_angle = EvRandom.GetRandomFloat(m_event.BestHumanAngle - MathHelper.ToRadians(15.0f),
                                                      m_event.BestHumanAngle + MathHelper.ToRadians(15.0f));
                }
                else
                {
                    m_angle = EvRandom.GetRandomFloat(MathHelper.ToRadians(20.0f),
                                                      MAX_JUMP_ANGLE);
                }
            }
            else
            {
                m_angle = MathHelper.ToRadians(20.0f);
            }

            m_is_running = false;


            m_avatar.PlayAnimation(ANIMATIONS_NAME[m_jump_animation_index], false, ANIMATION_SPEED_FACTOR);
         
         
        }

        /// <summary>
        /// update function when avatar is jumping
        /// </summary>
        /// <param name="a_game_time"></param>
        protected virtual void JumpState(GameTime a_game_time)
        {
            if (m_is_human)
            {
                if (m_angle < MAX_JUMP_ANGLE
                    && EvGamePadsManager.GetGamePad(m_player_index).YPressed
                    && !m_angle_chosen)
                {
                    // The increment is added once per frame, not scaled by elapsed time, so 100/60
                    // degrees per frame is 100 degrees per second only at 60 frames per second.
                    m_angle += ANGLE_ADDED_PER_SEC;
                    // While Y is held the animation and the flight clock are slowed to 1%, which
                    // nearly freezes the jump while the angle is being chosen.
                    m_avatar.CurrentAnimationSpeedFactor = 0.01f;
                    CalculateAvatarJumpPosition((float)a_game_time.ElapsedGameTime.TotalSeconds * 0.01f);
                }
                else
                {
                    // Once Y is released the angle is locked; holding Y again later cannot raise
                    // it, because m_angle_chosen stays true until the next jump begins.
                    if (EvGamePadsManager.GetGamePad(m_player_index).YJustReleased)
                    {
                        m_angle_chosen = true;
                    }
                    // One per-frame increment can step past the 70° cap before the limit check
                    // stops it, so the overshoot is removed here.
                    ClampJumpAngle();
                   

                    // Scales the animation so its 1.328 s plays over the computed flight time,
                    // e.g. 1.328 / 1.41 ≈ 0.94.
                    m_avatar.CurrentAnimationSpeedFactor = m_jump_animation_length / ComputeTimeAndP();
                    CalculateAvatarJumpPosition((float)a_game_time.ElapsedGameTime.TotalSeconds);
                }
            }
            else
            {
                m_avatar.CurrentAnimationSpeedFactor = m_jump_animation_length / ComputeTimeAndP();
                CalculateAvatarJumpPosition((float)a_game_time.ElapsedGameTime.TotalSeconds);
            }

            DisplayAngle();
        }

        protected virtual float ComputeTimeAndP()
        {
            float vox = m_take_off_speed + AvatarSpeed;
            // Projectile range with g rounded to 10: p = v² sin(2a) / g. For example, v = 10 m/s
            // at 45° gives p = 100 * 1 / 10 = 10 m.
            float p = (vox * vox * (float)Math.Sin(2.0f * m_angle)) / 10.0f;
            // Flight time is range over horizontal speed: 10 m / (10 * cos 45°) ≈ 1.41 s. The
            // caller divides the animation length by this, so the jump animation lasts exactly as
            // long as the flight; a zero speed gives 0/0 here.
            float time = p / (vox * (float)Math.Cos(m_angle));

            EvDebugText.Print(new Vector2(100.0f, 100.0f), "p = " + p.ToString()
                              + "t = " + time.ToString()
                              + "angle " + MathHelper.ToDegrees(m_angle).ToString()
                              + " anim speed " + m_avatar.CurrentAnimationSpeedFactor.ToString());
            return time;
        }

        private void ClampJumpAngle()
        {
            if (m_angle > MAX_JUMP_ANGLE)
            {
                m_angle = MAX_JUMP_ANGLE;
            }
        }

        #endregion

        #region StandUpState



        /// <summary>
        /// end of the jump state
        /// </summary>
        protected virtual void EndJumpState()
        {
        }

        protected virtual void BeginStandUpState()
        {

            // count starts a 1!
            m_current_try++;

            m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_waiting_for_podium_state = false;
            m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            m_celebrating = false;
            
            // A skipped AI jump has to be simulated before StoreJump, because StoreJump reads the
            // avatar's landing position.
            ManageSkippedAIJump();
            
            if (m_is_current_attendee)
            {
                StoreJump();
                if (!m_wiped_out)
                {
                    m_engine.SoundManager.Play2DCue("sand_hit");
                    m_particle_emitter_hit_ground.Start(m_avatar.Position, m_game_time);
                }
            }

           
        }

        protected virtual void ManageSkippedAIJump()
        {
            if (m_AI_skipped_jump)
            {
                if (m_event.BestHumanAngle != 0.0f)
                {
                    m_angle = EvRandom.GetRandomFloat(m_event.BestHumanAngle - MathHelper.ToRadians(15.0f),
                                                      m_event.BestHumanAngle + MathHelper.ToRadians(15.0f));
                }
                else
                {
                    m_angle = EvRandom.GetRandomFloat(MathHelper.ToRadians(20.0f),
                                                      MAX_JUMP_ANGLE);
                }
                AvatarSpeed = EvRandom.GetRandomFloat(-1.0f, 0.5f);
                if (m_event.BestHumanSpeed > 5.0f)
                {
                    AvatarSpeed += m_event.BestHumanSpeed;
                }
                else
                {
                    AvatarSpeed += 5.0f;
                }
                // The random offset ranges from -1 to +0.5, so when the base is the 5 m/s fallback
                // the result can fall below 5; this keeps the floor at 5 m/s.
                if (AvatarSpeed < 5.0f) AvatarSpeed = 5.0f;

                m_take_off_speed = TAKE_OFF_SPEED;
                // Take-off is placed at 95% to 99% of the run length, which is always before the
                // foul line, so a skipped jump is never a foul.
                m_take_off_distance = m_distance_to_run*(0.95f + EvRandom.GetRandomFloat(0.0f, 0.04f));

                // A skipped AI jump is simulated in one step with its whole flight time, so the
                // avatar lands at once where a full jump would have ended.
                CalculateAvatarJumpPosition(ComputeTimeAndP());
                m_event.RefereePlayValidTryAnimation();
            }
        }

        /// <summary>
        /// state when the avatar wait for the next try. player or AI presses a button to continue
        /// </summary>
        /// <param name="a_game_time"></param>
        protected void StandUpState(GameTime a_game_time)
        {
            // First we check if the avatar has wiped out. If so we shortcut to celebrate and continue 
            if (!m_wiped_out)
            {
                // if the avatar has not wiped out

                // We check the remaining time before the end of the wipe out animation
                TimeSpan time_left = m_avatar.CurrentAnimationLength;
                time_left -= m_avatar.CurrentAnimationTime;

                // if the avatar is near the the end of the current animation of wipe out
                if (time_left.TotalSeconds < 0.1f && !(m_celebrating))
                {
                    // then we play the next animation. if the avatar did not wipe out
                    PlayEndStandUpAnimation();
                    m_celebrating = true;
                    m_time_left_celebrating = EvRandom.GetRandomFloat(3.0f, 7.0f);
                    //We set next animation to reset the avatar camera at the job stage
                    m_avatar.SetNextAnimationCallback(SetCameraOnAvatarFace);
                }

            }
            else//if the avatar wiped out or was blatant
            {
                // After a wipe-out the AI wait is drawn once, when no wait is pending, and the
                // countdown below then moves an AI that wiped out on to the next attendee.
                if (m_time_left_celebrating <= 0.0f)
                    m_time_left_celebrating = EvRandom.GetRandomFloat(3.0f, 7.0f);
            }

            if ((m_celebrating || m_wiped_out))
            {
                if (!m_waiting_for_podium_state && m_is_current_attendee)
                {
                    DisplayPressAToContinue();
                    if (m_is_human)
                    {
                        // if it's a human player, we wait for the button to be hitted

                        if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed)
                        {
                            WaitForPodiumAndSetNextAttendee();
                        }
                    }
                    else
                    {
                        // if it's an AI, we wait a certain time, then continue
                        m_time_left_celebrating -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
                        // if the time has came, we do like if the player has pressed the A button

                        if (m_time_left_celebrating < 0.0f ||
                            EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                        {
                            m_time_left_celebrating = 0.0f;
                            WaitForPodiumAndSetNextAttendee();
                        }
                    }
                }
            }
            if (!m_waiting_for_podium_state && m_is_current_attendee && m_celebrating)
            {
                DisplayTries();

            }
        }

        /// <summary>
        /// swith case for the animation played when the avatar is ending the celebration
        /// </summary>
        private void PlayEndStandUpAnimation()
        {
            if (m_is_current_attendee)
            {
                for (int i = 0; i < m_current_try; i++)
                {
                    // If any earlier try beats the latest one (the latest compares with itself and
                    // never wins), the avatar claps; only a new personal best gets the idle pose
                    // and the crowd cheer.
                    if (m_long_jump_tries[i] > m_long_jump_tries[m_current_try - 1])
                    {
                        m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.INTERMEDIATE_CLAP, true, 0.1f);
                        return ;
                    }
                }
                m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.INTERMEDIATE_IDLE, true, 0.1f);
                m_engine.SoundManager.Play2DCue("crowd_cheer");
            }

        }

      

        private void WaitForPodiumAndSetNextAttendee()
        {
            m_avatar.PlayRandomStandAnimation(true);
            m_event.SetNextAttendee();
            m_waiting_for_podium_state = true;

            // After the last try the state machine stays in stand-up, and
            // m_waiting_for_podium_state keeps this block from running again.
            if (!Finished)
            {
                m_FSM.GoToState(m_start_jump_event_state);
            }
        }

        private void DisplayAngle()
        {
            m_event.DisplayAngle(m_angle);
        }

      /// <summary>
      /// Display to tell how to play the game
      /// </summary>
        private void DisplayPressAToContinue()
        {
            string display = "press ";
            m_engine.FontManager.DrawString(ref display, PRESS_A_POS, Color.White, EvFontManager.EvFontAlignment.RIGHT, 0, 1.0f);
            display = " to continue";
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.AButton,
                                            1.0f,
                                            ref display,
                                            PRESS_A_BUTTON_POS,
                                            Color.White,
                                            0,
                                            1.0f,
                                            true);
            
        }
        
        protected void DisplayPressYToSkip()
        {
            if (!m_FSM.IsState(m_stand_up_state))
            {
                string display = "press ";
                m_engine.FontManager.DrawString(ref display, PRESS_Y_POS, Color.White, EvFontManager.EvFontAlignment.RIGHT, 0, 1.0f);
                display = " to skip";
                m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.YButton,
                                                1.0f,
                                                ref display,
                                                PRESS_Y_BUTTON_POS,
                                                Color.White,
                                                0,
                                                1.0f,
                                                true);
            } 
        }

        private void DisplayTries()
        {
            if (m_is_current_attendee)
            {
                m_tries_back_ground.RenderOnScreen(TRIES_BACK_GROUND_POSITION);
                string display = m_nick_name;
                m_engine.FontManager.DrawString(ref display, TRIES_DISPLAY_POSITION[0], 0, DISPLAY_TRIES_SIZE);
                Color string_color = Color.White;
                float best_jump = 0.0f;
                int best_jump_index = -1;
                // Only finished tries are scanned. On a tie the first try keeps gold, and the
                // latest try is always shown in green-yellow, even when it is the best one.
                for (int i = 0; i < m_current_try; i++)
                {
                    if (best_jump < m_long_jump_tries[i])
                    {
                        best_jump = m_long_jump_tries[i];
                        best_jump_index = i;
                    }
                }
                for (int i = 0; i < m_current_try; i++)
                {
                    
                    display = String.Format("{0:F02}m", m_long_jump_tries[i]);
                    if (i == m_current_try - 1)
                    {
                        string_color = Color.GreenYellow;
                    }
                    else if (i == best_jump_index)
                    {
                        string_color = Color.Gold;
                    }
                    else
                    {
                        string_color = Color.White;
                    }

                    // Slot 0 holds the name, so tries use slots 1 to 6; the array has 7 entries,
                    // one for the name and one for each of the MAX_TRIES tries.
                    m_engine.FontManager.DrawString(ref display, TRIES_DISPLAY_POSITION[i+1], string_color, EvFontManager.EvFontAlignment.CENTER, 0, DISPLAY_TRIES_SIZE);
                }
            }
        }

        

        protected virtual void EndStandUpState()
        {
            m_particle_emitter_hit_ground.Stop();
            
            LongJumpEvent eve = m_event as LongJumpEvent;
            // The as-cast gives null if the event is not a LongJumpEvent, and the next call then
            // throws.
            eve.SetScoreKeeper();
           
        }

        protected override void Dispose(bool disposing)
        {
            if (m_particles_system_hit_ground != null)
            {
                m_particles_system_hit_ground.Dispose();
                m_particles_system_hit_ground = null;
            }

            // The base class is disposed last, because the avatar's disposal uses the resources
            // released above; in the other order the process crashes.
            base.Dispose(disposing);//l’appel de la classe parente doit être fait apres car on “dispose” les trucs utilisé dans le disposing d’avatar, on segfault sinon.
        }


        #endregion

        #region Race Functions
        /// <summary>
        /// method to catch the race player ok event
        /// </summary>
        internal virtual void SetRaceJumpEventState()
        {
            // We need this test to avoid the case where the configuration button is pressed a bit before the avatar
            // has stopped running
            // State machine can only go from race event to start event
            if (!(m_FSM.IsState(m_stand_up_state)) && !(m_FSM.IsState(m_long_jump_state)))
            {
                m_FSM.GoToState(m_race_jump_event_state);
            }

        }
        #endregion

        #region RaceJumpState

        /// <summary>
        /// Calculate the position of the avatar thanks to the classic physics 
        /// </summary>
        /// <param name="a_time_elapsed_in_sec">Timestep in seconds for physics</param>
        protected virtual void CalculateAvatarJumpPosition(float a_time_elapsed_in_sec)
        {
            m_takeoff_time += a_time_elapsed_in_sec;

            // First calculate the position on the running plane
            Vector3 pos = GetJumpPos();

            float vx = (AvatarSpeed + m_take_off_speed);

            // The horizontal offset is computed from the take-off point and the total time since
            // take-off, not accumulated per frame, so a frame that is slow or dropped does not
            // drift the landing.
            pos.X = pos.X + vx * (float)Math.Cos(m_angle) * m_takeoff_time;

            // Calculate impact on Y axis - Jump movement
            // x = vy + g * t²/2 ==> x = m_take_off_speed * m_takeoff_time - 5 * t²
            // x = v cos angle t  

            float delta_y = Math.Abs(vx) * (float)Math.Sin(m_angle) * m_takeoff_time
                                   - 5.0f * m_takeoff_time * m_takeoff_time;

            // If the player touches the floor

            if (m_takeoff_time >= 0.0f && IsTouchingFloor(ref pos, delta_y))
            {
                // We set the altitude of the avatar the right way
                pos.Y = 0.0f;

                HandleAvatarWhenTouchingFloor(pos);
                // We set the altitude of the avatar for animation feet diff
                m_avatar.SetJumpAltitude(0.0f);

            }
            else
            {
                pos.Y = pos.Y + delta_y;
                m_avatar.SetJumpAltitude(pos.Y);
            }

            Matrix world_pos = m_avatar.World;
            m_event.CalculateAvatarWorld(ref world_pos, pos, m_distance_run, (int)m_player_index);
            m_avatar.World = world_pos;
            UpdateAvatarCamera();

        }

        /// <summary>
        /// Do what has to be done on specific cases of the avatar touching the floor after a try
        /// </summary>
        protected virtual void HandleAvatarWhenTouchingFloor(Vector3 pos)
        {
            // Only do that if the player has not wiped out yet
            if (!m_FSM.IsState(m_stand_up_state))
            {
                Matrix world_pos = m_avatar.World;
                m_event.CalculateAvatarWorld(ref world_pos, pos, m_distance_run, (int)m_player_index);
                m_avatar.World = world_pos;
                m_FSM.GoToState(m_stand_up_state);
            }
        }

        /// <summary>
        /// Specific treatment with the floor for long jump
        /// </summary>
        /// <param name="delta_Y">Backup public variable for gizmo display</param>
        /// <returns></returns>
        protected virtual bool IsTouchingFloor(ref Vector3 pos, float delta_Y)
        {
            return pos.Y + delta_Y < 0.0f;
        }

        /// <summary>
        /// Compute the position where the player takeoffs.
        /// </summary>
        /// <returns>Where the player takeoffs.</returns>
        protected virtual Vector3 GetJumpPos()
        {
            // The take-off point is measured along the block's forward axis from the distance run
            // at take-off.
            Vector3 pos = m_starting_block.Position + m_take_off_distance * m_starting_block.World.Forward;
            return pos;
        }


        #endregion


        #region Update Functions
        public override void StateInitial(GameTime a_GameTime)
        {
            m_FSM.GoToState(m_start_jump_event_state);
        }

        public void SetHighScore()
        {
            if (m_is_human)
            {
                float best_length = 0.0f;
                foreach (float jump in m_long_jump_tries)
                {
                    float lJump = (float)jump;
                    if (lJump > best_length)
                    {
                        best_length = lJump;
                    }
                }
               
                m_engine.GetHighScoreComponent().SetNewScore(m_player_index,
                                                             TimeSpan.Zero,
                                                             m_event.Name,
                                                             "",
                                                             best_length);

            }

        }

        internal override void SetStartEventState()
        {
            m_FSM.GoToState(m_start_jump_event_state);
        }

        /// <summary>
        /// Store the jump result
        /// </summary>
        protected virtual void StoreJump()
        {
            if (!m_wiped_out)
            {
                // The landing is scored from the avatar's world X minus the run length, so it
                // assumes the runway starts at X = 0 and points along +X; a landing before the
                // line is floored to 0 and never counts as a negative jump.
                m_long_jump_tries[m_current_try - 1] = Avatar.Position.X - 37.165f;
                if (m_long_jump_tries[m_current_try - 1] < 0.0f) m_long_jump_tries[m_current_try - 1] = 0.0f;
                m_event.SetBestJump(m_long_jump_tries[m_current_try - 1], m_angle, AvatarSpeed);
            }
            else
            {
                m_long_jump_tries[m_current_try - 1] = 0.0f;
            }
        }


        /// <summary>
        /// method of update
        /// </summary>
        /// <param name="gameTime">game time</param>
        public override void Update(GameTime gameTime)
        {
            m_game_time = gameTime;

            // The hit-ground particles are turned half a turn from the avatar's orientation.
            m_particle_emitter_hit_ground.Orientation = m_avatar.World * Matrix.CreateRotationY(MathHelper.Pi);
            // Update 3D particles systems
            m_particle_emitter_hit_ground.Update(gameTime, Position);

            // Holds a minimum running speed of 5 m/s while the run is still short of the line, so
            // the speed cannot drop below the value it starts at.
            if (DistanceRun < m_distance_to_run
                && !IsStoppingRunning
                && AvatarSpeed < 5.0f)
            {
                AvatarSpeed = 5.0f;
            }

            base.Update(gameTime);
            // Cleared after each update and set again in Draw, so m_can_update is true only when a
            // draw happened since the last update.
            m_can_update = false;
        }


        #endregion

        #region RaceState

        /// <summary>
        /// Begin the race event
        /// </summary>
        private void BeginRaceJumpEventState()
        {
            // We play the sprint animation
            m_avatar.PlayAnimation(ANIMATIONS_NAME[0], true, TIME_TO_BLEND_WITHIN_START_AND_RUN);

            // initialize the initial time variable for elapsed time in the update function 
            m_is_running = true;
            AvatarSpeed = 5.0f;
            m_avatar.CurrentAnimationSpeedFactor = AvatarSpeed * ANIMATION_SPEED_FACTOR;

            // Start hitting the ground with particles
            m_particle_emitter.Start(Position, new GameTime());

            // Reset stopping running variables
            m_is_stopping_running = false;
            m_stop_running_animation_played = false;
            m_particle_system.Visible = true;
            m_AI_skipped_jump = false;
            m_debug_race_duration = 0.0f;
        }

        /// <summary>
        /// Handle the avatar positions for the jump event
        /// </summary>
        /// <param name="a_game_time">delta time per frame</param>
        protected virtual void RaceJumpEventState(GameTime a_game_time)
        {
            // Check if user input was good
            if (m_is_running && !(m_stop_running_animation_played))
            {
                CalculateAvatarPosition(a_game_time);
                m_debug_race_duration += (float)a_game_time.ElapsedGameTime.TotalSeconds;

                if (m_distance_run >= m_distance_to_run)
                {
                    if (!m_is_stopping_running)
                    {
                        // Indexed by m_current_try before BeginStandUpState increments it, so this
                        // writes the slot the stand-up state then overwrites through m_current_try
                        // - 1; an overrun therefore scores 0 for the try in progress.
                        m_long_jump_tries[m_current_try] = 0.0f;
                        //We're stopping when overrun
                        m_event.RefereePlayFoulTryAnimation(true);
                    }

                    StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.DISAPPOINTED, 1.5f);
                    return;
                }

                // Update avatars with custom update functions
                if (m_is_human)
                {
                    UpdatePlayerLongJumpAttendee();

                }
                else
                {
                    UpdateAILongJumpAttendee();
                }
            }
            else
            {
                // Reached when the run has stopped (overrun or stop animation done); the try is
                // treated as a wipe-out, and the camera goes back to the face when the current
                // animation ends.
                m_avatar.SetCurrentAnimationCallback(SetCameraOnAvatarFace);
                m_wiped_out = true;
                if (!(m_FSM.IsState(m_stand_up_state)))
                {
                    m_FSM.GoToState(m_stand_up_state);
                }

            }

        }

        /// <summary>
        /// Stop avatar animation and all timers in this state.
        /// </summary>
        private void EndRaceJumpEventState()
        {
            m_particle_emitter.Stop();
            m_is_running = false;
        }

        /// <summary>
        /// Update function for the AI attendee in the long jump event (race part)
        /// </summary>
        protected virtual void UpdateAILongJumpAttendee()
        {
            float idealJump = (m_event.BestHumanSpeed) ;
            // Without a usable human speed (below 5 m/s) the AI aims for a random 8 to 10 m/s.
            if (idealJump < 5.0f) idealJump = EvRandom.GetRandomFloat(8.0f, 10.0f);
            if (AvatarSpeed < idealJump + EvRandom.GetRandomFloat(-1.0f, 0.5f) &&
                DistanceRun < m_distance_to_run * (0.9f + EvRandom.GetRandomFloat(0.0f, 0.1f)))
            {
                // GetRandomByte(3) is treated as one of three values, so on average the AI adds
                // speed on one frame in three.
                byte random_value = EvRandom.GetRandomByte(3);
                // 1 chance of 3 to fire a key and it increment speed
                if (random_value == 0)
                {
                    if (AvatarSpeed < SPEED_THRESHOLD[m_event_index])
                    {
                        AvatarSpeed += SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                    }
                    else
                    {
                        AvatarSpeed += SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                    }
                }
            }

            // If we are near the take off line, then we jump
            if (DistanceRun >m_distance_to_run*(0.95f + EvRandom.GetRandomFloat(0.0f, 0.1f)))
            {
                m_FSM.GoToState(m_long_jump_state);
                m_event.RefereePlayValidTryAnimation();

            }
            else
            {
                SkipAIIfUserAsked(); 
            }
        }

        public virtual bool SkipAIIfUserAsked()
        {
            // Skipping is offered only during the run-up; once the AI is in the air or has landed,
            // the prompt and the Y press are ignored.
            if (!(m_FSM.IsState(m_long_jump_state)
                    || m_FSM.IsState(m_stand_up_state)))
            {
                if (!m_AI_skipped_jump)
                {
                    DisplayPressYToSkip();
                }
                // Skip AI if the user want to see his jump
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).YJustPressed && !m_AI_skipped_jump)
                {
                    m_engine.ScreenManager.StartFadeTransitionScreen(1.0f);
                    m_avatar.PlayAnimation(ANIMATIONS_NAME[3], false, 0.05f);
                    m_AI_skipped_jump = true;
                    // Resets the flight clock so that ManageSkippedAIJump measures the simulated
                    // flight from zero.
                    m_takeoff_time = 0.0f;

                    if (!(m_FSM.IsState(m_stand_up_state)))
                    {
                        m_FSM.GoToState(m_stand_up_state);
                    }

                    return true;
                }
            }
            return false;
        }

        internal override void UpdateAvatarCamera()
        {
            if (m_camera != null)
            {
                m_camera.TargetShift = Vector3.TransformNormal(CAMERA_RACE_JUMP_TARGET_OFFSET, m_avatar.World);
                m_camera.CameraOffset = Vector3.TransformNormal(CAMERA_RACE_JUMP_OFFSET, m_avatar.World);
                m_camera.TargetPosition = m_avatar.Position;
            } 
        }


        /// <summary>
        /// Update function for the player attendee in the long jump event
        /// </summary>
        protected virtual void UpdatePlayerLongJumpAttendee()
        {
            // Speed is only gained when A and B alternate: each button counts only when the other
            // was the last one pressed, and pressing both in the same frame counts neither.
            if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed
             && !EvGamePadsManager.GetGamePad(m_player_index).BJustPressed
             && m_B_button_pressed)
            {
                if (IsRunning)
                {
                    if (AvatarSpeed < SPEED_THRESHOLD[m_event_index])
                    {
                        AvatarSpeed += SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                    }
                    else
                    {
                        AvatarSpeed += SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                    }
                    m_B_button_pressed = false;
                    m_A_button_pressed = true;
                }
            }
            else if (EvGamePadsManager.GetGamePad(m_player_index).BJustPressed
                && !EvGamePadsManager.GetGamePad(m_player_index).AJustPressed
                && m_A_button_pressed && IsRunning)
            {
                if (AvatarSpeed < SPEED_THRESHOLD[m_event_index])
                {
                    AvatarSpeed += SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                }
                else
                {
                    AvatarSpeed += SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                }
                m_B_button_pressed = true;
                m_A_button_pressed = false;

            }

            // if the player has engaged the jump, he can't change the amount of jump anymore
            if (m_distance_run > LONG_JUMP_TRESHOLD_DISTANCE_TO_JUMP
                && EvGamePadsManager.GetGamePad(m_player_index).YJustPressed)
            {
                m_FSM.GoToState(m_long_jump_state);
                m_event.RefereePlayValidTryAnimation();
            }
        }
        #endregion

        #region Helpers

        internal override void SetStartRaceAnimation()
        {
            if (!m_AI_skipped_jump)
            {
                m_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.INTERMEDIATE_CLAP, true);
            }
        }
        #endregion

        #region Override CompareTo
        public override int CompareTo(Object obj)
        {   
            if(obj is LongJumpAttendee)
            {
                float l_best_try=0;
                //get my best try 
                for( int i = 0; i<m_long_jump_tries.Length; i++)
                    if(m_long_jump_tries[i] > l_best_try)
                        l_best_try = m_long_jump_tries[i];

                LongJumpAttendee tAttendee = (LongJumpAttendee)obj;
                float tBestTry=0;
                //get his best try 
                for( int i = 0; i<tAttendee.m_long_jump_tries.Length; i++)
                    if(tAttendee.m_long_jump_tries[i] > tBestTry)
                        tBestTry = tAttendee.m_long_jump_tries[i];
                
                // Sorts in descending order: the longer best jump comes first. On a tie a human
                // comes before an AI; two humans or two AIs that tie compare equal.
                if ( l_best_try < tBestTry ) 
                     return 1;
                if ( l_best_try == tBestTry ) 
                    {
                        if( IsHuman == tAttendee.IsHuman )
                            return 0;
                        if( IsHuman )
                            return -1;
                        else return 1;
                    }
                
                return -1;
            }
            else throw new ArgumentException("Object is not a LongJumpAttendee");
        }
        #endregion
    }
}
