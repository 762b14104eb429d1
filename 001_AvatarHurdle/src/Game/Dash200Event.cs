/*
 * Moves each runner of the DASH_200 event around a half-circle bend about BEND_CENTER, then along
 * a straight toward +X, and turns the avatar to face along that path. CalculateAvatarPosition and
 * CalculateAvatarWorld use the same test, the distance run plus the lane's BEND_LANE_OFFSET
 * compared with the lane's BEND_LENGTH, so position and facing switch from bend to straight on the
 * same frame. The lane radius is 36.8 for index 3 and grows by 1.22 per lane, up to 40.46 for
 * index 0.
 */
using EvSharedStruct;
using Calvovio;
using Calvovio.EvGameEntity;
using Calvovio.EvGameEntity.EvAvatar;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using AvatarHurdle.Game.GameObject;
using AvatarHurdle.GameScreen;
using System;
using Calvovio.EvDebug;

namespace AvatarHurdle.Game
{
    class Dash200Event : Dash100Event
    {
        /// <summary>
        /// Every bend position is computed relative to this point and then shifted by it.
        /// </summary>
        private static readonly Vector3 BEND_CENTER
            = new Vector3(15.61f, 0, -37.11f);

        // The start positions allows all players to arrive simultaneously at the end of their bend.
        static private readonly float[] BEND_LENGTH = new float[] {  127.044f, 123.213f, 119.382f, 115.611f };

        /// <summary>
        /// Head start for each lane, from 11.433 for index 0 down to 0 for index 3; it moves the
        /// runner that far along its own bend before the race begins.
        /// </summary>
        static private readonly float[] BEND_LANE_OFFSET
            = new float[] { BEND_LENGTH[0] - BEND_LENGTH[3], BEND_LENGTH[0] - BEND_LENGTH[2],
                        BEND_LENGTH[0] - BEND_LENGTH[1], BEND_LENGTH[0] - BEND_LENGTH[0]};

        public Dash200Event(EvEngine a_engine, ContentManager a_content_manager,global::AvatarHurdle.GameScreen.GameScreen a_game_screen)
            : base(a_engine, a_content_manager, a_game_screen, EventType.DASH_200)
        {
            m_event_name = HighScoreScreen.RACES_NAMES[1];

            AddDebugCmd();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            EvDebugCommand.AddCommand("Compute200EventStarts", (arguments) =>
            {
                int arg_count = arguments.Length;
                // Any argument count other than one prints the usage text instead of the
                // positions.
                if (arg_count != 1)
                {
                    EvDebugCommand.Print("Prints 200 dash event starting blocks position. Usage: Compute200EventStart");
                    return;
                }
                // Computes the starting position of each lane
                for (int i = 0; i < 4; i++)
                {
                    Vector3 finalPos = Vector3.Zero;
                    float radius = 36.8f + (3 - i) * 1.22f;
                    // Same formula as CalculateAvatarPosition at zero distance: for index 3 the
                    // offset is 0, the angle is π, and the point is the centre minus (0,0,36.8).
                    finalPos.Z = radius * (float)Math.Cos(Math.PI + BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                    finalPos.X = radius * (float)Math.Sin(Math.PI + BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                    finalPos += BEND_CENTER;
                    EvDebugCommand.Print("Player " + i + " start pos : " + finalPos);
                }
            }, "Prints 200 dash event starting blocks position");
        }

        public override Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            Vector3 new_position = Vector3.Zero;
            float radius = 36.8f + (3 - a_player_index) * 1.22f;
            // The angle runs from π at the start of the bend to 2π at its end. Each BEND_LENGTH is
            // close to π times the lane radius (π·36.8 ≈ 115.61), so one unit of distance is about
            // one unit of arc. For lane 0 the bend ends once the distance run passes 127.044 −
            // 11.433 = 115.611.
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {//Until the bend end, runner moves along a circle.
                new_position.Z = radius * (float)Math.Cos(Math.PI +
                    (a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                new_position.X = radius * (float)Math.Sin(Math.PI +
                    (a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));

                //rotate around bend center
                new_position += BEND_CENTER;
            }
            else
            {
                // Angle 2π gives the centre plus (0,0,radius), so the straight begins where the
                // circle stops.
                new_position.Z = radius * (float)Math.Cos(2f * Math.PI);
                new_position.X = radius * (float)Math.Sin(2f * Math.PI);
                new_position += BEND_CENTER;

                // Distance past the end of the bend is laid along +X; lane 3 at 120 is 4.389 along
                // the straight.
                new_position += Vector3.UnitX * ((a_distance_run + BEND_LANE_OFFSET[a_player_index]) - BEND_LENGTH[a_player_index]);
            }

            return new_position;
        }

        public override void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            Vector3 avatar_up = Vector3.UnitY;
            Vector3 avatar_direction = Vector3.Zero;
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                Vector3 towards_center = BEND_CENTER - a_avatar_position;//AP
                towards_center.Normalize();

                // At the start of the bend the centre lies along +Z and the cross product gives
                // −X, matching the movement there; at the end it gives +X, matching the straight.
                Vector3.Cross(ref towards_center, ref avatar_up, out avatar_direction);
            }
            else
            {
                avatar_direction = Vector3.UnitX;
            }

            Matrix.CreateWorld(ref a_avatar_position, ref avatar_direction, ref avatar_up, out a_avatar_orientation_matrix);
        }
    }
}
