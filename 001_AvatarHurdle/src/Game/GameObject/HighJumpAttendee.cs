using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Calvovio;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics.EvParticles;
using Calvovio.EvCameras;
using Calvovio.EvDebug;
using EvSharedStruct;
using AvatarHurdle.GameScreen;

namespace AvatarHurdle.Game.GameObject
{
    //-------------------------------------------------------------------------------------
    class HighJumpAttendee : LongJumpAttendee
    {
        #region members
        EvParticlesSystem m_particles_system_hit_mattress;
        protected EvParticlesEmitter m_particle_emitter_hit_mattress;

        static readonly float TAKE_OFF_ANGLE = MathHelper.ToRadians(77);
        const float HIGH_JUMP_ANIM_LENGTH = 1.47f; //this value should be same as animation length in seconds

        public const float JUMP_HEIGHT_OFFSET = 0.37f; //measure up to the top of the bar, not bcs of anim

        public const float HIGH_JUMP_LOWER_JUMP = 01.54f;

        /// <summary>
        /// Run-up length to the take-off point, in metres.
        /// </summary>
        const float LongJumpPlateformPosition = HighJumpEvent.HIGH_JUMP_DISTANCE_TO_RUN;
        /// <summary>
        /// Height of the avatar standing on the high-jump floor.
        /// </summary>
        const float INITIAL_AVATAR_Y = HighJumpEvent.HIGH_JUMP_FLOOR_ALTITUDE;
        /// <summary>
        /// Lowest AI run-up speed; below about 3.4 m/s the jump arc has no solution.
        /// </summary>
        const float MIN_AI_HIGH_JUMP_SPEED = 5f;
        /// <summary>
        /// Largest amount an AI run-up speed may fall under its target.
        /// </summary>
        const float RandomSpeedFactor = 0.5f;
        /// <summary>
        /// One chance in this many, each frame, that an AI adapts its speed.
        /// </summary>
        const byte NB_HIGH_SPED_ADAPTMENT_ATTEMPT = 3;

        float m_max_height;
        Vector3 m_starting_position;
        #endregion //members
	
        #region properties
        public Vector3 StartJumpPos
        {
            get { return m_starting_position;}
        }
        #endregion //properties

        #region public methods
        public HighJumpAttendee(EvEngine  a_engine, Dash100Event a_event, 
            EvStartingBlockSettings.EvStartingEntityBlockID a_ID, EvAvatar a_avatar, 
            bool a_is_human, string a_nick_name, 
            PlayerSelectionScreen.PlayerCountry a_country, EventType a_event_type)
            : base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_event_type)
        {
            m_distance_to_run = LongJumpPlateformPosition;

            //particles
            m_particles_system_hit_mattress = m_engine.CreateParticleSystem("hit_mattress", m_event.ContentManager);
            m_particle_emitter_hit_mattress = new EvParticlesEmitter(m_particles_system_hit_mattress);
        }

        /// <summary>
        /// Advances the jump by recomputing the position from the fixed jump point and the total
        /// time in the air, not by adding a per-frame step. A late frame therefore moves the avatar
        /// further but never changes the arc.
        /// </summary>
        override protected void CalculateAvatarJumpPosition(float a_time_elapsed_in_sec)
        {
            // m_takeoff_time is zeroed in BeginJumpState and in the skip path. It must be zero
            // before the first call, or the arc starts part-way through.
            m_takeoff_time += a_time_elapsed_in_sec;

            Vector3 avatar_pos = GetJumpPos();
            float speed = AvatarSpeed + m_take_off_speed; //add this horizontal speed 

            // The run-up goes toward negative X, so the horizontal travel is subtracted.
            avatar_pos.X = avatar_pos.X  - speed * (float)Math.Cos(m_angle) * (float)(m_takeoff_time);
  
            // Height above the jump point under a gravity of 10 m/s² (5·t² = ½·10·t²). It matches
            // the 10.0f used in ComputeTimeAndP.
            float deltaY = Math.Abs(speed) * (float)Math.Sin(m_angle) * (float)(m_takeoff_time) - 5*m_takeoff_time*m_takeoff_time;

            //code below handle the case where avatar land back on ground
            if (m_takeoff_time >= 0.5f && IsTouchingFloor(ref avatar_pos, deltaY))
            {
                avatar_pos.Y =  INITIAL_AVATAR_Y;

                if (!m_FSM.IsState(m_stand_up_state))
                    m_FSM.GoToState(m_stand_up_state);

                m_avatar.SetJumpAltitude(0);
            }
            else//still in the air
            {
                avatar_pos.Y += deltaY;
                m_avatar.SetJumpAltitude(avatar_pos.Y - INITIAL_AVATAR_Y); //set avatar altitude. it will move in an animation corresponding to jump height
            }

            Matrix new_avatar_world_matrix = m_avatar.World;
            m_event.CalculateAvatarWorld(ref new_avatar_world_matrix, avatar_pos, m_distance_run, (int)m_player_index);
            m_avatar.World = new_avatar_world_matrix;
            UpdateAvatarCamera();
        }

