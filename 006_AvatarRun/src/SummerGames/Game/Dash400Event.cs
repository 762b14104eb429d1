/*
 * Places and orients each runner of the 400 race on a full lap of four sections. These are a
 * half-circle around BEND_CENTER, a straight along -X, a half-circle around SECOND_BEND_CENTER,
 * and a final straight along +X. CalculateAvatarPosition and CalculateAvatarWorld test the same
 * cumulative thresholds: one bend, one bend plus the straight, and two bends plus the straight.
 * This keeps a runner's position and facing in the same section. Both index the lane tables by
 * player 0 to 3.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Calvovio.EvDebug;
using Calvovio.EvGame;
using SummerGames.GameScreen;
#endregion

namespace SummerGames.Game
{
    /// <summary>
    /// This is the third dash event
    /// </summary>
    class Dash400Event : Dash100Event
    {
        /// <summary>
        /// The two centers are 100 - 15.61 = 84.39 apart in X, which equals STRAIGHT_LINE_LENGTH.
        /// Each straight therefore joins the end of one bend to the start of the next.
        /// </summary>
        private static readonly Vector3 BEND_CENTER = new Vector3(100f, 0f, -37.11f);
        private static readonly Vector3 SECOND_BEND_CENTER = new Vector3(15.61f, 0f, -37.11f);
        private static readonly float[] BEND_LENGTH = { 127.044f, 123.213f, 119.382f, 115.611f };
        /// <summary>
        /// The stagger is twice that of the 200 race because the runners take two bends: lane 0
        /// gets 2 * 11.433 = 22.866, and lane 3 gets 0.
        /// </summary>
        private static readonly float[] BEND_LANE_OFFSET = { 
                                                               (BEND_LENGTH[0] - BEND_LENGTH[3]) * 2,
                                                               (BEND_LENGTH[0] - BEND_LENGTH[2]) * 2,
                                                               (BEND_LENGTH[0] - BEND_LENGTH[1]) * 2,
                                                               (BEND_LENGTH[0] - BEND_LENGTH[0]) * 2
                                                           };
        // That's the straight line length
        private const float STRAIGHT_LINE_LENGTH = 84.39f;


        /// <summary>
        /// The base receives 400 as the race distance, and the name is taken from index 2 of
        /// HighScoreScreen.RACES_NAMES.
        /// </summary>
        public Dash400Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen)
            : base(a_engine, a_content_manager, a_game_screen, 400f)
        {
            m_event_name = HighScoreScreen.RACES_NAMES[2];
        }

        #region Debug stuff
        /// <summary>
        /// Calls are removed outside DEBUG builds. The command prints each lane's point at zero
        /// distance using the first-bend formula, angle = stagger * PI / lane length, with no PI
        /// shift.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            EvDebugCommand.AddCommand("Compute400EventStarts", delegate(string[] arguments)
            {
                if (arguments.Length != 1)
                {
                    EvDebugCommand.Print("Prints 400 dash event starting blocks position. Usage: Compute400EventStarts");
                    return;
                }

                Vector3 lane_position;
                float distance_from_center;
                for(int i = 0;i < 4;++i)
                {
                    lane_position = Vector3.Zero;
                    distance_from_center = 36.8f + (3.0f - i) * 1.22f;
                    lane_position.Z = distance_from_center * (float)Math.Cos(BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                    lane_position.X = distance_from_center * (float)Math.Sin(BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));

                    lane_position += BEND_CENTER;

                    EvDebugCommand.Print("Player " + i.ToString() + " start pos : " + lane_position.ToString());
                }
            }, "Prints 400 dash event starting blocks position");
        }
        #endregion




        #region Overloads
        public override Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            Vector3 position = Vector3.Zero;
            float distance_from_center = 36.8f + (3.0f - a_player_index) * 1.22f;
            // First bend
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // The angle goes from 0 to PI, so the runner starts at Z = +r relative to
                // BEND_CENTER, swings through positive X, and reaches Z = -r. Lane 3 starts at
                // (100, 0, -0.31).
                position.Z = distance_from_center * (float)Math.Cos((a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                position.X = distance_from_center * (float)Math.Sin((a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));

                position += BEND_CENTER;
            }
                // First straight line
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH)
            {
                // The straight begins at the first bend's end, Z = -r, and runs along -X for up to
                // 84.39 units. That brings the runner to X = 15.61, in line with the second
                // center.
                position.Z = distance_from_center * (float)Math.Cos(Math.PI);
                position.X = distance_from_center * (float)Math.Sin(Math.PI);

                position += BEND_CENTER;
                position += -Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index]);
            }
            // Second bend
            else if(a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH + BEND_LENGTH[a_player_index])
            {
                // Usefull for the bend calculus, distance_after_first_bend has to be [0;bend_length]
                float distance_after_first_bend = a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index] - STRAIGHT_LINE_LENGTH;

                // The angle goes from PI to 2 PI, so the second bend starts at Z = -r, where the
                // straight ended, and finishes at Z = +r.
                position.Z = distance_from_center * (float)Math.Cos(distance_after_first_bend * (Math.PI / BEND_LENGTH[a_player_index]) + Math.PI);
                position.X = distance_from_center * (float)Math.Sin(distance_after_first_bend * (Math.PI / BEND_LENGTH[a_player_index]) + Math.PI);

                position += SECOND_BEND_CENTER;
            }
            else
            {
                // The final straight runs along +X from Z = +r. Lane 3 at 400 has 400 - 231.222 -
                // 84.39 = 84.388 left, and lane 0 has 422.866 - 254.088 - 84.39 = 84.388, so both
                // end near X = 100.
                position.Z = distance_from_center * (float)Math.Cos(Math.PI * 2.0);
                position.X = distance_from_center * (float)Math.Sin(Math.PI * 2.0);

                position += SECOND_BEND_CENTER;
                position += Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index] * 2f - STRAIGHT_LINE_LENGTH);
            }

            return position;
        }

        // We use the up vector on an avatar to compute it's rotation
        public override void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            Vector3 up = Vector3.UnitY;
            Vector3 look = Vector3.Zero;
            // First bend
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // Crossing the inward vector with up gives the tangent. At the first bend's start
                // this is (0, 0, -1) x (0, 1, 0) = (1, 0, 0), which is the way X grows there.
                Vector3 bend_dir = BEND_CENTER - a_avatar_position;
                bend_dir.Normalize();
                Vector3.Cross(ref bend_dir, ref up, out look);
            }
            // First straight line
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH)
            {
                // This is the same -X direction the first straight moves in, so the facing matches
                // the position branch.
                look = -Vector3.UnitX;
            }
            // Second bend
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH + BEND_LENGTH[a_player_index])
            {
                Vector3 bend_dir = SECOND_BEND_CENTER - a_avatar_position;
                bend_dir.Normalize();
                Vector3.Cross(ref bend_dir, ref up, out look);
            }
            // Second straight line
            else
            {
                look = Vector3.UnitX;
            }

            Matrix.CreateWorld(ref a_avatar_position, ref look, ref up, out a_avatar_orientation_matrix);
        }

        #endregion
    }
}
