/*
 * Places and orients each runner along a 400 m lap made of a half-circle bend, a straight, a
 * second half-circle bend and a home straight. CalculateAvatarPosition maps a lane index and the
 * distance run to a world position. CalculateAvatarWorld turns that position into a world matrix:
 * it picks the same track segment and faces along the bend tangent or the straight. Both share the
 * static track constants. Lanes are staggered by adding a per-lane offset to the distance, so
 * every lane covers the same 400 m. A debug-only command prints the resulting starting positions.
 */
using System;
using System.Diagnostics;
using Calvovio.EvGameEntity;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Calvovio;
using AvatarJump.GameScreen;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvDebug;
using EvSharedStruct;


namespace AvatarJump.Game
{
    class Dash400Event : Dash100Event
    {
       
        #region fields
        
        /// <summary>
        /// Center of the first bend. At zero travelled angle a runner sits at this center plus the
        /// lane radius along +Z, e.g. (100, 0, -0.31) for lane 3 with radius 36.80.
        /// </summary>
        private static readonly Vector3 BEND_CENTER = new Vector3(100.0f, 0, -37.11f);
        /// <summary>
        /// Center of the second bend. It sits 84.39 lower in X than the first, which is exactly
        /// STRAIGHT_LINE_LENGTH, so the back straight joins the two bends.
        /// </summary>
        private static readonly Vector3 SECOND_BEND_CENTER = new Vector3(15.61f, 0, -37.11f);

        private const float STRAIGHT_LINE_LENGTH = 84.39f;
        /// <summary>
        /// Half-circle length per lane, close to pi times that lane's radius: lane 3 gives pi *
        /// 36.80 = 115.61. Index 0 is the outer, longest lane. BEND_LANE_OFFSET turns the
        /// differences into staggered starts, e.g. lane 0 gets (127.044 - 115.611) * 2 = 22.866 and
        /// lane 3 gets 0.
        /// </summary>
        private static readonly float[] BEND_LENGTH = new float[4]{  127.044f, //1er virage extérieur
                                                              123.213f,
                                                              119.382f,
                                                              115.611f,};

       
        //placement des athlètes dans le virage
        private static readonly float[] BEND_LANE_OFFSET = new float[4]{ 
                                                                          (BEND_LENGTH[0] - BEND_LENGTH[3]) *2.0f,
                                                                          (BEND_LENGTH[0] - BEND_LENGTH[2]) *2.0f,
                                                                          (BEND_LENGTH[0] - BEND_LENGTH[1]) *2.0f,
                                                                          (BEND_LENGTH[0] - BEND_LENGTH[0]) *2.0f,};

        #endregion fields


        #region cstr
        /// <summary>
        /// 400 dash event cstr
        /// </summary>
        /// <param name="a_engine"></param>
        /// <param name="a_content_manager"></param>
        /// <param name="a_game_screen"></param>
        public Dash400Event(EvEngine a_engine, ContentManager a_content_manager, GameScreen.GameScreen a_game_screen)
            : base(a_engine, a_content_manager, a_game_screen, EventType.DASH_400)
        {
            // Index 2 of the shared race-name table, "400m".
            m_event_name = HighScoreScreen.RACES_NAMES[2];
        }
        #endregion


