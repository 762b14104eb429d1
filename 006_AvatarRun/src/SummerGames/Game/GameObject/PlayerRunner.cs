/*
 * Adds speed control on top of the base runner, which turns speed into distance. A human gains
 * speed only by pressing A and B in turn. A computer runner gains speed at random while behind the
 * leader and short of a random point late in the race. On every Update while running, some speed
 * bleeds off. Boosts are allowed at most once per Draw, through a flag set in Draw and cleared at
 * the end of Update.
 */
using System;
using Calvovio;
using Calvovio.EvDebug;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using Calvovio.EvLocalization;
using Microsoft.Xna.Framework;
using SummerGames.GameScreen;

namespace SummerGames.Game.GameObject
{
    class PlayerRunner:Dash100mRunner
    {
        #region Constants
        /// <summary>
        /// Per-event tables indexed by m_event_index for 100, 200 and 400. Below the threshold a
        /// boost adds the larger step, and at or above it the smaller one. For example, in the 100
        /// m a boost at speed 9.0 adds 0.42, and at 10.5 it adds 0.07.
        /// </summary>
        static readonly float[] SPEED_THRESHOLD = new float[3] { 10.43f, 10.42f, 9.26f };
        static readonly float[] SPEED_ADDED_BELOW_THRESHOLD = new float[3] { 0.42f, 0.36f, 0.24f };
        static readonly float[] SPEED_ADDED_ABOVE_THRESHOLD = new float[3] { 0.07f, 0.06f, 0.04f };
        /// <summary>
        /// Multiplier applied on every Update while running, so a speed of 10 becomes 9.98.
        /// </summary>
        private const float SPEED_SUBTRACTED = 0.998f;
        /// <summary>
        /// Floor kept while running, except while the base class is stopping the runner.
        /// </summary>
        private const float SPEED_MINIMUM = 3.0f;
        private const byte AI_DIFFICULTY = 3;
        #endregion

        #region Fields
        /// <summary>
        /// Starts true so that the first accepted boost must come from A.
        /// </summary>
        bool m_B_button_pressed = true;
        bool m_A_button_pressed;
        int m_event_index;
        int m_button_pressed_count;
        bool m_can_update;
        #endregion

        #region Constructor
        public PlayerRunner(EvEngine a_engine, Dash100Event a_event, EvSharedStruct.EvStartingBlockSettings.EvStartingEntityBlockID a_ID, EvAvatar a_avatar, bool a_is_human, string a_nick_name, PlayerSelectionScreen.PlayerCountry a_country, float a_distance_to_run)
            :base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_distance_to_run)
        {
            // Any other distance leaves m_event_index at 0 and uses the 100 m tables.
            if (a_distance_to_run == 100.0f)
            {
                m_event_index = 0;
            }
            else if (a_distance_to_run == 200.0f)
            {
                m_event_index = 1;
            }
            else if (a_distance_to_run == 400.0f)
            {
                m_event_index = 2;
            }
        }
        #endregion

        #region XNA Methods
        public override void ResetToStartPosition()
        {
            base.ResetToStartPosition();
        }
        public override void Update(GameTime gameTime)
        {
            // A wiped-out runner, or one at or past the distance, takes no boosts and only decays
            // in the else branch below.
            if (m_can_update && !m_wiped_out && DistanceRun < m_distance_to_run) // To prevent from updating AvatarSpeed twice (because of the fixed time steps)
            {
                if (m_is_human)
                {
                    // A press counts only if the other button was the last one accepted and the
                    // runner is running. A and B pressed in the same frame count for neither, and
                    // repeating the same button gains nothing.
                    if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && !EvGamePadsManager.GetGamePad(m_player_index).BJustPressed)
                    {
                        if (m_B_button_pressed)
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
                    }
                    else if (EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && !EvGamePadsManager.GetGamePad(m_player_index).AJustPressed)
                    {
                        if (m_A_button_pressed)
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


                }
                else
                {
                    // The cutoff is drawn anew each frame between 70% and 98% of the distance, for
                    // example between 70 and 98 in a 100 m race.
                    if (DistanceRun < BestRunnerEventDistanceRun && DistanceRun < m_distance_to_run * (0.7f + EvRandom.GetRandomFloat(0.0f, 0.28f)))
                    {
                        // A boost is given only when the random byte is 0.
                        byte random = EvRandom.GetRandomByte(AI_DIFFICULTY);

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

                // Decay runs before base.Update moves the avatar, so this frame's distance uses
                // the reduced speed.
                if (IsRunning)
                {
                    AvatarSpeed *= SPEED_SUBTRACTED;

                    // While the base class is stopping the runner, the floor is skipped so the
                    // speed can fall to zero.
                    if (!IsStoppingRunning)
                    {
                        if (AvatarSpeed < SPEED_MINIMUM)
                        {
                            AvatarSpeed = SPEED_MINIMUM;
                        }
                    }
                }
            }
            else if (IsRunning)
            {
                // Reached on the extra fixed-step Updates and after finishing, so decay applies on
                // every Update while running.
                AvatarSpeed *= SPEED_SUBTRACTED;
            }

            base.Update(gameTime);
            // Cleared after base.Update so that the next boost waits for Draw.
            m_can_update = false;
        }
        #endregion

        #region Debug
        [System.Diagnostics.Conditional("DEBUG")]
        void DebugShowButtonFrequency()
        {
            // The rate is only shown once a final time exists, which avoids dividing by zero.
            if (FinalTime != TimeSpan.Zero)
            {
                EvDebugText.Print(new Vector2(100, 600 + (int)m_player_index * 15), ((float)m_button_pressed_count / FinalTime.TotalSeconds).ToString());
            }
        }
        [System.Diagnostics.Conditional("DEBUG")]
        void DebugCountButtonTimesPressed()
        {
            // Counts calls made while running. It only exists in DEBUG builds.
            if (IsRunning)
            {
                m_button_pressed_count++;
            }
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            // Re-arms the boost gate. With fixed time steps, several Updates can run between two
            // Draws.
            m_can_update = true;
            base.Draw(gameTime);
        }
        #endregion
    }
}
