/*
 * Runs the streak mode of the penalty game: the same player keeps shooting while each shot scores,
 * and the first miss ends the run. The goal count in m_scores[0] is then submitted as a high score
 * under the "Penalty Streak" board name. Both avatars are placed at the podium locator with a win
 * or loss animation. The HUD and end screen show only the shooter's nickname and streak count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Physics;
using JigLibX.Collision;
using Calvovio;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvHighScores;
using Calvovio.EvHelpers;
using Calvovio.EvSound;
using Calvovio.EvGraphics;
using AvatarPenaltyKick.GameScreen;
using Calvovio.EvGraphics.EvParticles;
using AvatarPenaltyKick.Game;

namespace AvatarPenaltyKick.Game
{
    class StreakPenaltyGame : PenaltyKickGame
    {
        #region Constructor
        public StreakPenaltyGame(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen)
            : base(a_engine, a_content_manager, a_game_screen)
        {
        }

        #endregion

        /* This method set the next state in which the penalty saves game must go to. */
        protected override void SetNextState()
        {
            // A goal loops straight back to the shoot state with no score limit, while a miss
            // fades out and goes to the podium, so the streak length equals the goals scored
            // before the first miss.
            if (m_scored)
            {
                m_FSM.GoToState(m_shoot_state);
            }
            else
            {
                m_engine.ScreenManager.StartFadeTransitionScreen(1);
                m_FSM.GoToState(m_podium_state);
            }
        }

        protected override void DisplayResultStateEnd()
        {
        }

        protected override void SetPodiumPosition()
        {
            // The score is sent with TimeSpan.Zero as the time and RACES_NAMES[0] as the board,
            // the same name HighScoreScreen reads, so a streak of 7 shows there as "7 goals.".
            m_engine.GetHighScoreComponent().SetNewScore((PlayerIndex)m_current_shooter_index, TimeSpan.Zero, HighScoreScreen.RACES_NAMES[0], string.Empty, m_scores[0]);

            // The two avatars stand 2 units apart, one unit either side of locator 0 along X, and
            // both are turned by a Yaw of 180.
            m_penalty_shooter.Position = m_engine.GetLocator(0).Position - Vector3.UnitX * 1;
            m_goal_keeper.Position     = m_engine.GetLocator(0).Position + Vector3.UnitX * 1;

            m_penalty_shooter.Avatar.Yaw = 180;
            m_goal_keeper.Avatar.Yaw     = 180;

            // Only a strictly higher shooter score counts as a win; a tie plays the keeper's
            // victory and the shooter's defeat.
            if (m_scores[0] > m_scores[1])
            {
                m_penalty_shooter.PlayVictoryAnimation();
                m_goal_keeper.PlayDefeatedAnimation();
            }
            else
            {
                m_penalty_shooter.PlayDefeatedAnimation();
                m_goal_keeper.PlayVictoryAnimation();
            }
        }

        protected override void DisplayPodiumScore()
        {
            string tmp_str = string.Format("{0} penalty scored in a row!", m_scores[0]);

            m_engine.FontManager.DrawString(ref tmp_str, END_OF_GAME_POS, Color.Goldenrod, EvFontManager.EvFontAlignment.Center, 0, 1f);

            DisplayPressAToContinue();
        }

        protected override void DisplayScore()
        {
            string tmp_str = m_game_screen.PlayerConfigArray[0].NickName;

            m_engine.FontManager.DrawString(ref tmp_str, SCORE_POSITION[0], 0, 0.5f);

            //Draw team pictures
            Vector2 picture_position = SCORE_ICON_POSITION[0];

            Rectangle destination_rect = new Rectangle((int)picture_position.X,
                                                        (int)picture_position.Y,
                                                        m_penalty_left.XnaTexture.Width / 2,
                                                        m_penalty_left.XnaTexture.Height / 2);

            m_penalty_left.RenderOnScreen(destination_rect, Color.White, SpriteBlendMode.None);

            // Draw Player's Score
            tmp_str = m_scores[0].ToString();

            m_engine.FontManager.DrawString(ref tmp_str, SCORE_ICON_POSITION[0] + Vector2.UnitX * 70 + Vector2.UnitY * 40, 0, 0.5f);
        }
    }
}
