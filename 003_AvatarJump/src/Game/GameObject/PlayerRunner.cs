using Calvovio.EvGameEntity;
using Calvovio.EvHelpers;
using Calvovio;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvInput;
using Calvovio.EvGameState.EvGameScreens;
using AvatarJump.GameScreen;
using AvatarJump.GameScreen.GameScreenState;
using EvSharedStruct;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Calvovio.EvGraphics;

namespace AvatarJump.Game.GameObject
{
    /// <summary>
    /// Sprinter driven either by alternating A/B presses (human) or by random boosts (computer).
    /// </summary>
    class PlayerRunner : Dash100mRunner
    {
        #region cstr
        public PlayerRunner(EvEngine a_engine, 
            Dash100Event a_event, 
            EvStartingBlockSettings.EvStartingEntityBlockID a_ID, 
            EvAvatar a_avatar, 
            bool a_is_human, 
            string a_nick_name, 
            PlayerSelectionScreen.PlayerCountry a_country, 
            EventType a_event_type) 
            : base(a_engine, a_event, a_ID, a_avatar, a_is_human, a_nick_name, a_country, a_event_type) 
        {
            // EventType values start one above the index into the per-event speed tables, so one
            // is subtracted.
            m_event_index = ((int)a_event_type) -1;
        }
        #endregion


        #region Methods

        public override void ResetToStartPosition(byte a_current_player_index)
        {
 	        base.ResetToStartPosition(a_current_player_index);
        }

        public override void Update(GameTime gameTime)
        {
            // m_can_update is set again in Draw and cleared at the end of Update, so speed is
            // changed at most once per drawn frame, even when Update runs more often.
            if (m_can_update && !this.m_wiped_out && DistanceRun < m_distance_to_run)
            {
                /* ALGORITHM :
                 * - Si A pressé etq non B pressé etq pas A pressé le tour précédent :
                 *      -> speed++ si running
                 * - Si B pressé etq non A pressé etq pas B pressé le tour précédent :
                 *      -> speed++ si running
                 * - Update les bools A et B si running
                 * - Si running :
                 *      -> speed *= 0.995. Si isStoppingRunning == false et speed < 5, on remet à 5.
                 */
                if (m_is_human)
                {

                    //Si A pressé et non B et A non pressé juste avant et arrete de running pas atteinte :
                    if (EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && !EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && m_B_button_pressed)
                    {
                        if (IsRunning)
                        {
                            // Below the threshold each press adds the larger boost; above it, the
                            // smaller boost, which limits top speed.
                            if (AvatarSpeed < SPEED_THRESHOLD[m_event_index])
                            {
                                AvatarSpeed += SPEED_ADDED_BELOW_THRESHOLD[m_event_index];
                            }
                            else
                            {
                                AvatarSpeed += SPEED_ADDED_ABOVE_THRESHOLD[m_event_index];
                            }

                            // The A/B flags are only switched while running, so only a press of
                            // the other button counts next; pressing the same button twice adds
                            // nothing.
                            m_B_button_pressed = false;
                            m_A_button_pressed = true;
                        }
                    }

                    //Si B pressé et non A et B non pressé juste avant et arrete de running pas atteinte :
                    else if (EvGamePadsManager.GetGamePad(m_player_index).BJustPressed && !EvGamePadsManager.GetGamePad(m_player_index).AJustPressed && m_A_button_pressed)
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
                // c'est un IA
                else
                {

                    // The computer only speeds up until a random point between 70 % and 98 % of
                    // the race, and only while it is behind the leader, then it coasts.
                    if (DistanceRun < BestRunnerEventDistanceRun && DistanceRun < m_distance_to_run * (0.7f + EvRandom.GetRandomFloat(0, 0.28f)))
                    {
                        // With three possible values, a boost is given on about one frame in
                        // three.
                        byte randomValue = EvRandom.GetRandomByte(3);

                        if (randomValue == 0)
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
                    // Speed decays each frame; while still racing, it never drops below 5, so a
                    // runner cannot stall before the finish.
                    AvatarSpeed *= SPEED_SUBTRACTED;

                    // Si pas stoppingrunning : on remet a 5 si en dessous
                    if (!IsStoppingRunning && AvatarSpeed < 5f)
                        AvatarSpeed = 5f;
                }
            }
            else if (IsRunning)
            {
                // Past the finish, or after a wipe-out, the runner only slows down.
                AvatarSpeed *= SPEED_SUBTRACTED;
            }

            base.Update(gameTime);

            m_can_update = false;
        }

        public override void Draw(GameTime gameTime)
        {
            m_can_update = true;
            base.Draw(gameTime);

        }

        #endregion
    }
}