        #region Method

       
        /// <summary>
        /// Permet de lister les starting block du 400m
        /// </summary>
        [Conditional("DEBUG")]
        private void AddDebugCmd()
        {
            // Registered only in DEBUG builds because the method is marked Conditional. It
            // evaluates the first-bend formula of CalculateAvatarPosition at zero distance for
            // each of the four lanes.
            EvDebugCommand.AddCommand("Compute400EventStarts", (string[] arguments) =>
                {
                    if (arguments.Length != 1)
                    {
                        EvDebugCommand.Print("Prints 400 dash event starting blocks position. Usage: Compute400EventStarts");
                        return;
                    }

                    Vector3 pos;

                    for (int i = 0; i < 4; i++)
                    {
                        pos = Vector3.Zero;

                        // Lane 0 gives radius 40.46 and angle 22.866 * pi / 127.044, about 0.565
                        // rad, so its block sits well round the bend. Lane 3 has angle 0.
                        float startingRadius = 36.80f + ((3 - i) * 1.22f);
                        pos.Z = startingRadius * (float)Math.Cos(BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                        pos.X = startingRadius * (float)Math.Sin(BEND_LANE_OFFSET[i] * (Math.PI / BEND_LENGTH[i]));
                        pos += BEND_CENTER;

                        EvDebugCommand.Print("Player " + i + " start pos : " + pos.ToString());
                    }
                }, "Prints 400 dash event starting blocks position");
        }


        #region Display
        /// <summary>
        /// Calcul la position de l'avatar depuis le début du 400 suivant les paramètres.
        /// </summary>
        /// <param name="a_player_index"></param>
        /// <param name="a_distance_run">Distance parcourue depuis le début du 400</param>
        /// <param name="a_start_position"></param>
        /// <param name="a_start_direction"></param>
        /// <returns></returns>
        public override Vector3 CalculateAvatarPosition(int a_player_index, float a_distance_run, Vector3 a_start_position, Vector3 a_start_direction)
        {
            // Each branch compares the staggered distance (distance run plus the lane offset)
            // against cumulative segment ends: one bend, then bend plus straight, then two bends
            // plus straight. Past the last limit the home straight continues in +X with no upper
            // bound.
            Vector3 toReturn = Vector3.Zero;

            // Lane radius: lane 3 is 36.80, and each lower index adds 1.22, so lane 0 is 40.46.
            float bendRadius = 36.80f + ((3 - a_player_index) * 1.22f);

            //premier virage
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // The angle runs from 0 to pi over the lane's bend length. At angle 0 the runner
                // is at +Z of the center and moves toward +X.
                toReturn.Z = bendRadius * (float)Math.Cos((a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                toReturn.X = bendRadius * (float)Math.Sin((a_distance_run + BEND_LANE_OFFSET[a_player_index]) * (Math.PI / BEND_LENGTH[a_player_index]));
                toReturn += BEND_CENTER;
            }
            //ligne droite
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH)
            {
                // The end of the first bend (angle pi) is at -Z of the center. The runner then
                // moves in -X by the distance beyond the bend. Example, lane 3 at 200 m: 200 -
                // 115.611 = 84.389, landing at X = 15.611, the second bend's center X.
                toReturn.Z = bendRadius * (float)Math.Cos(Math.PI);
                toReturn.X = bendRadius * (float)Math.Sin(Math.PI);
                toReturn += BEND_CENTER;
                toReturn += -1*Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index]);
            }
            //deuxième virage
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH + BEND_LENGTH[a_player_index])
            {
                // Distance into the second bend. Pi is added so the arc starts at -Z of
                // SECOND_BEND_CENTER, where the straight ended, and sweeps round to +Z at 2 pi.
                float pos = a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index] - STRAIGHT_LINE_LENGTH;
                toReturn.Z = bendRadius * (float)Math.Cos((pos) * (Math.PI / BEND_LENGTH[a_player_index]) + Math.PI);
                toReturn.X = bendRadius * (float)Math.Sin((pos) * (Math.PI / BEND_LENGTH[a_player_index]) + Math.PI);
                toReturn += SECOND_BEND_CENTER;
            }
            //ligne droite (retour)
            else
            {
                // Angle 2 pi puts the runner at +Z of the second center, and the home straight
                // then runs in +X. For lane 3 the lap totals 2 * 115.611 + 2 * 84.39 = 400.002.
                // For lane 0, the 22.866 offset trims its longer 422.868 lap to the same figure.
                toReturn.Z = bendRadius * (float)Math.Cos(2 * Math.PI);
                toReturn.X = bendRadius * (float)Math.Sin(2 * Math.PI);
                toReturn += SECOND_BEND_CENTER;
                toReturn += Vector3.UnitX * (a_distance_run + BEND_LANE_OFFSET[a_player_index] - BEND_LENGTH[a_player_index] * 2.0f - STRAIGHT_LINE_LENGTH);
            }

            return toReturn;
        }

        public override void CalculateAvatarWorld(ref Matrix a_avatar_orientation_matrix, Vector3 a_avatar_position, float a_distance_run, int a_player_index)
        {
            // The same segment tests as CalculateAvatarPosition decide the facing, so
            // a_avatar_position should come from that method with the same distance and lane.
            Vector3 up = Vector3.UnitY;
            Vector3 forward = Vector3.Zero;

            //premier virage
            if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index])
            {
                // On a bend, crossing the unit vector toward the center with up gives the
                // direction of travel. At angle 0 of the first bend this is (0,0,-1) x (0,1,0) =
                // (1,0,0), matching the +X motion there.
                Vector3 up_cross = BEND_CENTER - a_avatar_position;
                up_cross.Normalize();
                Vector3.Cross(ref up_cross, ref up, out forward);
            }
            //ligne droite
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH)
            {
                // Straights need no position: the back straight runs toward -X and the home
                // straight toward +X.
                forward = -Vector3.UnitX;
            }
            //deuxième virage
            else if (a_distance_run + BEND_LANE_OFFSET[a_player_index] <= BEND_LENGTH[a_player_index] + STRAIGHT_LINE_LENGTH + BEND_LENGTH[a_player_index])
            {
                Vector3 up_cross = SECOND_BEND_CENTER - a_avatar_position;
                up_cross.Normalize();
                Vector3.Cross(ref up_cross, ref up, out forward);
            }
            //ligne droite (retour)
            else
            {
                forward = Vector3.UnitX;
            }

            // Builds the world matrix from position, facing and up, and writes it into the ref
            // argument.
            Matrix.CreateWorld(ref a_avatar_position, ref forward, ref up, out a_avatar_orientation_matrix);
        }

        #endregion
        #endregion
    }
}
