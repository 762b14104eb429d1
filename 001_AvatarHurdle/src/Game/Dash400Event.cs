/*
 * Places a runner of lane 0 to 3 on a loop and turns it to face along that loop. The loop is a
 * half-circle bend around BEND_CENTER, then a straight toward -X, then a half-circle around
 * SECOND_BEND_CENTER, then an open-ended straight toward +X. CalculateAvatarPosition and
 * CalculateAvatarWorld pick the segment with the same thresholds, using the distance run plus a
 * per-lane stagger. So the position returned by the first is what the second expects for the same
 * lane and distance. A DEBUG-only console command prints each lane's starting point on the first
 * bend.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using AvatarHurdle.GameScreen;
using Calvovio;
using Calvovio.EvDebug;
using EvSharedStruct;

namespace AvatarHurdle.Game
{
    class Dash400Event : Dash100Event
    {
        #region Fields

        // Bend radius
        #region Constants
        private const float STADIUM_RAY = 37.2f;
        private static readonly Vector3 BEND_CENTER = new Vector3(100f, 0f, -37.11f);
        /// <summary>
        /// Sits 84.39 units along -X from BEND_CENTER (100 - 15.61), exactly STRAIGHT_LINE_LENGTH,
        /// so the back straight ends where the second bend begins.
        /// </summary>
        private static readonly Vector3 SECOND_BEND_CENTER = new Vector3(15.61f,0.0f, -37.11f);
        /// <summary>
        /// A distance equal to a lane's entry maps to half a turn, π radians, on that lane's bend.
        /// </summary>
        private static readonly float[] BEND_LENGTH = { 127.044f, 123.213f, 119.382f, 115.611f };
        /// <summary>
        /// Stagger added to each lane's distance so lanes with a larger radius start further round
        /// the first bend: lane 0 gets (127.044 - 115.611) × 2 = 22.866, an angle of 22.866 × π /
        /// 127.044 ≈ 0.565 rad; lane 1 gets 15.324, lane 2 gets 7.662 and lane 3 gets zero.
        /// </summary>
        private static readonly float[] BEND_LANE_OFFSET = { (BEND_LENGTH[0] - BEND_LENGTH[3]) * 2, (BEND_LENGTH[0] - BEND_LENGTH[2]) * 2, (BEND_LENGTH[0] - BEND_LENGTH[1]) * 2, BEND_LENGTH[0] - BEND_LENGTH[0] };
        private const float STRAIGHT_LINE_LENGTH = 84.39f;
        #endregion

        #endregion //Fields

        public Dash400Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen, global::AvatarHurdle.GameScreen.EventType a_event_type)
            : base(a_engine, a_content_manager, a_game_screen, a_event_type) { }

        /// <summary>
        /// Calls to this method are removed from builds where DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            EvDebugCommand.AddCommand
            (
                "Compute400EventStarts",

                new EvDebugCommand.CommandFunction
                (
                    (string[] arguments) =>
                    {
                        int nb_arguments = arguments.Length;
                        if (arguments.Length != 1)
                        {
                            EvDebugCommand.Print("Prints 400 dash event starting blocks position. Usage: Compute400EventStarts");
                            return;
                        }
                        for (int i = 0; i < 4; i++)
                        {
                            Vector3 start_position = Vector3.Zero;
                            float radius = 36.8f + (3 - i) * 1.22f;

                            start_position.Z = radius * (float)Math.Cos(BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                            start_position.X = radius * (float)Math.Sin(BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                            start_position = start_position + BEND_CENTER;

                            EvDebugCommand.Print("Player " + i + " start pos : " + start_position.ToString());
                        }
                    }
                ),

                "Prints 400 dash event starting blocks position"
            );
        }

        public override Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            Vector3 avatar_position = Vector3.Zero;
            float radius = STADIUM_RAY + (3 - a_player_index) * 1.22f;

            // Segments are chosen on d = distance + stagger: first bend while d ≤ BEND_LENGTH,
            // back straight for the next 84.39, second bend for another BEND_LENGTH, then the home
            // straight. Lane 0 at 150 run: d = 172.866 lies between 127.044 and 211.434, so it is
            // on the back straight at X = 100 - 45.822 = 54.178, Z = -37.11 - 40.86 = -77.97. A
            // lane index outside 0-3 throws, as each array holds four entries.
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                avatar_position.Z = radius * (float)Math.Cos((a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                avatar_position.X = radius * (float)Math.Sin((a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                avatar_position = avatar_position + BEND_CENTER;
            }
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH)
            {
                // Starts from the bend's end at angle π, then moves along -X by the distance
                // already past the bend.
                avatar_position.Z = radius * (float)Math.Cos(Math.PI);
                avatar_position.X = radius * (float)Math.Sin(Math.PI);
                avatar_position = avatar_position + BEND_CENTER; 
                avatar_position = avatar_position - Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index]);
            }
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH + BEND_LENGTH[a_player_index])
            {
                // Adding π continues the angle from where the first bend stopped. The runner then
                // goes from the -Z side of SECOND_BEND_CENTER round its -X side to the +Z side,
                // reaching 2π at the end.
                float compute_distance = a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index] - STRAIGHT_LINE_LENGTH;
                avatar_position.Z = radius * (float)Math.Cos(((compute_distance) * (Math.PI / BEND_LENGTH[a_player_index]) + Math.PI));
                avatar_position.X = radius * (float)Math.Sin(((compute_distance) * (Math.PI / BEND_LENGTH[a_player_index]) + Math.PI));
                avatar_position = avatar_position + SECOND_BEND_CENTER;
            }
            else
            {
                avatar_position.Z = radius * (float)Math.Cos(2 * Math.PI);
                avatar_position.X = radius * (float)Math.Sin(2 * Math.PI);
                avatar_position = avatar_position + SECOND_BEND_CENTER;
                avatar_position = avatar_position + Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index] * 2 - STRAIGHT_LINE_LENGTH);
            }

            return avatar_position;
        }

        /// <summary>
        /// The thresholds here must stay equal to those in CalculateAvatarPosition, otherwise the
        /// heading would switch segment at a different distance from the position.
        /// </summary>
        public override void CalculateAvatarWorld(ref Microsoft.Xna.Framework.Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            Vector3 reference_vector = Vector3.UnitY;
            Vector3 target_vector = Vector3.Zero;

            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // This vector is horizontal, so once normalized its cross product with up is the
                // unit tangent in the running direction. At π/2 on the first bend, (-1,0,0) ×
                // (0,1,0) = (0,0,-1), which matches Z decreasing there.
                Vector3 direction = BEND_CENTER - a_avatar_position;
                direction.Normalize();  //Necessary

                Vector3.Cross(ref direction, ref reference_vector, out target_vector);
            }
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH)
            {
                target_vector = -Vector3.UnitX;
            }
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH + BEND_LENGTH[a_player_index])
            {
                Vector3 direction = SECOND_BEND_CENTER - a_avatar_position;
                direction.Normalize();  //Necessary
                Vector3.Cross(ref direction, ref reference_vector, out target_vector);
            }
            else
            {
                target_vector = Vector3.UnitX;
            }

            Matrix.CreateWorld(ref a_avatar_position, ref target_vector, ref reference_vector, out a_avatar_orientation_matrix);
        }
    }
}
