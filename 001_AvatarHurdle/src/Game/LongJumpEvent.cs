/*
 * Runs the long jump as a turn-based event: one attendee jumps at a time while the others wait,
 * and the class moves between a start-of-turn state and a jump state through the inherited state
 * machine. The start state first shows the current ranking (except before the first jump) and then
 * a ready prompt, each left by an A press from a human or by a random 1 to 5 second timer for the
 * AI. The jump state starts the current attendee's run and hands over to the podium once all four
 * runners are finished, while SetNextAttendee, called from outside, moves the turn on. Attendees
 * report their jumps through SetBestJump, which keeps the best jump overall and the best human
 * jump and places a score-keeper flag at the leader's position.
 */
#define DEBUG_SHOW_JUMP_LIMIT

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using AvatarHurdle.Game.GameObject;
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarHurdle.GameScreen;

namespace AvatarHurdle.Game
{
    class LongJumpEvent : Dash100Event
    {
        public static readonly Vector2 PLAYER_READY_POSITION = new Vector2(640, 200);
        public static readonly Vector2 PRESS_A_POS = new Vector2(540, 600);
        public static readonly Vector2 PRESS_A_BUTTON_POS = new Vector2(540, 600);
        public static readonly Vector2 START_EVENT_RESULTS_TITLE_DISPLAY_POSITION = new Vector2(640, 72);

        #region Long Jump Constants
        public const float LONG_JUMP_DISTANCE_TO_RUN = 37.165f;
        private const float AI_WAIT_TIME = 3.0f; // In second

        private const string REFEREE_FILE_NAME = "referee";
        private const string LEFT_REFEREE_FLAG_FILE_NAME = "Stadium" + @"\" + "white_flag";
        private const string RIGHT_REFEREE_FLAG_FILE_NAME = "Stadium" + @"\" + "red_flag";

        private const AvatarBone REFEREE_LEFT_FLAG_BONE_ID = AvatarBone.SpecialLeft;
        private const AvatarBone REFEREE_RIGHT_FLAG_BONE_ID = AvatarBone.SpecialRight;

        private static readonly String JAUGE_NAME = "jauge_saut";
        private static readonly String ARROW_NAME = "fleche";

