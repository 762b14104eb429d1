/*
 * Turns a runner's button presses, or a simple AI, into changes of the avatar's running speed,
 * then lets the base runner advance it each frame. A human player gains speed only by alternating
 * A and B presses, and each counted press adds a larger boost while the speed is under a per-event
 * threshold and a smaller one above it. An AI runner gets random boosts only while it is behind
 * the leading runner and short of a randomly chosen share of its distance. Every frame the speed
 * is multiplied down, and a flag set in Draw and cleared in Update limits speed changes to one
 * Update per drawn frame.
 */
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvGraphics;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvHelpers;
using AvatarHurdle.GameScreen;

namespace AvatarHurdle.Game.GameObject
{
    class PlayerRunner: Dash100mRunner
    {

        #region Constructors
        public PlayerRunner(EvEngine a_engine, Dash100Event a_event, EvStartingBlockSettings.EvStartingEntityBlockID a_ID, EvAvatar a_avatar, 
                            bool a_is_human, string a_nick_name, global::AvatarHurdle.GameScreen.PlayerSelectionScreen.PlayerCountry a_country, EventType a_event_type): 
                            base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_event_type) 
        {
            // Converts the event type to a zero-based index into the per-event speed tables, so an
            // event type whose value is 1 reads slot 0.
            m_event_index = (int)a_event_type - 1;
        }

        #endregion

        #region Public methods
        public override void ResetToStartPosition(byte a_current_player_index)
        {
            base.ResetToStartPosition(a_current_player_index);
        }

        public override void Update(GameTime gameTime)
        {
            // Speed is only driven while this runner may update, has not wiped out and still has
            // distance to cover; otherwise the else-branch below only lets it slow down.
            if ((m_can_update) && (! m_wiped_out) && (DistanceRun < m_distance_to_run))
            {
                if (m_is_human)
                {
                    // An A press counts only when the last counted press was B, and a frame where
                    // A and B are both just pressed counts as neither, so holding or mashing one
                    // button gives nothing.
                    if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && ! EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && m_B_button_pressed)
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
                            // Swaps the expected button, so the next press that counts must be B.
                            m_B_button_pressed = false;
                            m_A_button_pressed = true;
                        }
                    }
                    else if (EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && ! EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && m_A_button_pressed)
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
                            m_B_button_pressed = true;
                            m_A_button_pressed = false;
                        }
                    }
                }
                else
                {
                    // The AI pushes only while it trails the best distance run so far and is below
                    // a random 70% to 98% of its run distance; with a random 0.1 the cutoff is 0.8
                    // times m_distance_to_run.
                    if ((DistanceRun < BestRunnerEventDistanceRun) && (DistanceRun < (m_distance_to_run * (.7f + EvRandom.GetRandomFloat(.0f, .28f)))))
                    {
                        // A boost happens only when the random byte is 0, which thins AI boosts to
                        // some frames instead of every frame.
                        byte random = EvRandom.GetRandomByte(3);
                        if (random == 0)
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
                }

                if (IsRunning)
                {
                    // Friction-like decay applied every updated frame; unless the runner is
                    // stopping, the speed is held at no less than 5 so a running avatar never
                    // stalls.
                    AvatarSpeed *= SPEED_SUBTRACTED;
                    if ((!IsStoppingRunning) && (AvatarSpeed < 5))
                    {
                        AvatarSpeed = 5;
                    }
                }
            }
            else if (IsRunning)
            {
                // A runner that can no longer be driven (finished, wiped out or not yet drawn
                // since the last update) keeps slowing down through the same decay, with no lower
                // limit.
                AvatarSpeed *= SPEED_SUBTRACTED;
            }

            base.Update(gameTime);
            // Cleared here and set again in Draw, so a second Update before the next Draw skips
            // the input and AI block.
            m_can_update = false;
        }
        #endregion

        #region Draw methods
        public override void Draw(GameTime gameTime)
        {
            m_can_update = true;
            base.Draw(gameTime);
        }
        #endregion
    }
}