        /// <summary>
        /// Returns the flight time t and stores the peak height in m_max_height. The landing point
        /// is taken 0.522 m above the take-off point. Example: speed 6, angle 77° gives vy≈5.85 and
        /// vx≈1.35, so d≈1.45 m, t≈1.07 s and m_max_height≈1.70 m.
        /// </summary>
        override protected float ComputeTimeAndP()
        {
            float speed = m_take_off_speed + AvatarSpeed;
            float vy = speed * (float)Math.Sin(m_angle);
            float vx = speed * (float)Math.Cos(m_angle);
            // Projectile range to a landing 0.522 m higher: vx/g·(vy + √(vy² − 2·g·0.522)). If vy²
            // < 10.44 that height is out of reach and the square root is taken as 0, so the jump
            // ends at its apex.
            float d = speed * (float)Math.Cos(m_angle) / 10.0f * (vy + (float)Math.Sqrt(Math.Max(0.0f, vy * vy + 2 * -10.0f * 0.522f)));
            float t = d / vx;
            float d_2 = d / 2.0f;
            // Height of the parabola at half the range, which is its apex.
            m_max_height = d_2 * (float)Math.Tan(m_angle) - 10.0f * d_2 * d_2 / (2.0f * vx * vx);

            EvDebugText.Print( //This print is very usefull
                new Vector2(100, 100),
                "h = " + m_max_height.ToString() +
                "t = " + t.ToString() +
                "angle " + MathHelper.ToDegrees(m_angle).ToString() +
                " anim speed " + m_avatar.CurrentAnimationSpeedFactor.ToString());

            return t;
        }

        protected override void Dispose(bool disposing)
        {
            if (m_particles_system_hit_mattress != null)
            {
                m_particles_system_hit_mattress.Dispose();
                m_particles_system_hit_mattress = null;
            }

            base.Dispose(disposing);
        }
    	#endregion //public methods

        #region protected methods
        override protected Vector3 GetJumpPos()
        {
            return m_starting_block.Position; // High Jump avatar will start high jump to the lower and bigger block starting block
        }

        override protected bool IsTouchingFloor(ref Vector3 pos, float delta_Y)
        {
            return pos.Y + delta_Y < INITIAL_AVATAR_Y;//avatar is setup level with floor
        }
        #endregion //protected methods