        private static readonly Point GAUGE_POS = new Point(970, 471);
        private static readonly Point ARROW_POS = new Point(997, 687);
        private static readonly Vector2 ARROW_PIVOT_POINT = new Vector2(5f, 19f);
        private static readonly Matrix LEFT_REFEREE_FLAG_OFFSET = Matrix.CreateRotationY(MathHelper.ToRadians(-3.601f)) * Matrix.CreateRotationX(MathHelper.ToRadians(94.623f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(67.635f)) * Matrix.CreateTranslation(-.024f, .058f, .098f);
        private static readonly Matrix RIGHT_REFEREE_FLAG_OFFSET = Matrix.CreateRotationY(MathHelper.ToRadians(5.247f)) * Matrix.CreateRotationX(MathHelper.ToRadians(104.57f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-73.606f)) * Matrix.CreateTranslation(.015f, .052f, .085f);
        #endregion

        #region Attributes
        /// <summary>
        /// Holds one jump's length, angle and speed; a new instance has all three at zero, so any
        /// positive length replaces it in SetBestJump.
        /// </summary>
        protected struct JumpParameters
		{
            public float m_distance_jumped;
            public float m_angle;
            public float m_speed;
		}

        /// <summary>
        /// Index of the attendee whose turn it is; SetNextAttendee cycles it through 0 to 3.
        /// </summary>
        private byte m_current_player_index;

        private EvStateTemplate<Dash100Event> m_start_long_jump_event_state = null;
        private EvStateTemplate<Dash100Event> m_race_long_jump_event_state = null;
        private float SCORE_KEEPER_Z_POS = -61.27f;
        private float SCORE_KEEPER_Y_POS = .27f;
        private float SCORE_KEEPER_ROTATION = MathHelper.ToRadians(45f);
        private float SCORE_KEEPER_SCALE_FACTOR = 1.7f;

        private bool m_first_jump;
        /// <summary>
        /// Set once the current ranking has been dismissed for this turn; the ready prompt in
        /// StartJumpEventState is shown only while it is true.
        /// </summary>
        private bool m_results_sawn = false;

        /// <summary>
        /// Best jump made during a human's turn, read through BestHumanAngle and BestHumanSpeed.
        /// </summary>
        JumpParameters m_best_event_human_jump = new JumpParameters();
        protected JumpParameters m_best_event_jump = new JumpParameters();

        /// <summary>
        /// Position recorded by SetBestJump and applied to the score-keeper flag model only when
        /// SetScoreKeeper is called.
        /// </summary>
        private Vector3 m_score_keeper_flag_temp_position = Vector3.Zero;
        private EvModel m_score_keeper_flag = null;

        /// <summary>
        /// Countdown in seconds before an AI attendee moves on by itself, refilled with a random 1
        /// to 5 seconds at each wait.
        /// </summary>
        private float m_time_waited_before_auto = 0.0f;

        private EvTexture m_arrow;
        private EvTexture m_gauge;

        protected EvAvatar m_referee;
        #endregion

        #region Accessors
		public override float BestHeightJumped
        {
            get{return m_best_event_jump.m_distance_jumped;}
        }

        internal override float BestHumanAngle
        {
            get {return m_best_event_human_jump.m_angle;}
        }

        internal override float BestHumanSpeed
        {
            get {return m_best_event_human_jump.m_speed;}
        }

        #endregion


        public LongJumpEvent(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen, EventType a_event_type)
            : base(a_engine, a_content_manager, a_game_screen, a_event_type) //Super call
        {
            #region States
            m_start_long_jump_event_state = new EvStateTemplate<Dash100Event>();
            // The three delegates are the enter, per-frame update and exit handlers of the state;
            // the end handlers of both states are empty.
            m_start_long_jump_event_state.Set(this, BeginStartJumpEventState, StartJumpEventState, EndStartJumpEventState);

            m_race_long_jump_event_state = new EvStateTemplate<Dash100Event>();
            m_race_long_jump_event_state.Set(this, BeginRaceJumpEventState, RaceJumpEventState, EndRaceJumpEventState);
            #endregion
        }

		#region State handling
        protected virtual void BeginStartJumpEventState()
        {
            // Only a human's own pad is vibrated, because the runner index is used directly as the
            // player index.
            if (m_runners[m_current_player_index].IsHuman)
            {
                EvGamePadsManager.GetGamePad((PlayerIndex)m_current_player_index).SetVibration(0.75f, 0.75f, 0.5f);//Set vibration when starting
            }
            m_results_sawn = false;
            // Turns the high-score component off while a turn is being played.
            m_engine.GetHighScoreComponent().Enabled = false;
            // Places every attendee around the one whose turn it is, then re-sorts so the ranking
            // shown next is current.
            SetAttendeesPosition(m_current_player_index);
            SortPlayers();

            // Gives the AI a fresh random wait before it leaves the ranking screen.
            m_time_waited_before_auto = EvRandom.GetRandomFloat(1.0f, 5.0f);
        }

        // Display previous event results.
        protected void StartJumpEventState(GameTime a_game_time)
        {
            // The ranking is shown before every turn except the first, and only until it has been
            // dismissed.
            if (!m_first_jump && !m_results_sawn)
            {
                m_blackbg.RenderOnScreen(BLACKBG_START_RESULTS_RECTANGLE);
                string results_title = "Current ranking";
                m_engine.FontManager.DrawString(ref results_title, START_EVENT_RESULTS_TITLE_DISPLAY_POSITION, Color.WhiteSmoke, EvFontManager.EvFontAlignment.Center, 0, 1f);
                DisplayEventResults(START_EVENT_RESULTS_DISPLAY_POSITION);
                DisplayPressAToContinue();

                if (m_runners[m_current_player_index].IsHuman)
                {
                    if (EvGamePadsManager.GetGamePad((PlayerIndex)m_current_player_index).AJustPressed)
                    {
                        EvGamePadsManager.GetGamePad((PlayerIndex)m_current_player_index).SetVibration(0.75f, 0.75f, 0.5f);
                        m_results_sawn = true;
                        // Returning right after dismissal means the ready prompt is drawn from the
                        // next frame, so the same A press cannot also start the jump.
                        return;
                    }
                }
                else
                {
                    m_time_waited_before_auto -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    // While an AI attendee has the turn, the default player's A press skips the
                    // remaining wait.
                    if ((m_time_waited_before_auto < 0) || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        m_results_sawn = true;
                        // Refills the timer so the AI also waits on the ready prompt that follows.
                        m_time_waited_before_auto = EvRandom.GetRandomFloat(1.0f, 5.0f);
                        return;
                    }
                }
            }
            else
            {
                // On the first turn, or once the ranking is dismissed, the human's pad vibrates
                // only on the frame where the flag changes from false to true.
                if (m_runners[m_current_player_index].IsHuman && !m_results_sawn)
                {
                    EvGamePadsManager.GetGamePad((PlayerIndex)m_current_player_index).SetVibration(0.75f, 0.75f, 1.0f);//Set vibration when starting
                }
                m_results_sawn = true;
            }
            if (m_results_sawn)
            {
                DisplayPlayerNameReady();

                if (m_runners[m_current_player_index].IsHuman)
                {
                    if (EvGamePadsManager.GetGamePad((PlayerIndex)m_current_player_index).AJustPressed)
                    {
                        // Clearing m_first_jump makes the ranking screen appear at the start of
                        // every later turn.
                        m_first_jump = false;
                        m_FSM.GoToState(m_race_long_jump_event_state);
                        return;
                    }
                }
                else
                {

                    m_time_waited_before_auto -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    if ((m_time_waited_before_auto < 0) || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        // The timer is zeroed here because BeginRaceJumpEventState draws a new
                        // random wait on entering the jump state.
                        m_time_waited_before_auto = 0.0f;
                        m_first_jump = false;
                        m_FSM.GoToState(m_race_long_jump_event_state);
                        return;
                    }

                    if (m_runners[m_current_player_index] is LongJumpAttendee)
                    {
                        LongJumpAttendee long_jump_attendee = m_runners[m_current_player_index] as LongJumpAttendee;
                        // Lets the attendee itself decide to skip the AI turn; when it does,
                        // m_first_jump is cleared as if the turn had begun.
                        if (long_jump_attendee.SkipAIIfUserAsked())
                        {
                            m_first_jump = false;
                        }
                    }
                }
            }
        }

        protected void EndStartJumpEventState()
        {
        }

        protected void BeginRaceJumpEventState()
        {
            // Puts the current attendee in its start pose and points the camera at it before the
            // player or AI starts the run.
            m_runners[m_current_player_index].SetStartRaceAnimation();

            m_runners[m_current_player_index].UpdateAvatarCamera();
            m_time_waited_before_auto = EvRandom.GetRandomFloat(1.0f, 5.0f);
        }

        protected override void RankPlayersOnPodium()
        {

            // Ranks the runners first, so the index i is both the podium place and the rank.
            SortPlayers();
            for (int i = 0; i < m_ranked_runners.Length; i++)
            {
                m_ranked_runners[i].SetPodiumPosition(i);

                // Only humans who did not wipe out and are long-jump attendees get their score
                // saved.
                if(m_ranked_runners[i].IsHuman && ! m_ranked_runners[i].Wipeout)
                {
                    LongJumpAttendee user_attendee = m_ranked_runners[i] as LongJumpAttendee;
                    if (user_attendee!=null)
                    {
                        user_attendee.SetHighScore();
                    }
                }
            }
        }
        #endregion

        #region Referee flag
        internal override void RefereePlayValidTryAnimation()
        {
            // m_referee_flag_shown is cleared again by the animation end callback, so a valid try
            // plays at most once per referee animation.
            if (!m_referee_flag_shown)
            {
                m_referee_flag_shown = true;

                m_referee.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[(int)Dash100mAnimationId.RefereeTry], false, .1f);
                m_referee.SetNextAnimationCallback(EndOfRefereePlayValidAnimationCB);
            }
        }

