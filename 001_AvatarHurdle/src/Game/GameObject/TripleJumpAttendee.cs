/*
 * Drives a triple-jump competitor as three chained finite-state-machine phases: a hop, a step and
 * a final long jump inherited from the base class. Human run-up speed comes from alternating A and
 * B presses, and Y starts the hop; the AI uses randomised speed and take-off distance instead.
 * Each landing reported to HandleAvatarWhenTouchingFloor moves the machine on. Hop goes to step,
 * and step goes to the final jump only if Y was pressed in time, otherwise the step phase itself
 * declares a foul and knocks the avatar down. StoreJump then records the mark measured beyond the
 * 37.165 run-up.
 */
using System;
using Microsoft.Xna.Framework;
using Calvovio.EvGameState;
using Calvovio.EvGameEntity.EvAvatar;
using EvSharedStruct;
using Calvovio.EvInput;
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvHelpers;
using AvatarHurdle.GameScreen;
using AvatarHurdle.Game.GameObject;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarHurdle.Game.GameObject
{
   class TripleJumpAttendee : LongJumpAttendee
   {
      /// <summary>
      /// Clip lengths in seconds, divided by ComputeTimeAndP() to set playback speed; e.g. a result
      /// of 0.8 gives 1.208 / 0.8 ≈ 1.51, so the hop clip plays faster to fit the flight.
      /// </summary>
      private const float HOP_JUMP_ANIM_LENGTH = 1.208f;
      private const float STEP_JUMP_ANIM_LENGTH = 1.208f;
      private const float FINAL_JUMP_ANIM_LENGTH = 1.328f;
      private const float TIME_TO_BLEND_WHEN_FOUL = 1f;
      /// <summary>
      /// Seconds of step flight, counted by m_takeoff_time, within which Y must be pressed before
      /// the step is ruled a foul.
      /// </summary>
      private const float TIME_GRANTED_TO_JUMP = 0.27f;
      private static readonly float HOP_JUMP_ANGLE = MathHelper.ToRadians(20f);
      private static readonly float STEP_JUMP_ANGLE = HOP_JUMP_ANGLE;
      public static readonly Vector2 PRESS_Y_TO_JUMP_POS = new Vector2(540f, 270f);

     protected EvStateTemplate<Dash100mRunner> m_hop_state;
     protected EvStateTemplate<Dash100mRunner> m_step_state;
     /// <summary>
     /// Set by a Y press (or at once for the AI) during the step; HandleAvatarWhenTouchingFloor
     /// needs it to allow the final jump.
     /// </summary>
     protected bool m_step_state_button_pushed;
     /// <summary>
     /// Avatar position when the foul was called; its height is the start of the fall in
     /// StepStateUpdate.
     /// </summary>
     private Vector3 m_foul_position;

     public TripleJumpAttendee(EvEngine a_engine, Dash100Event a_event, EvStartingBlockSettings.EvStartingEntityBlockID a_ID, EvAvatar a_avatar, bool a_is_human, string a_nick_name, PlayerSelectionScreen.PlayerCountry a_country, EventType a_event_type) : base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_event_type)
     {
         // Run-up length; StoreJump subtracts the same value, so both must change together.
         m_distance_to_run = 37.165f;
         m_jump_animation_index = 11;
         m_jump_animation_length = 1.328f;
         m_hop_state = new EvStateTemplate<Dash100mRunner>();
         m_hop_state.Set(this, HopStateBegin, HopStateUpdate, HopStateEnd);
         m_step_state = new EvStateTemplate<Dash100mRunner>();
         m_step_state.Set(this, StepStateBegin, StepStateUpdate, StepStateEnd);
     }

     protected void DisplayPressYToJump()
     {
        string l_text = "JUMP ";
        m_engine.FontManager.DrawString(m_engine.GlobalResourceManager.YButton, 1f, ref l_text, PRESS_Y_TO_JUMP_POS, Color.White, 0, 1f, true);
     }

     /// <summary>
     /// Runs through the animation callback registered in StepStateBegin, so the final jump can
     /// also start when the step clip ends. Clearing the callback first stops it firing again.
     /// </summary>
     private void EndOfStepStateCB()
     {
        m_avatar.SetCurrentAnimationCallback(null);
        m_FSM.GoToState(m_long_jump_state);
     }

     protected override void HandleAvatarWhenTouchingFloor(Vector3 pos)
     {
        // The stand-up phase keeps its own placement, so landings during it are ignored.
        if (!m_FSM.IsState(m_stand_up_state))
        {
           Matrix l_mtx = m_avatar.World;
           m_event.CalculateAvatarWorld(ref l_mtx, pos, m_distance_run, (int)m_player_index);
           m_avatar.World = l_mtx;
           if (m_FSM.IsState(m_hop_state))
           {
              // The landing point becomes the take-off distance that StepStateBegin copies for the
              // step.
              m_distance_run = (float)Math.Abs(pos.X - m_starting_block.Position.X);
              m_FSM.GoToState(m_step_state);
           }
           else
           {
              if (m_FSM.IsState(m_step_state))
              {
                 // A human who has not pressed Y stays in the step state on landing;
                 // StepStateUpdate handles the foul.
                 if (m_step_state_button_pushed || (!m_is_human))
                 {
                    m_distance_run = (float)Math.Abs(pos.X - m_starting_block.Position.X);
                    m_FSM.GoToState(m_long_jump_state);
                 }
              }
              else
                  if (!m_FSM.IsState(m_stand_up_state))
                     m_FSM.GoToState(m_stand_up_state);
           }
        }
     }

    protected virtual void HopStateBegin()
    {
        m_take_off_distance = m_distance_run;
        m_takeoff_time = 0f;
        m_take_off_speed = 0f;
        m_angle_chosen = false;
        m_angle = HOP_JUMP_ANGLE; 
        m_is_running = false;
        m_avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[9], false, ANIMATION_SPEED_FACTOR);
    }

    protected virtual void HopStateUpdate(GameTime a_game_time)
    {
        m_avatar.CurrentAnimationSpeedFactor = HOP_JUMP_ANIM_LENGTH / ComputeTimeAndP();
        CalculateAvatarJumpPosition((float)a_game_time.ElapsedGameTime.TotalSeconds);
        // The Y prompt appears only 50 ms after the hop clip has run past its full length.
        if (m_avatar.CurrentAnimationTime.TotalMilliseconds > m_avatar.CurrentAnimationLength.TotalMilliseconds + 50)
        	{
            DisplayPressYToJump();
        	}
    }

    protected virtual void HopStateEnd()
    {
    }

     protected override void ManageSkippedAIJump()
     {
        // Resolves a skipped AI attempt in one call: three chained CalculateAvatarJumpPosition
        // passes (hop, step, final jump), each starting from the previous landing.
        if (m_AI_skipped_jump)
        {
            //	Random long jump
            AvatarSpeed = EvRandom.GetRandomFloat(-0.77f, 0.17f);
            if (m_event.BestHumanSpeed > 5f)
               AvatarSpeed += m_event.BestHumanSpeed;
            else
               AvatarSpeed += 5f;
            if (AvatarSpeed < 5f)
               AvatarSpeed = 5f;

            m_take_off_speed = 0f;
            // Take-off point between 95% and 99% of the run-up, e.g. 37.165 × 0.97 ≈ 36.05.
            m_take_off_distance = m_distance_to_run * (0.95f + EvRandom.GetRandomFloat(0.0f, 0.04f));
            m_takeoff_time = 0.0f;

            m_angle = 20f;
            CalculateAvatarJumpPosition(ComputeTimeAndP());
            m_distance_run = (float)Math.Abs(Avatar.Position.X - m_starting_block.Position.X);

            //	calcul de la vraie distance sautee
            m_take_off_distance = m_distance_run;
            m_takeoff_time = 0f;
            m_angle = 20f;
            CalculateAvatarJumpPosition(ComputeTimeAndP());
            m_distance_run = (float)Math.Abs(Avatar.Position.X - m_starting_block.Position.X);
            //  calcul de l'angle à l'arrêt           
            if (m_event.BestHumanAngle != 0f)
                m_angle = EvRandom.GetRandomFloat(m_event.BestHumanAngle - MathHelper.ToRadians(15), m_event.BestHumanAngle + MathHelper.ToRadians(15));
            else
                m_angle = EvRandom.GetRandomFloat(MathHelper.ToRadians(20f),MAX_JUMP_ANGLE);
            m_takeoff_time = 0f;
            m_take_off_distance = m_distance_run;
            CalculateAvatarJumpPosition(ComputeTimeAndP());
            m_event.RefereePlayValidTryAnimation();
        }
     }
 
    public override void ResetToStartPosition(byte a_current_player_index)
    {
       base.ResetToStartPosition(a_current_player_index);
       if((int)m_player_index == a_current_player_index)
       {
            // Triple jump uses its own starting block in place of the one set by the base reset,
            // for the active player only.
            m_starting_block = m_engine.GetStartingBlock(EvStartingBlockSettings.EvStartingBlockType.TYPE_2, EvStartingBlockSettings.EvStartingEntityBlockID.REGULAR_TIME_TRIAL);
            m_avatar.Position = m_starting_block.Position;
        }
    }

     protected override void UpdateAILongJumpAttendee()
     {
        //  IA : random gestion de la vitesse
        float minSpeedAI = m_event.BestHumanSpeed;
        // With no human speed above 5 to match, the AI targets a random 8 to 10.
        if (minSpeedAI < 5f)
           minSpeedAI = EvRandom.GetRandomFloat(8f, 10f);
        // The AI speeds up only while it is below its target speed plus jitter and has not covered
        // 90–100% of the run-up; only a random byte of 0 adds speed, which spreads out the gains.
        if ((AvatarSpeed < minSpeedAI + EvRandom.GetRandomFloat(-0.77f, 0.17f)) && (DistanceRun < m_distance_to_run * (0.9f + EvRandom.GetRandomFloat(0.0f, 0.1f))))
        {
            byte l_function = EvRandom.GetRandomByte(3);
            if (l_function == 0)
            {
                if (AvatarSpeed < Dash100mRunner.SPEED_THRESHOLD[m_event_index])
                    AvatarSpeed += Dash100mRunner.SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                else
                    AvatarSpeed += Dash100mRunner.SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];//			Speed up
            }
        }

        // The hop starts once the distance run exceeds 95–105% of 37.165, i.e. between about 35.31
        // and 39.02.
        if (DistanceRun > m_distance_to_run * (0.95f + EvRandom.GetRandomFloat(0.0f, 0.1f)))
        {
            m_FSM.GoToState(m_hop_state);
            m_event.RefereePlayValidTryAnimation();
        }
        else
            SkipAIIfUserAsked();
     }
 
     protected override void UpdatePlayerLongJumpAttendee()
     {
        //long jump
        if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && !EvGamePadsManager.GetGamePad(m_player_index).BJustPressed)
        {
            if (m_B_button_pressed)
            {
                if (IsRunning == true)
                {
                    if (AvatarSpeed < Dash100mRunner.SPEED_THRESHOLD[m_event_index])
                        AvatarSpeed += Dash100mRunner.SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                    else
                        AvatarSpeed += Dash100mRunner.SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                    m_B_button_pressed = false;
                    m_A_button_pressed = true;
                }
            }
        }
        if (EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && !EvGamePadsManager.GetGamePad(m_player_index).AJustPressed)
        {
            if ((m_A_button_pressed) && (IsRunning == true))
            {
                 if (AvatarSpeed < Dash100mRunner.SPEED_THRESHOLD[m_event_index])
                    AvatarSpeed += Dash100mRunner.SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                else
                    AvatarSpeed += Dash100mRunner.SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                m_B_button_pressed = true;
                m_A_button_pressed = false;
            }
        }
        if ((m_distance_run > LONG_JUMP_TRESHOLD_DISTANCE_TO_JUMP) && EvGamePadsManager.GetGamePad(m_player_index).YJustPressed)
        {
            m_FSM.GoToState(m_hop_state);
            m_event.RefereePlayValidTryAnimation();
        }
     }

     internal override void SetRaceJumpEventState()
     {
         // Jump and stand-up phases must not be cut off by the race-jump state, so the switch
         // happens only outside all four.
         if (!m_FSM.IsState(m_stand_up_state) && !m_FSM.IsState(m_long_jump_state) && !m_FSM.IsState(m_hop_state) && !m_FSM.IsState(m_step_state))
            m_FSM.GoToState(m_race_jump_event_state);
     }

     public override bool SkipAIIfUserAsked()
     {
        // Skipping is refused during hop and step; short-circuiting means the base check is not
        // even called then.
        return ((!m_FSM.IsState(m_hop_state)) && (!m_FSM.IsState(m_step_state)) && (base.SkipAIIfUserAsked()));
     }

    protected virtual void StepStateBegin()
    {
        m_take_off_distance = m_distance_run;
        m_takeoff_time = 0f;
        m_take_off_speed = 0f;
        m_angle_chosen = false;
        m_angle = STEP_JUMP_ANGLE;
        m_is_running = false;
        // Registers EndOfStepStateCB on the step clip, so the clip's end can also lead into the
        // final jump.
        m_avatar.SetNextAnimationCallback(new EvAvatarAnimation.AnimationCallBack(EndOfStepStateCB));
        m_avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[10], false, ANIMATION_SPEED_FACTOR);
        m_step_state_button_pushed = false;
    }

    protected virtual void StepStateUpdate(GameTime a_game_time)
    {
        CalculateAvatarJumpPosition((float)a_game_time.ElapsedGameTime.TotalSeconds);

        // Foul branch: once the grace time passes without Y, the first frame plays the foul
        // reaction, zeroes the try and saves the position. Later frames, with
        // m_is_stopping_running set, lower the height to 0.
        if (!m_step_state_button_pushed && m_takeoff_time > TIME_GRANTED_TO_JUMP)
        {
            if (!m_is_stopping_running)
            {
                m_avatar.SetCurrentAnimationCallback(null);

                m_avatar.PlayAnimation(Dash100mRunner.ANIMATIONS_NAME[0], true, 0.1f);
                m_long_jump_tries[m_current_try] = 0f;
                m_foul_position = m_avatar.Position;
                m_event.RefereePlayFoulTryAnimation(false);
            }
            else
            {
                // The lerp amount is the time past the grace window, so the height reaches 0 one
                // second later; e.g. at m_takeoff_time 0.77 it is half the foul height.
                float l_pos_y = MathHelper.Lerp(m_foul_position.Y, 0f, m_takeoff_time - TIME_GRANTED_TO_JUMP);
                CalculateAvatarPosition(a_game_time);
                m_avatar.Position = new Vector3(m_avatar.Position.X, l_pos_y, m_avatar.Position.Z);
            }

            // The KO stop animation runs first; after it has played, the attempt is marked wiped
            // out and the avatar stands up.
            if (!m_stop_running_animation_played)
                StopRunning(a_game_time, EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.KO, 1f);
            else
            {
                m_avatar.SetCurrentAnimationCallback(SetCameraOnAvatarFace);
                m_wiped_out = true;
                if (!m_FSM.IsState(m_stand_up_state))
                    m_FSM.GoToState(m_stand_up_state);
            }
        }
        else
        {
            m_avatar.CurrentAnimationSpeedFactor = STEP_JUMP_ANIM_LENGTH / ComputeTimeAndP();

            if (!m_step_state_button_pushed)
            {
                DisplayPressYToJump();

                // The AI presses automatically, so it never fouls here.
                if (EvGamePadsManager.GetGamePad(m_player_index).YJustPressed || (!m_is_human))
                    m_step_state_button_pushed = true;
            }
        }
    }

    protected virtual void StepStateEnd()
    {
    }
    protected override void StoreJump()
    { 
        // The mark is distance from the block minus the 37.165 run-up, floored at 0, and indexed
        // m_current_try - 1 for the try just finished. E.g. an avatar 52.4 from the block scores
        // 15.235; a wiped-out attempt scores 0 and is not sent to SetBestJump.
        if (!m_wiped_out)
        {
            m_long_jump_tries[m_current_try - 1] = (float)Math.Abs(Avatar.Position.X - m_starting_block.Position.X) - 37.165f;
            if (m_long_jump_tries[m_current_try - 1] < 0f)
                m_long_jump_tries[m_current_try - 1] = 0f;
            m_event.SetBestJump(m_long_jump_tries[m_current_try - 1], m_angle, AvatarSpeed);
        }
        else
            m_long_jump_tries[m_current_try - 1] = 0f;
    }
   }
}