        #region jump state
        /// <summary>
        /// Reset the jump values before JumpState runs. The peak height and the air time come from
        /// these.
        /// </summary>
        protected override void BeginJumpState()
        {
            m_max_height = 0;
            m_takeoff_time = 0;                     //time in the air
            m_take_off_speed = 0;                   //speed added to avatar because of the boost jump
            m_angle =  TAKE_OFF_ANGLE;              //angle of the jump            
            m_is_running = false;

            m_avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[(int)Animation.CHPPER_JUMP_MATTRESS], false, ANIMATION_SPEED_FACTOR);
            SetHighJumpCamera();
        }

        override protected void JumpState(GameTime a_game_time)
        {
            float time; //time the jump will take to complete in 
            time = ComputeTimeAndP();
            //IMPORTANT: change the animation speed in order to have the foot on the plate on landing
            m_avatar.CurrentAnimationSpeedFactor = HIGH_JUMP_ANIM_LENGTH / time;
            CalculateAvatarJumpPosition((float)a_game_time.ElapsedGameTime.TotalSeconds);

            float max_height_cm; //beeing precise too ...
            // The bar is checked only from the apex on, so it cannot drop while the avatar is
            // still rising.
            if (m_takeoff_time >= time / 2)//bar should come off after avatar is the top of jump (not much time after falling down)
            {
                // Truncates to whole centimetres: 1.698 + 0.37 = 2.068 gives 206, which becomes
                // 2.06.
                max_height_cm = (float)Math.Floor((m_max_height + JUMP_HEIGHT_OFFSET) * 100); //degage les centimetre vers le haut sans virgule
                max_height_cm /= 100;

                // The bar drops only when the jump is at least 1 cm below the best height.
                // Example: 2.06 drops at a best of 2.07 but not at 2.065.
                if (max_height_cm + 0.01f <= m_event.BestHeightJumped) //comparison must be done in centimeter (not meter for precision problem)
                    m_event.DropBar(a_game_time);
            }
        }

        protected override void EndJumpState()
        {
        }
        #endregion //jump state

        #region race
        override protected void RaceJumpEventState(GameTime a_game_time)
        {
            //if is running run
            if (m_is_running && !m_stop_running_animation_played)
            {
                //human players code
                CalculateAvatarPosition(a_game_time);
                m_debug_race_duration += (float)a_game_time.ElapsedGameTime.TotalSeconds;

                if (m_is_human)
                    UpdatePlayerLongJumpAttendee();
                else//AI code
                    UpdateAILongJumpAttendee();
            }
            else//avatar end his running phase
            {
                //wiped out
                m_avatar.SetCurrentAnimationCallback(SetCameraOnAvatarFace);
                // A run that ends without reaching the jump state counts as a wipe-out, and the
                // mattress particles are then not started.
                m_wiped_out = true;

                if (!m_FSM.IsState(m_stand_up_state))//avatar wiped out
                    m_FSM.GoToState(m_stand_up_state);
            }
        }
        #endregion race

        #region reset pos
        /// <summary>
        /// The current player is placed on landing block 0 and moved back by
        /// OFFSET_FROM_JUMP_POINT. Every other attendee takes the next free spectator block.
        /// </summary>
        public override void ResetToStartPosition(byte a_current_player_index)
        {
            EvStartingBlockSettings.EvStartingBlockType type = EvStartingBlockSettings.EvStartingBlockType.HIGH_JUMP_LANDING;

            if ((int)m_player_index != a_current_player_index)//resetting spectators
            {
                m_starting_block = m_engine.GetStartingBlock(type,
                    (EvStartingBlockSettings.EvStartingEntityBlockID)LongJumpAttendee.m_first_spectator_empty_pos);

                if (m_starting_block != null) m_avatar.World = m_starting_block.World; 
                m_avatar.PlayRandomStandAnimation(true);

                m_avatar.CurrentAnimationSpeedFactor = 1.0f;

                // The static counter only grows here, so each spectator reset in a round gets its
                // own block.
                LongJumpAttendee.m_first_spectator_empty_pos++;
                m_is_current_attendee = false;
            }
            else
            {
                m_is_current_attendee = true;
                m_wiped_out = false;
                m_max_height = 0;
                m_starting_block = m_engine.GetStartingBlock(type,
                    (EvStartingBlockSettings.EvStartingEntityBlockID)(byte)0);   //start jumping with first starting blok
                
                //change avatar position so he is aligned with bar
                if (m_starting_block != null)
                {
                    m_avatar.World = m_starting_block.World;
                    // The saved start is used as the run-up origin, so it must be taken after the
                    // offset is applied.
                    m_avatar.Position = m_avatar.Position - HighJumpEvent.OFFSET_FROM_JUMP_POINT; //make avatar to the beginning of run up
                    m_starting_position = m_avatar.Position;
                }

                SetCameraOnAvatarFace();
                m_avatar.PlayRandomStandAnimation(true);
                m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            }

            m_is_running = false;
            m_distance_run = 0;
            m_best_runner_distance_run = 0;

            m_is_stopping_running = false;
            m_particle_system.Visible = false;

            m_AI_skipped_jump = false;
        }

        public override void Update(GameTime gameTime)
        {
            // The emitter is turned half a turn about Y from the avatar's facing.
            m_particle_emitter_hit_mattress.Orientation = m_avatar.World * Matrix.CreateRotationY(MathHelper.Pi);
            m_particle_emitter_hit_mattress.Update(gameTime, Position);
            base.Update(gameTime);
        }
        #endregion

        #region to see
        //Updatte secific to AI
        override protected void UpdateAILongJumpAttendee()
        {
            // The AI stops accelerating at a random point between 90 % and 100 % of the run-up
            // distance.
            const float CLOSE_FACTOR = 0.9f; //in this case it is not really distance (1 meter seems already too much, it would be usefull to stop closer, but seem to work as it is)

            float speed = m_event.BestHumanSpeed;

            if (speed < MIN_AI_HIGH_JUMP_SPEED)
                speed = MIN_AI_HIGH_JUMP_SPEED;

            // The target speed is the best human speed, floored at MIN_AI_HIGH_JUMP_SPEED, with
            // random jitter.
            if (AvatarSpeed < speed + EvRandom.GetRandomFloat(-RandomSpeedFactor, TIME_TO_BLEND_WITHIN_START_AND_RUN) &&
                DistanceRun < m_distance_to_run * (CLOSE_FACTOR + EvRandom.GetRandomFloat(0, (1.0f - CLOSE_FACTOR))))//not too close of jump point
            {
                // A speed gain happens only when the random byte is 0, which spreads the AI's
                // speed-ups like button presses.
                byte random_change = EvRandom.GetRandomByte(NB_HIGH_SPED_ADAPTMENT_ATTEMPT);
                if (random_change == 0)
                {
                    if (AvatarSpeed < Dash100mRunner.SPEED_THRESHOLD[m_event_index])
                        AvatarSpeed += Dash100mRunner.SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                    else
                        AvatarSpeed += Dash100mRunner.SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                }
            }

            if (DistanceRun >= LongJumpPlateformPosition) //might be a delegate
                m_FSM.GoToState(m_long_jump_state);
            else
                SkipAIIfUserAsked();
                
        }

        public override bool SkipAIIfUserAsked()
        {
            if (!m_FSM.IsState(m_long_jump_state) && !m_FSM.IsState(m_stand_up_state))
            {
                //allow the user to skip the run ups
                if (!m_AI_skipped_jump)
                    DisplayPressYToSkip();

                // The skip works only once per run-up because of m_AI_skipped_jump.
                // ResetToStartPosition clears the flag.
                if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).YJustPressed &&
                    !m_AI_skipped_jump)
                {
                    //play a arm in the air animation, this takes about a second
                    m_avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[(int)Animation.VICTORY_PTO], true);
                    //to be nice, avatar is celebrating his jump
                    SetHighJumpCamera();
                    //mask the buggy ending
                    m_engine.ScreenManager.StartFadeTransitionScreen(2f);
                    //skip his jump
                    m_AI_skipped_jump = true;

                    // The time is zeroed so that ManageSkippedAIJump can place the avatar with a
                    // single step equal to the full flight time.
                    m_takeoff_time = 0;

                    if (!m_FSM.IsState(m_stand_up_state))//avatar wiped out
                        m_FSM.GoToState(m_stand_up_state);

                    return true;
                }
            }
            return false;
        }

        override protected void UpdatePlayerLongJumpAttendee()
        {
            // Presses count only when A and B alternate. Pressing both in the same frame, or the
            // same button twice, adds no speed.
            if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed &&
                !EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && 
                m_B_button_pressed)
            {
                if (IsRunning)
                {
                    if (AvatarSpeed < Dash100mRunner.SPEED_THRESHOLD[m_event_index])
                        AvatarSpeed += Dash100mRunner.SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                    else
                        AvatarSpeed += Dash100mRunner.SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                    
                    m_B_button_pressed = false;
                    m_A_button_pressed = true;
                }
            }
            else if (EvGamePadsManager.GetGamePad(m_player_index).BJustPressed &&
                !EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && 
                m_A_button_pressed &&
                IsRunning)
            {
                if (AvatarSpeed < Dash100mRunner.SPEED_THRESHOLD[m_event_index])
                    AvatarSpeed += Dash100mRunner.SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                else
                    AvatarSpeed += Dash100mRunner.SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];

                m_B_button_pressed = true;
                m_A_button_pressed = false;
            }

            if (m_distance_run >= LongJumpPlateformPosition) //might be a delegate
            {
                m_FSM.GoToState(m_long_jump_state);
            }
        }


        void SetBarOnFloorIfNeeded()
        {
            ManageSkippedAIJump();

            float max_height_cm; //beeing precise too ...
            max_height_cm = (float)Math.Floor((m_max_height + JUMP_HEIGHT_OFFSET) * 100); //degage les centimetre vers le haut sans virgule
            max_height_cm /= 100;

            if (max_height_cm + 0.01f <= m_event.BestHeightJumped) //comparison must be done in centimeter (not meter for precision problem)
            {
                m_event.SetBarOnFloor();
            }
        }
        #endregion //to see

        void SetHighJumpCamera()
        {
            Vector3 offset = new Vector3(-10.868f, 1.5f, -34.82f);
            Vector3 pos = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.HIGH_JUMP_LANDING,
                (EvStartingBlockSettings.EvStartingEntityBlockID)(byte)0).Position;
            EvCameraData camera_data = new EvCameraData(new Vector3(-7, 0.7f, -27), pos + Vector3.UnitY, 
                0f, 0f,
                Vector3.Distance(offset, pos + Vector3.UnitY), false);
            m_engine.GetCameraManager(0).SetNextCameraState(EvCameraManager.CameraType.CAMERA_LOOK_AT, new GameTime(),
                camera_data);
            m_engine.GetCameraManager(0).CameraOffset = new Vector3(-7, 0.7f, -27) - pos;
            m_engine.ScreenManager.StartFadeTransitionScreen(0.5f);
        }

        protected override void BeginStandUpState()
        {
            // The try counter is raised before StoreJump, which writes at m_current_try − 1.
            m_current_try++;
            m_avatar.CurrentAnimationSpeedFactor = 1.0f; //should be foot on plate on last hit

            m_waiting_for_podium_state = false;
            m_avatar.CurrentAnimationSpeedFactor = 1.0f;
            //reset each time a avatar waiting for podium anim is played
            m_celebrating = false;
            
            if (m_is_current_attendee)
            {
                // The bar check must run before StoreJump so that a skipped AI jump's computed
                // height is used.
                SetBarOnFloorIfNeeded();
                StoreJump();

                if (!m_wiped_out)
                    m_particle_emitter_hit_mattress.Start(m_avatar.Position, m_game_time);
            }
        }

        protected override void EndStandUpState()
        {
            m_particle_emitter_hit_mattress.Stop(); //stop particles that weren't stop by the avatar time
        }

        protected override void ManageSkippedAIJump()
        {
            // A skipped AI jump is simulated with a random speed near the best human speed, never
            // below 5 plus jitter or MIN_AI_HIGH_JUMP_SPEED. It then jumps straight to landing.
            if (m_AI_skipped_jump)
            {
                //calculate jump paramter from sueeded runner
                m_distance_run = 10.52f; //max distance from animation
                m_angle = TAKE_OFF_ANGLE;
                
                AvatarSpeed = EvRandom.GetRandomFloat(-RandomSpeedFactor, TIME_TO_BLEND_WITHIN_START_AND_RUN);

                if (m_event.BestHumanSpeed > 5.0f)
                    AvatarSpeed += m_event.BestHumanSpeed;
                else
                    AvatarSpeed += 5.0f;

                if (AvatarSpeed < MIN_AI_HIGH_JUMP_SPEED)
                    AvatarSpeed = MIN_AI_HIGH_JUMP_SPEED;


                m_take_off_speed = 0;   //speed added to avatar because of the boost jump

                //calculate jump
                CalculateAvatarJumpPosition(ComputeTimeAndP());
            }
        }

        protected override void StoreJump()
        {
            //compute the current jump height
            m_long_jump_tries[m_current_try - 1] = m_max_height + JUMP_HEIGHT_OFFSET;
            m_event.SetBestJump(m_long_jump_tries[m_current_try - 1], m_angle, AvatarSpeed);
        }
    }
}