        internal override void RefereePlayFoulTryAnimation(bool a_test_flag)
        {
            // Only show once for each try
            if ((!a_test_flag) || (a_test_flag && !m_referee_flag_shown))
            {
                m_referee_flag_shown = true;

                m_referee.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[(int)Dash100mAnimationId.RefereeFoul], false, .1f);
                m_engine.SoundManager.Play2DCue("foul");
                // Both the valid and foul animations end in the same callback, which returns the
                // referee to idle.
                m_referee.SetNextAnimationCallback(EndOfRefereePlayValidAnimationCB);
            }
        }

        protected void RaceJumpEventState(GameTime a_game_time)
        {
            DisplayWorldRecord();
            //Race

            if (!m_runners[m_current_player_index].IsRunning)
            {
                if (m_runners[m_current_player_index].IsHuman)
                {
                    if (EvGamePadsManager.GetGamePad((PlayerIndex)m_current_player_index).AJustPressed)
                    {
                        SetCurrentPlayerRaceState();
                    }
                }
                else
                {
                    m_time_waited_before_auto -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
                    if ((m_time_waited_before_auto < 0) || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed)
                    {
                        // A new wait is drawn so a later start wait has its own random delay.
                        m_time_waited_before_auto = EvRandom.GetRandomFloat(1.0f, 5.0f);
                        SetCurrentPlayerRaceState();
                    }
                    else if (m_runners[m_current_player_index] is LongJumpAttendee)
                    {
                        LongJumpAttendee long_jump_attendee = m_runners[m_current_player_index] as LongJumpAttendee;
                        if (long_jump_attendee.SkipAIIfUserAsked())
                        {
                            m_first_jump = false;
                        }
                    }
                }
            }

            // Checked every frame: any unfinished runner keeps the event in this state, and only
            // when all four are finished does it move to the podium.
            for (int i = 0; i < 4; i++)
            {
                if (!m_runners[i].Finished)
                {
                    return;
                }
            }
            GotoPodiumState();
        }

