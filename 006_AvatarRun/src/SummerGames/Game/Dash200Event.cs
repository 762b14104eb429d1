/*
 * Places and orients each runner of the 200 race on a path made of a half-circle bend around
 * BEND_CENTER followed by a straight along +X. CalculateAvatarPosition turns a lane and a distance
 * run into a world point. CalculateAvatarWorld repeats the same bend test to build a world matrix
 * that faces along that path. Both index the static lane tables by player 0 to 3, so any other
 * index throws IndexOutOfRangeException.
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
    /// This is the second dash event
    /// </summary>
    class Dash200Event : Dash100Event
    {
        public Dash200Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen)
            : base(a_engine, a_content_manager, a_game_screen, 200f)
        {
            m_event_name = HighScoreScreen.RACES_NAMES[1];
        }
 
        /// <summary>
        /// The Conditional attribute removes calls to this method outside DEBUG builds. The command
        /// prints each lane's point at zero distance run, which is its staggered start, using the
        /// same formula as the bend branch below.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            EvDebugCommand.AddCommand("Compute200EventStarts", delegate(string[] arguments)
            {
                if (arguments.Length != 1)
                {
                    EvDebugCommand.Print("Prints 200 dash event starting blocks position. Usage: Compute200EventStart");
                    return;
                }

                Vector3 lane_position;
                float distance_from_center;
                for (int i = 0; i < 4; ++i)
                {
                    lane_position = Vector3.Zero;
                    distance_from_center = 36.8f + (3.0f - i) * 1.22f;
                    lane_position.Z = distance_from_center * (float)Math.Cos(Math.PI + BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                    lane_position.X = distance_from_center * (float)Math.Sin(Math.PI + BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));

                    lane_position += BEND_CENTER;

                    EvDebugCommand.Print("Player " + i.ToString() + " start pos : " + lane_position.ToString());
                }
            }, "Prints 200 dash event starting blocks position");
        }

        private static readonly Vector3 BEND_CENTER = new Vector3(15.61f, 0f, -37.11f);
        /// <summary>
        /// Half-circle length of each lane, about PI times the lane radius: lane 3 at radius 36.8
        /// gives 115.611.
        /// </summary>
        private static readonly float[] BEND_LENGTH = {127.044f, 123.213f, 119.382f, 115.611f};
        /// <summary>
        /// Stagger added to the distance run so that outer lanes start further round the bend: lane
        /// 0 gets 127.044 - 115.611 = 11.433, and lane 3 gets 0.
        /// </summary>
        private static readonly float[] BEND_LANE_OFFSET = { 
                                                               BEND_LENGTH[0] - BEND_LENGTH[3],
                                                               BEND_LENGTH[0] - BEND_LENGTH[2],
                                                               BEND_LENGTH[0] - BEND_LENGTH[1],
                                                               BEND_LENGTH[0] - BEND_LENGTH[0]
                                                           };
        #region Overloads
        public override Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            Vector3 position = Vector3.Zero;
            // Player 0 is the outer lane at 36.8 + 3 * 1.22 = 40.46, and player 3 is the inner
            // lane at 36.8.
            float distance_from_center = 36.8f + (3.0f - a_player_index) * 1.22f;
            if(a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // The angle runs from PI at the bend start to 2 PI at its end, taking the runner
                // from Z = -r to Z = +r around the center. Player 3 at distance 0 sits at (15.61,
                // 0, -73.91).
                position.Z = distance_from_center * (float)Math.Cos(Math.PI + (a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                position.X = distance_from_center * (float)Math.Sin(Math.PI + (a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));

                position += BEND_CENTER;
            }
            else
            {
                // The straight starts at the bend's end point, Z = +r relative to the center, and
                // adds the distance past the bend along +X. Player 3 at 200 is 84.389 past the
                // bend, which puts them near X = 100.
                position.Z = distance_from_center * (float)Math.Cos(Math.PI * 2.0);
                position.X = distance_from_center * (float)Math.Sin(Math.PI * 2.0);

                position += BEND_CENTER;
                position += Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index]);
            }

            return position;
        }

        // We use the up vector on an avatar to compute it's rotation
        public override void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            Vector3 up = Vector3.UnitY;
            Vector3 look = Vector3.Zero;
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // Crossing the inward vector with up gives the tangent. At the bend start this is
                // (0, 0, 1) x (0, 1, 0) = (-1, 0, 0), which is the way X moves there.
                Vector3 bend_dir = BEND_CENTER - a_avatar_position;
                bend_dir.Normalize();
                Vector3.Cross(ref bend_dir, ref up, out look);
            }
            else
            {
                look = Vector3.UnitX;
            }

            Matrix.CreateWorld(ref a_avatar_position, ref look, ref up, out a_avatar_orientation_matrix);
        }

        #endregion
    }
}