        protected void EndRaceJumpEventState()
        {

        }

        internal override void Restart()
        {
            // Restart brings the event back to its first-turn state: turn index 0, ranking screen
            // skipped, empty best jumps and the flag position at the origin.
            Resume();
            m_first_jump = true;
            m_current_player_index = 0;
            m_score_keeper_flag_temp_position = Vector3.Zero;
            m_results_sawn = false;

            m_best_event_human_jump = new JumpParameters();
            m_best_event_jump = new JumpParameters();

            m_FSM.GoToState(m_start_long_jump_event_state);

            // Each runner is restarted and put back in its own start state after the event's state
            // machine has been reset.
            for (int i = 0; i < m_runners.Length; i++)
            {
                m_runners[i].Restart();
                m_runners[i].SetStartEventState();
            }
        }

        private void EndOfRefereePlayValidAnimationCB()
        {
            m_referee.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[(int)Dash100mAnimationId.RefereeIdle], true, .1f);
            // Clearing the flag here is what allows the next try to play a referee animation.
            m_referee_flag_shown = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Allows the game components to initialize themselves
        /// </summary>
        public override void Initialize()
        {
            m_first_jump = true;
            m_current_player_index = 0;

            // The gauge and arrow textures are only created here; LoadContent loads them
            // afterwards.
            m_arrow = new EvTexture(Path.Combine(EvDirectories.ContentTextureHUDDirectory, ARROW_NAME), m_game_screen.ScreenManager);
            m_gauge = new EvTexture(Path.Combine(EvDirectories.ContentTextureHUDDirectory, JAUGE_NAME), m_game_screen.ScreenManager);

            EvModel referee_left_flag = m_engine.CreateModel(LEFT_REFEREE_FLAG_FILE_NAME, m_content_manager);
            EvModel referee_right_flag = m_engine.CreateModel(RIGHT_REFEREE_FLAG_FILE_NAME, m_content_manager);

            // The score-keeper flag reuses the left referee flag model, turned 45 degrees about Y
            // and scaled by 1.7.
            m_score_keeper_flag = m_engine.CreateModel(LEFT_REFEREE_FLAG_FILE_NAME, m_content_manager);
            m_score_keeper_flag.World = Matrix.CreateRotationY(SCORE_KEEPER_ROTATION);
            m_score_keeper_flag.ScaleFactor = SCORE_KEEPER_SCALE_FACTOR;

            // The flag models are created before base.Initialize, while the referee avatar is
            // looked up by name after it, and the flags are attached to its two special bones.
            base.Initialize();

            // The long jump is shown full screen, one attendee at a time, so split-screen drawing
            // is turned off.
            m_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.NoSplit;
            m_engine.DrawSplitBackground = false;


            m_referee = m_engine.FindAvatarByName(REFEREE_FILE_NAME);

            m_referee.SetCarriedObject(referee_left_flag, LEFT_REFEREE_FLAG_OFFSET, REFEREE_LEFT_FLAG_BONE_ID);
            m_referee.SetCarriedObject(referee_right_flag, RIGHT_REFEREE_FLAG_OFFSET, REFEREE_RIGHT_FLAG_BONE_ID);

            SetAttendeesPosition(m_current_player_index);
            SetRefereeIdleAnimation();

        }
        #endregion

        #region Draw methods
        protected override void LoadContent()
        {
            m_gauge.Load(m_content_manager);
            m_arrow.Load(m_content_manager);
            base.LoadContent();
        }

		#region Runners management
		protected override void CreateAttendee()
        {
	        for (int i = 0 ; i < m_runners.Length ; i++)
	        {
                // Each runner slot i takes the player configuration with the same index and uses i
                // as its starting-block ID.
                m_runners[i] = new LongJumpAttendee(m_engine, this, (EvStartingBlockSettings.EvStartingEntityBlockID)i, m_game_screen.PlayerConfigArray[i].Avatar,
                               m_game_screen.PlayerConfigArray[i].IsHuman, m_game_screen.PlayerConfigArray[i].NickName, m_game_screen.PlayerConfigArray[i].Country, m_event_type);
	        }
        }
		#endregion

		[Conditional("DEBUG_SHOW_JUMP_LIMIT")]
        private void DebugDrawJumpLimit()
        {
            if (m_runners != null)
            {
                if (m_runners[m_current_player_index] != null)
                {
                    if (m_runners[m_current_player_index] is LongJumpAttendee)
                    {
                    }
                }
            }
        }
        internal override void DisplayAngle(float an_angle)
        {
            // The gauge is drawn at a fixed screen point, and the arrow is drawn on top at its
            // texture size, rotated by the negated angle about a pivot 5 pixels in and 19 down in
            // the arrow texture.
            m_gauge.RenderOnScreen(GAUGE_POS);
            Rectangle pos = new Rectangle(ARROW_POS.X, ARROW_POS.Y, m_arrow.TextureRectangle.Width, m_arrow.TextureRectangle.Height);
            m_arrow.RenderOnScreen(pos, m_arrow.TextureRectangle, Color.White, SpriteBlendMode.None, -an_angle, ARROW_PIVOT_POINT);
        }

        protected override void DisplayEventResults(Vector2 pos)
        {
            // One row per ranked runner, each 55 pixels under the previous one; for example, rank
            // 1 with a 7.456 m best reads as "1.  7.46m  " followed by the nick name.
            for (int i = 0; i < m_ranked_runners.Length; i++)
            {
                LongJumpAttendee runner = m_ranked_runners[i] as LongJumpAttendee;

                float length = runner.BestJump;

                StringBuilder time = new StringBuilder((i + 1).ToString());
                time.AppendFormat(".  {0:F2}m  ", length);
                time.Append(m_ranked_runners[i].NickName);

                string string2Render = time.ToString();

                m_engine.FontManager.DrawString(ref string2Render, pos, FINAL_TIMES_COLOR, EvFontManager.EvFontAlignment.UpperLeft, 0, FINAL_TIMES_SIZE);

                pos.Y += 55;

                // On the podium the first three rows also get medals and flags use the podium
                // rectangles; before a turn, flags use the start rectangles.
                if (IsPodiumState)
                {
                    if (i < 3)
                    {
                        m_medals_array[i].RenderOnScreen(MEDALS_ARRAY_RECTANGLE[i]);
                    }
                    m_flags_array[(int)m_ranked_runners[i].Country].RenderOnScreen(FLAG_ARRAY_PODIUM_RECTANGLE[i], Color.White, SpriteBlendMode.None);
                }
                else
                {
                    m_flags_array[(int)m_ranked_runners[i].Country].RenderOnScreen(FLAG_ARRAY_START_RECTANGLE[i], Color.White, SpriteBlendMode.None);
                }
            }
        }

        private void DisplayPlayerNameReady()
        {
            // Builds the ready line from the nick name, with a different suffix for humans and for
            // the AI.
            StringBuilder player_name = new StringBuilder(m_runners[m_current_player_index].NickName);
            if (m_runners[m_current_player_index].IsHuman)
            {
                player_name.Append(" get ready!");
            }
            else
            {
                player_name.Append(" AI is ready!");
            }
            if (m_runners[m_current_player_index] is LongJumpAttendee)
            {
                LongJumpAttendee runner = m_runners[m_current_player_index] as LongJumpAttendee;
                // The line is drawn only for long-jump attendees whose AI turn has not been
                // skipped.
                if (!runner.IsAISkipped)
                {
                    string display_name = player_name.ToString();
                    m_engine.FontManager.DrawString(ref display_name, PLAYER_READY_POSITION, Color.Red, EvFontManager.EvFontAlignment.Center, 0, 1f);

                }
            }

            if (m_runners[m_current_player_index].IsHuman)
            {
                DisplayPressAToContinue();
            }
        }

        private void DisplayPressAToContinue()
        {
            // "press " is right-aligned to end at the point where the A-button icon and " to
            // continue" start, so the three read as one line.
            string press_a = "press ";
            m_engine.FontManager.DrawString(ref press_a, PRESS_A_POS, Color.White, EvFontManager.EvFontAlignment.Right, 0, 1f);

            press_a = " to continue";
            m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.AButton, 1f, ref press_a, PRESS_A_BUTTON_POS, Color.White, 0, 1f, true);
        }

        protected override void DisplayWorldRecord()
        {
            StringBuilder world_record = new StringBuilder("WR: ", 20);

            Vector2 world_record_position = ONE_PLAYER_WORLD_RECORD_POSITION;

            // Reads the saved record for this event, using the event type's integer value minus
            // four as the slot index.
            float event_record = AvatarHurdle.m_saves.m_event_records[(int)m_event_type - 4];

            world_record.AppendFormat("{0:F2}m  ", event_record);

            string string2Render = world_record.ToString();
            m_engine.FontManager.DrawString(ref string2Render, world_record_position, CHRONOMETER_COLOR, EvFontManager.EvFontAlignment.UpperLeft, 0, WORLD_RECORD_FONT_SIZE);
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            DebugDrawJumpLimit();

            base.Draw(gameTime);
        }
        #endregion
        #region Set methods

        private void SetAttendeesPosition(byte a_current_attendee_index)
        {
            LongJumpAttendee.ResetSpectatorPosIndex();
            for (int i = 0; i < 4; i++)
            {
                m_runners[i].ResetToStartPosition(a_current_attendee_index);
            }
        }
        internal override void SetBestJump(float a_length, float a_angle, float a_speed)
        {
            // The human best is only updated during a human's turn, while the overall best is
            // updated for everyone; a length equal to the current best changes neither.
            if ((m_best_event_human_jump.m_distance_jumped < a_length) && m_runners[m_current_player_index].IsHuman)
            {
                m_best_event_human_jump.m_distance_jumped = a_length;
                m_best_event_human_jump.m_angle = a_angle;
                m_best_event_human_jump.m_speed = a_speed;
            }

            if (m_best_event_jump.m_distance_jumped < a_length)
            {
                m_best_event_jump.m_distance_jumped = a_length;
                m_best_event_jump.m_angle = a_angle;
                m_best_event_jump.m_speed = a_speed;
                // Stores the leader's X with the fixed score-keeper Y and Z, so the flag can later
                // be placed beside the new best mark.
                m_score_keeper_flag_temp_position = new Vector3(m_runners[m_current_player_index].Position.X, SCORE_KEEPER_Y_POS, SCORE_KEEPER_Z_POS);
            }
        }

        private void SetCurrentPlayerRaceState()
        {
            LongJumpAttendee runner = m_runners[m_current_player_index] as LongJumpAttendee;

            runner.SetRaceJumpEventState();
        }

        internal override void SetNextAttendee()
        {
            LongJumpAttendee.ResetSpectatorPosIndex();

            // The turn moves from 3 back to 0, so the four attendees jump in a repeating cycle.
            m_current_player_index++;

            if (m_current_player_index >= 4)
            {
                m_current_player_index = 0;
            }

            // While any runner is unfinished, the next turn begins from the start state; only when
            // all are finished does the event go to the podium and the base class handle the end.
            for (int i = 0; i < 4; i++)
            {
                if (!m_runners[i].Finished)
                {
                    m_FSM.GoToState(m_start_long_jump_event_state);
                    return;
                }
            }

            GotoPodiumState();

            base.SetNextAttendee();
        }

        private void SetRefereeIdleAnimation()
        {
            m_referee.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[(int)Dash100mAnimationId.RefereeIdle], true);
        }

        public void SetScoreKeeper()
        {
            // Applies the position stored by the last SetBestJump that set a new overall best.
            m_score_keeper_flag.Position = m_score_keeper_flag_temp_position;
        }
        #endregion
        public override void StateInitial(GameTime a_GameTime)
        {
            // The event's first state is always the start state of a turn.
            m_FSM.GoToState(m_start_long_jump_event_state);
        }
    }
}
