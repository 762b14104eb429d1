/*
 * Builds a closed 3D race track from control points and locates a car on it at runtime. Create
 * runs a fixed pipeline, each stage reading fields the previous one filled in. First, vertical
 * loops are inserted where a steep climb is followed by a matching return. The points are then
 * Catmull-Rom sampled by length into m_points_list, and each vertex gets a direction, a banked
 * up/right frame, an eased road width and a U texture coordinate. At runtime,
 * GetCarTrackPositionOnSpline scans the samples starting behind the caller's last segment, finds
 * the quad under the car and spawns temporary road and guard-rail planes around it through the
 * engine. GetTrackPositionMatrix turns a segment number and fraction into a frame and road widths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

using Calvovio.EvDebug;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvPhysics;

using EvSharedStruct;
using Henge3D.Physics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Calvovio.EvTracks
{
    public partial class EvTrackLine : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        /// <summary>
        /// Sample density: a control-point span of length L yields (int)(40 * L / 100) samples,
        /// with a minimum of one. A 250-unit span gives 100 samples, and a 2-unit span gives 0,
        /// which is raised to 1.
        /// </summary>
        private const int NUMBER_OF_ITERATIONS_PER_100_METERS = 40;
        private static readonly int COLLISION_PLANES_COUNT = 20;   // beurk
        /// <summary>
        /// Collision spans are INDEX_SHIFT samples long and step by INDEX_SHIFT through a window
        /// sized from COLLISION_PLANES_COUNT. With 20 and 5, the offsets are -5, 0, 5, 10 and 15,
        /// giving five road spans, each with two rails.
        /// </summary>
        private static readonly int INDEX_SHIFT = 5;

        /// <summary>
        /// Unit loop profile used by CreateLooping: Y runs along the local up and Z along the
        /// travel tangent. The nine points lie on a circle of diameter 1 centred at (0, 0.5, 0),
        /// starting and ending at the origin so the loop rejoins the straight line it is laid over.
        /// </summary>
        private static readonly Vector3[] LOOPING_POINTS = new Vector3[]{
            new Vector3( 0, 0, 0),
            new Vector3( 0, 0.146447f, 0.353553f),
            new Vector3( 0, 0.5f, 0.5f),
            new Vector3( 0, 0.853553f, 0.353553f),
            new Vector3( 0, 1, 0),
            new Vector3( 0, 0.853553f, -0.353553f),
            new Vector3( 0, 0.5f, -0.5f),
            new Vector3( 0, 0.146447f, -0.353553f),
            new Vector3( 0, 0, 0),            
        };

        //------------------
        // track generation
        //------------------
        private const float CURVE_FACTOR = .25f;
        /// <summary>
        /// In InterpolateUpVectors, this is how far the up vector carried to the next vertex is
        /// pulled toward world up or world down. CURVE_FACTOR is the share of the local averaged up
        /// blended in at each vertex, and also the descent threshold.
        /// </summary>
        private const float UP_FACTOR_CORRECTOR = .6f;
        private const float MINIMUM_LANDSCAPE_DISTANCE = 2f;

        /// <summary>
        /// U advances by this factor times the distance between consecutive samples, so 100 units
        /// of road cover 0.5 of the texture.
        /// </summary>
        private const float ROAD_TEXTURES_STRECTH_FACTOR = .005f;

        protected ContentManager m_content_manager;

        protected EvEngine m_engine;

        private string m_file_name;

        private const int MAX_ITERATION_FOR_POSITION_SEARCH = 280;  
        /// <summary>
        /// The search starts this many samples behind the caller's last known segment, so a car
        /// that moved backward is met early in the scan.
        /// </summary>
        private const int BACK_ITERATION_FOR_POSITION_SEARCH = 40;

        /// <summary>
        /// Sampled vertices of the closed track, cleared and rebuilt by Create. After
        /// GenerateUTextureCoordinates, the last entry repeats the first position with the final U.
        /// </summary>
        internal List<EvTrackVertex> m_points_list = new List<EvTrackVertex>();

        /// <summary>
        /// Used twice: as the tolerance on the projection fraction, which is accepted in [-0.1,
        /// 1.1], and as the per-sample easing rate (10%) in AdjustRoadWidths.
        /// </summary>
        const float TEST_SEGMENT_EPSILON = 0.1f;

        private const float COLLISION_RAIL_HEIGHT_FACTOR = 2f;

        /// <summary>
        /// Rails extend outward by 60 * road width / 256 from the road edge. A width of 4 gives 240
        /// / 256 = 0.9375.
        /// </summary>
        private const float SLOPE_COEFFICIENT = 256;

        /// <summary>
        /// Stored in the track data and applied to every guard-rail plane by CreateCollisionPlanes.
        /// </summary>
        public float GuardRailFriction
        {
            get
            {
                return m_track_data.m_guard_rails_friction;
            }

            set
            {
                m_track_data.m_guard_rails_friction = value;
            }
        }

        public float GuardRailRestitution
        {
            get
            {
                return m_track_data.m_guard_rails_resitution;
            }

            set
            {
                m_track_data.m_guard_rails_resitution = value;
            }
        }

        /// <summary>
        /// Only stores its arguments; the track is built later in LoadContent. No landscape is
        /// available on that path, so the ground-clearance correction is skipped.
        /// </summary>
        public EvTrackLine( string a_file_name, EvEngine an_engine, ContentManager a_content_manager)
            : base(an_engine.Game)
        {
            m_file_name = a_file_name;
            m_engine = an_engine;
            m_content_manager = a_content_manager;
        }

        /// <summary>
        /// Builds the track at once from already-loaded data and a landscape. m_engine and
        /// m_content_manager are left unset here.
        /// </summary>
        public EvTrackLine( EvTrackData a_track_data, EvTrackLandscape a_landscape)
            : base(null)
        {
            m_track_data = a_track_data;
            Create(GetTrackPointArray(a_track_data), m_track_data.m_track_width, m_track_data.m_road_objects, m_track_data.m_background_objects, a_landscape);       
        }

        protected override  void LoadContent()
        {
            // The loaded data replaces the default m_track_data, so Create and all width and
            // smoothing settings read from the file's data.
            m_track_data = m_content_manager.Load<EvTrackData>(Path.Combine(EvDirectories.ContentTrackDirectory,m_file_name));

            Create(GetTrackPointArray(m_track_data), m_track_data.m_track_width, m_track_data.m_road_objects, m_track_data.m_background_objects, null);

            base.LoadContent();
        }

        /// <summary>
        /// Starts as an empty EvTrackData so the property accessors have an object before
        /// LoadContent assigns the loaded one.
        /// </summary>
        protected EvTrackData m_track_data = new EvTrackData();

        /// <summary>
        /// The order is required: loops must exist before sampling, and frames need sampled
        /// positions. AdjustRoadWidths must run before GenerateUTextureCoordinates appends the
        /// duplicate closing vertex, so that vertex copies point 0's width.
        /// </summary>
        private void Create(Vector3[] an_input_points_array, List<EvTrackData.TrackWidth> a_track_width_list , List<EvTrackData.RoadObject> a_track_object_list , List<EvTrackData.BackGroundObject> a_background_object_list, EvTrackLandscape a_landscape)
        {
            ClearTrack();

            Vector3[] l_points_array = CreateLooping(an_input_points_array);

            GeneratePointsTrack(l_points_array);

            GenerateVectors(a_landscape);
            
            AdjustRoadWidths(a_track_width_list, m_track_data.m_default_road_width);

            GenerateUTextureCoordinates();
        }

        /// <summary>
        /// Assigns cumulative arc length as U. For samples 10 units apart, U runs 0, 0.05, 0.1 and
        /// so on.
        /// </summary>
        void GenerateUTextureCoordinates()
        {
            float curr_length = 0;
 
            for (int i = 0; i < m_points_list.Count; i++ )
            {
                m_points_list[i].m_uv.X = curr_length;
                // The modulo wraps the last sample to the first, so the closing span also adds to
                // the running length.
                curr_length += ROAD_TEXTURES_STRECTH_FACTOR * (m_points_list[(i + 1) % m_points_list.Count].m_position - m_points_list[(i) % m_points_list.Count].m_position).Length();            
            }

            // Closes the strip with a copy of vertex 0 carrying the total length as U, so the
            // texture continues across the seam instead of jumping back to 0.
            m_points_list.Add( new EvTrackVertex( m_points_list[0].m_position, m_points_list[0].m_right, m_points_list[0].m_up, m_points_list[0].m_direction,new Vector2(curr_length,0), m_points_list[0].m_road_width));
        }

        /// <summary>
        /// Fills m_direction, then the up and right vectors through InterpolateUpVectors and
        /// SmoothVector, which must run in that order.
        /// </summary>
        void GenerateVectors(EvTrackLandscape a_landscape)
        {
            List<Vector3> pre_up_vectors = new List<Vector3>();
            Vector3 default_up_vect = new Vector3(0, 1, 0);

            Vector3 old_up_vect = default_up_vect;

            // generate direction vector and pre-up vector
            for (int i = 0; i < m_points_list.Count; ++i)
            {
                // Central difference between the previous and next samples, wrapping at both ends
                // of the closed list.
                Vector3 direction = (m_points_list[(i + 1) % m_points_list.Count].m_position - m_points_list[(i - 1) < 0 ? m_points_list.Count - 1 : (i - 1)].m_position);
                direction.Normalize();

                Vector3 pos = (m_points_list[(i + 1) % m_points_list.Count].m_position + m_points_list[(i - 1) < 0 ? m_points_list.Count - 1 : (i - 1)].m_position) / 2;
                // Points from the vertex toward the midpoint of its neighbours, which is the inner
                // side of a bend. On a straight run the length is near zero, so the previous
                // vector is reused instead.
                Vector3 pre_up = pos - m_points_list[i].m_position;
                if (pre_up.Length() < 0.0001f)
                {
                    pre_up = old_up_vect;
                }
                pre_up.Normalize();

                pre_up_vectors.Add(pre_up);
                m_points_list[i].m_direction = direction;

                old_up_vect = pre_up;
            }
            // Seeds entry 0 from its neighbours across the seam, the last entry and entry 1, since
            // entry 0 had no previous vector to fall back on.
            pre_up_vectors[0] = pre_up_vectors[pre_up_vectors.Count -1] + pre_up_vectors[1];
            pre_up_vectors[0].Normalize();

            InterpolateUpVectors(a_landscape, pre_up_vectors, default_up_vect);

            SmoothVector(pre_up_vectors);
        }

        /// <summary>
        /// Box-averages the up vectors produced by InterpolateUpVectors over ±m_smooth_values_count
        /// samples, then recomputes right from each smoothed up and the direction.
        /// </summary>
        private void SmoothVector(List<Vector3> pre_up_vectors)
        {
            // smoothing
            for (int i = 0; i < m_points_list.Count; ++i)
            {
                // The list is overwritten with the interpolated ups, so the pre-up values from
                // GenerateVectors no longer take part.
                pre_up_vectors[i] = m_points_list[i].m_up;

            }

            for (int i = 0; i < m_points_list.Count; ++i)
            {
                Vector3 final = Vector3.Zero;

                for (int j = -m_track_data.m_smooth_values_count; j <= m_track_data.m_smooth_values_count; j++)
                {
                    // Adding Count before the modulo keeps the index non-negative for window
                    // half-widths up to Count. The SmoothValues setter clamps the half-width to
                    // Count - 1.
                    final += pre_up_vectors[(i + m_points_list.Count + j) % m_points_list.Count];
                }
                final.Normalize();

                m_points_list[i].m_up = final;

                Vector3 direction = m_points_list[i].m_direction;
                m_points_list[i].m_right = Vector3.Cross(final, direction);

            }
        }

        public override void Initialize()
        {
  
            base.Initialize();
        }

        /// <summary>
        /// Walks the track carrying an up vector from vertex to vertex. Each vertex blends the
        /// carry with a local average of pre-up vectors, then a corrected carry is passed on. The
        /// result is made orthogonal to the direction and stored as m_up and m_right.
        /// </summary>
        private void InterpolateUpVectors(EvTrackLandscape a_landscape, List<Vector3> pre_up_vectors, Vector3 default_up_vect)
        {
            // The initial carry is mostly world up, with 22.5% of the first pre-up.
            Vector3 interpolated_value = Vector3.Lerp(default_up_vect, pre_up_vectors[0], 0.22500001f);
            Vector3 old_interpolated_value = interpolated_value;

            Vector3 adjusted_up_vector = Vector3.Zero;

            for(int i = 0; i < m_points_list.Count; ++i)
            {
                Vector3 direction = m_points_list[i].m_direction;

                Vector3 final = Vector3.Zero;

                // Half the smooth count, using integer division: a count of 5 averages offsets -2
                // through 2.
                for(int j = -m_track_data.m_smooth_values_count / 2; j <= m_track_data.m_smooth_values_count / 2; j++)
                {
                    final += pre_up_vectors[(i + m_points_list.Count + j) % m_points_list.Count];
                }
                final.Normalize();

                // These flags are taken from the raw average and the previous vertex's result,
                // before this vertex's blend.
                bool is_slight_descent = (final).Y < -CURVE_FACTOR && old_interpolated_value.Y < -0.05f;
                bool is_sup_case = direction.Y > .75f;
                bool is_inf_case = direction.Y < -.75f;

                // Keeps 75% of the carry. For example, a carry of (0,1,0) and an average of
                // (1,0,0) give (0.25,0.75,0), which normalizes to about (0.316,0.949,0).
                final = Vector3.Lerp(interpolated_value, final, CURVE_FACTOR);
                final.Normalize();

                old_interpolated_value = final;

                // A steep climb (direction Y > 0.75) or a slight descent pulls the next carry 60%
                // toward world down. A steep drop or any other case pulls it toward world up.
                if(is_sup_case)
                {
                    interpolated_value = Vector3.Lerp(final, -default_up_vect, UP_FACTOR_CORRECTOR);
                }
                else
                {
                    if(is_inf_case)
                    {
                        interpolated_value = Vector3.Lerp(final, default_up_vect, UP_FACTOR_CORRECTOR);
                    }
                    else 
                    {
                        if(is_slight_descent)
                        {
                            interpolated_value = Vector3.Lerp(final, -default_up_vect, UP_FACTOR_CORRECTOR);
                        }
                        else
                        {
                            interpolated_value = Vector3.Lerp(final, default_up_vect, UP_FACTOR_CORRECTOR);
                        }
                    }
                }

                if (a_landscape != null)
                {
                    float map_height = a_landscape.GetMapHeight(m_points_list[i].m_position.X, m_points_list[i].m_position.Z);
                    // Where the vertex is less than 8 units above the landscape height, the carry
                    // is pushed toward world up with factor 1.05, slightly beyond it.
                    if (m_points_list[i].m_position.Y - map_height < 8f)
                    {
                        interpolated_value = Vector3.Lerp(final, default_up_vect, 1.0500001f);
                    }
                }

                // Right comes from the blended up crossed with the direction. Up is then rebuilt
                // as direction crossed with right, which makes it perpendicular to the travel
                // direction.
                Vector3 right = Vector3.Cross(final, direction);
                right.Normalize();
                m_points_list[i].m_right = right;

                final = Vector3.Cross(direction, right);
                final.Normalize();
                m_points_list[i].m_up = final;
            }
        }

        /// <summary>
        /// Appends Catmull-Rom samples for every span between consecutive control points, wrapping
        /// the neighbour indices so the track closes on itself.
        /// </summary>
        private void GeneratePointsTrack(Vector3[] an_input_points_array)
        {
            for (int index = 0; index < an_input_points_array.Length; index++)
            {
                Vector3 point_zero = an_input_points_array[((index - 1) < 0) ? (an_input_points_array.Length - 1) : (index - 1)];
                Vector3 point_one = an_input_points_array[index];
                Vector3 point_two = an_input_points_array[(index + 1) % an_input_points_array.Length];
                Vector3 point_three = an_input_points_array[(index + 2) % an_input_points_array.Length];


                float length = Vector3.Distance(point_one, point_two);

                // For example, a span 75 units long gives (int)(40 * 0.75) = 30 samples.
                int number_of_iterations = (int)(NUMBER_OF_ITERATIONS_PER_100_METERS * (length / 100.0f));
                if (number_of_iterations <= 0) number_of_iterations = 1;
                for (int i = 0; i < number_of_iterations; ++i)
                {
                    // t runs from 0 to (n-1)/n, so point_two is not emitted here; it becomes the
                    // first sample of the next span.
                    EvTrackVertex check_radius = new EvTrackVertex(Vector3.CatmullRom(point_zero, point_one, point_two, point_three, ((float)i / (float)number_of_iterations)));
                    m_points_list.Add(check_radius);
                }
            }
 
        }

        /// <summary>
        /// Returns a copy of the control points with a vertical loop inserted at each steep
        /// rise-and-return. Each insertion adds seven points, and the scan skips past the new
        /// points.
        /// </summary>
        private static Vector3[] CreateLooping(Vector3[] an_input_points_array)
        {
            Vector3[] clone_input_point_array = new Vector3[an_input_points_array.Length];
            an_input_points_array.CopyTo(clone_input_point_array, 0);

            // The bound is read from the reassigned array, so it grows with each insertion. Arrays
            // shorter than 5 points are returned unchanged.
            for (int i = 1; i < an_input_points_array.Length - 3; ++i)
            {
                Vector3 difference = an_input_points_array[i + 1] - an_input_points_array[i];
                float vertical_distance = (float) Math.Sqrt( (double) (difference.X * difference.X + difference.Z * difference.Z));
                float height_difference = Math.Abs(difference.Y);

                Vector3 next_difference = an_input_points_array[i + 2] - an_input_points_array[i + 1];

                // The segment must rise or fall by more than twice its horizontal length, and the
                // next segment must cancel at least half of it. For example, a difference of
                // (1,10,0) followed by a Y change of -9: 5 > 1 and |1| < 5, so a loop is inserted.
                if ((height_difference / 2 > vertical_distance) && (Math.Abs(difference.Y + next_difference.Y) < (height_difference / 2)))
                {
                    Vector3 tangeant = an_input_points_array[i] - an_input_points_array[i - 1];
                    tangeant.Normalize();
                    Vector3 up = Vector3.Up;
                    Vector3 right = Vector3.Cross(tangeant, up);

                    // The rows are right, up and tangent, so Vector3.Transform maps (x,y,z) to
                    // x*right + y*up + z*tangent, orienting the loop along the incoming direction.
                    Matrix rot_matrix = new Matrix(right.X, right.Y, right.Z, 0
                                                , up.X, up.Y, up.Z, 0
                                                , tangeant.X, tangeant.Y, tangeant.Z, 0
                                                , 0, 0, 0, 1);

                    Vector3 begin_point = an_input_points_array[i];
                    Vector3 end_point = an_input_points_array[i + 2];

                    // make room for 7 added elements
                    //
                    Vector3[] temp_input_point_array = (Vector3[])an_input_points_array.Clone();

                    // Entries before i keep their index; entry i and later move up by 7, so the
                    // original i+2 now sits at i+9.
                    an_input_points_array = new Vector3[an_input_points_array.Length + 7];

                    for (int j = 0; j < temp_input_point_array.Length; ++j)
                    {
                        if (j < i)
                        {
                            an_input_points_array[j] = temp_input_point_array[j];
                        }
                        else
                        {
                            an_input_points_array[j + 7] = temp_input_point_array[j];
                        }
                    }

                    // adding 7 new elements
                    //
                    for (int j = 0; j < LOOPING_POINTS.Length; ++j)
                    {

                        float factor = (float)j / (float)(LOOPING_POINTS.Length - 1);
                        // The loop is drawn over the straight line from begin_point to end_point
                        // and scaled by height_difference. j = 0 gives begin_point and j = 8 gives
                        // end_point, overwriting the shifted copies of the original i and i+1.
                        an_input_points_array[i + j] = begin_point * (1-factor) + end_point * (factor) + height_difference * Vector3.Transform(LOOPING_POINTS[j], rot_matrix);
                    }

                    // Soften arrivée sur la point suivant
                    //
                    Vector3 ending_vector = an_input_points_array[i + 10] - an_input_points_array[i + 8];

                    // Slot i+9 still duplicates end_point. It is moved either height_difference
                    // along the way to the following point, when that point is more than 2 *
                    // height_difference away, or to the midpoint.
                    if (ending_vector.Length() > height_difference * 2)
                    {
                        ending_vector.Normalize();
                        ending_vector *= height_difference;
                        an_input_points_array[i + 9] = an_input_points_array[i + 8] + ending_vector ;
                    }
                    else
                    {
                        an_input_points_array[i + 9] = (an_input_points_array[i + 8] + an_input_points_array[i + 10]) / 2;
                    }

                    // Together with the loop's ++i, this resumes scanning 11 entries later, after
                    // the inserted loop and its softened exit.
                    i+=10;
                }

            }

            return an_input_points_array;
        }

        [Conditional("DEBUG")]

        private void AddOptions()
        {
            
        }

        /// <summary>
        /// Gives each sample a road width that eases toward targets set by nearby width markers.
        /// The result is blended back to sample 0's width over the last six samples and clamped to
        /// [0.05, 8].
        /// </summary>
        private void AdjustRoadWidths(List<EvTrackData.TrackWidth> a_track_width, float a_default_road_width)
        {
            float l_current_road_width = a_default_road_width;
            float l_target_road_width = l_current_road_width;

            const int looping_hardestness = 5;// in Meters
            // l_current_road_width contient la valeur de la track au point considéré en metres
            for (int i = 0; i < m_points_list.Count; i++)
            {
                Vector3 pos = m_points_list[i].m_position;
                float distance;
                float ratio;
                //parcours de l'ensemble des distortions elles peuvent ecraser les valeurs precedentes
                foreach (EvTrackData.TrackWidth tw in a_track_width)
                {
                    distance = Vector3.Distance(tw.m_position, pos);
                    // Markers within 5 units move the target by 1 - distance/5. At distance 1 that
                    // is 0.8, so the target becomes 0.2 * target + 0.8 * marker width. The target
                    // is not reset between samples and persists after a marker is passed.
                    if (distance < looping_hardestness)
                    {
                        ratio = 1 - (distance / looping_hardestness);
                        l_target_road_width = (1.0f - ratio) * l_target_road_width + ratio * tw.m_width;
                    }
                }

                // The current width moves 10% of the way toward the target per sample, so a width
                // change spreads over many samples.
                l_current_road_width = l_current_road_width * (1.0f - TEST_SEGMENT_EPSILON) + TEST_SEGMENT_EPSILON * l_target_road_width;
            
                // Covers the last six samples. The blend weight toward sample 0's width is 0.175
                // for the fourth- to sixth-last samples, then 0.25, 0.5 and 0.75 toward the end,
                // so the seam meets the width already stored at index 0.
                if(i > m_points_list.Count - 7)
                {
                    const float first_factor = 6/8f;
                    const float second_factor = 4/8f;
                    const float third_factor = 2/8f;
                    const float fourth_factor = .175f;

                    float ratio_looping = (i == m_points_list.Count -1) ? first_factor : (i == m_points_list.Count -2) ? second_factor : (i == m_points_list.Count -3) ? third_factor : fourth_factor; 
                
                    l_current_road_width = (ratio_looping) * (m_points_list[0].m_road_width) + (1- ratio_looping) * l_current_road_width;
                }

                if (l_current_road_width < 0.05f) l_current_road_width = 0.05f;
                if (l_current_road_width > 8.0f) l_current_road_width = 8.0f;
                m_points_list[i].m_road_width = l_current_road_width;
            }
        }

        private void ClearTrack()
        {
            m_points_list.Clear();
        }

        /// <summary>
        /// Signed distance along the normal: positive on the side the normal points to, and exact
        /// only for a unit-length normal.
        /// </summary>
        public static float DistanceToPlane(ref Vector3 a_point,ref Vector3 a_plane_position , ref Vector3 a_plane_normal)
        {
            Vector3 difference = a_point - a_plane_position;
            float distance2 = Vector3.Dot(a_plane_normal, difference);

            return distance2;
        }
        /// <summary>
        /// Scans samples from BACK_ITERATION_FOR_POSITION_SEARCH behind the given segment until the
        /// car is over one of them. On success, writes that sample into a_track_segment_number and
        /// spawns temporary road and rail planes around it. Returns false after about one full lap
        /// without a hit.
        /// </summary>
        public bool GetCarTrackPositionOnSpline(Vector3 a_car_pos, ref int a_track_segment_number,ref float a_track_segment_percent,Vector3 a_car_forward_vector, EvRigidBody a_body)
        {
            bool result = false;

            int max_iterator = MAX_ITERATION_FOR_POSITION_SEARCH;  // pour configurer la valeur

            int tmp_track_segment_number = a_track_segment_number - BACK_ITERATION_FOR_POSITION_SEARCH;

            float l_percent = 0;

            max_iterator = m_points_list.Count;
            if (tmp_track_segment_number < 0)
            {
                // A start before index 0 wraps to the end of the list; for example, segment 10
                // with Count 500 starts at 470.
                tmp_track_segment_number = m_points_list.Count + tmp_track_segment_number;
            }

            do
            {
                // The tested stretch runs from sample s-1 to s+3, four samples long, so
                // consecutive candidates overlap.
                EvTrackVertex current_point = m_points_list[((tmp_track_segment_number - 1) >= 0) ? (tmp_track_segment_number - 1) : (m_points_list.Count - 1)];
                EvTrackVertex next_point = m_points_list[(tmp_track_segment_number + 3) % m_points_list.Count];

                Vector3 point_on_this_segment;

                l_percent = EvBasicPrimitiveTestsHelper.ProjectPointOnSegment(a_car_pos, current_point.m_position, next_point.m_position, out point_on_this_segment);
                // Accepts fractions slightly before or after the stretch, so a car at a joint is
                // not missed by both neighbours.
                if (l_percent >= -TEST_SEGMENT_EPSILON && l_percent <= 1 + TEST_SEGMENT_EPSILON)
                {
                    Vector3 down_vector = (m_points_list[tmp_track_segment_number].m_up * -1);

                    float collision_radius = 0f;
                    if(a_body!= null)
                    {
                        collision_radius = a_body.Radius;
                    }
                    // The quad is widened sideways on both sides by the body's radius, so a car
                    // partly past the edge still counts as on the road.
                    if (EvBasicPrimitiveTestsHelper.IsItemAboveQuadrilateral(a_car_pos,
                          current_point.LeftTangentVertex.pos - current_point.m_right * (collision_radius),
                          next_point.LeftTangentVertex.pos - current_point.m_right * (collision_radius) ,
                          next_point.RightTangentVertex.pos + current_point.m_right * (collision_radius),
                          current_point.RightTangentVertex.pos + current_point.m_right * (collision_radius)))
                    {
                        result = true;
                        a_track_segment_number = tmp_track_segment_number;

                        int first_index = -(COLLISION_PLANES_COUNT / 4);
                        int second_index = COLLISION_PLANES_COUNT;

                        if (Math.Acos(Vector3.Dot(a_car_forward_vector, current_point.m_direction)) < 0)
                        {
                            first_index = -COLLISION_PLANES_COUNT;
                            second_index = (COLLISION_PLANES_COUNT / 4);
                        }
                        if (a_body != null)
                        {
                            // Aligns the body's constraint reference with the track's up vector at
                            // the found sample.
                            a_body.SetVectorConstraintReferentiel(current_point.m_up);
                        }


                        for (int index = first_index; index < second_index; index += INDEX_SHIFT)
                        {
                            int index_point = tmp_track_segment_number + index - 1;
                            // A negative start is set to the last sample rather than wrapped by
                            // its offset.
                            if (index_point < 0) index_point = m_points_list.Count - 1;
                            current_point = m_points_list[index_point % m_points_list.Count];
                            next_point = m_points_list[(index_point + INDEX_SHIFT) % m_points_list.Count];
     
                            CreateCollisionPlanes(current_point, next_point , a_body);
                            // Road plane spanning the four tangent-edge corners of the span, with
                            // fixed friction and restitution of 0.5 and the ROAD_ID collision ID.
                            EvCollisionPlane l_plane = m_engine.AddTemporaryPhysicPlane(next_point.RightTangentVertex.pos, current_point.RightTangentVertex.pos, current_point.LeftTangentVertex.pos, next_point.LeftTangentVertex.pos, a_body);
                            l_plane.Friction = .5f;
                            l_plane.Restitution = .5f;
                            l_plane.CollisionID =EvCollisionPrimitive.CollisionPrimitiveID.ROAD_ID ;

                        }
                    }

                }


                tmp_track_segment_number++;
                if (tmp_track_segment_number < 0)
                    tmp_track_segment_number = m_points_list.Count - 1;
                if (tmp_track_segment_number >= m_points_list.Count)
                    tmp_track_segment_number = 0;
                // max_iterator starts at Count and the test runs after each candidate, so up to
                // Count + 2 candidates are tried before giving up.
                if(max_iterator-- < 0)
                {
                    return false;
                }

            } while (!result);

            return result;
        }

        [Conditional("DEBUG")]
        private static void DebugDrawMaxIterationStatus()
        {
            // Conditional("DEBUG") removes calls to this method outside DEBUG builds. When called,
            // it prints only if the named debug option is on.
            if (EvDebugOptions.GetOption("Track.ShowCarTrackStatus"))
            {
                EvDebugText.Print("MAX ITERATION");
            }
        }

        [Conditional("DEBUG")]
        private static void DebugDrawOnTrackStatus(bool is_car_in_that_segment)
        {
            if (EvDebugOptions.GetOption("Track.ShowCarTrackStatus"))
            {
                if (is_car_in_that_segment)
                {
                    EvDebugText.Print("ON TRACK");
                }
            }
        }

        [Conditional("DEBUG")]
        private static void DebugShowTrackCollisionPlanes(EvTrackVertex current_point, EvTrackVertex next_point)
        {
            if (EvDebugOptions.GetOption("Track.ShowCollisionPlanes"))
            {
            }
        }

        /// <summary>
        /// Adds two temporary guard-rail planes for a span, one on each road edge. Each rises 5
        /// units along the edge's up vector and leans outward by 60 * width / 256 along the right
        /// vector. The right-side plane uses current_point's width for both outer corners.
        /// </summary>
        private void CreateCollisionPlanes(EvTrackVertex current_point, EvTrackVertex next_point , EvPhysics.EvRigidBody a_body)
        {
            EvPhysics.EvCollisionPlane l_plane = m_engine.AddTemporaryPhysicPlane(next_point.LeftTrackVertexPosition, current_point.LeftTrackVertexPosition,
                                                       current_point.LeftTrackVertexPosition - 
                                                           60 * current_point.m_road_width * current_point.m_right / SLOPE_COEFFICIENT
                                                               + current_point.LeftTrackVertexUp * 2.5f * 2, 
                                                       next_point.LeftTrackVertexPosition -
                                                           60 * next_point.m_road_width * next_point.m_right / SLOPE_COEFFICIENT
                                                               + next_point.LeftTrackVertexUp * 2.5f * 2 ,a_body);
            l_plane.Restitution = GuardRailRestitution;
            l_plane.Friction = GuardRailFriction;
            l_plane.CollisionID = EvCollisionPrimitive.CollisionPrimitiveID.GUARD_RAILS_ID ;

            l_plane = m_engine.AddTemporaryPhysicPlane(next_point.RightTrackVertexPosition,
                                                       next_point.RightTrackVertexPosition +
                                                           60 * current_point.m_road_width * current_point.m_right / SLOPE_COEFFICIENT
                                                               + next_point.RightTrackVertexUp * 2.5f * 2 , 
                                                       current_point.RightTrackVertexPosition + 
                                                           60 * current_point.m_road_width * current_point.m_right / SLOPE_COEFFICIENT
                                                               + current_point.RightTrackVertexUp * 2.5f * 2 , 
                                                       current_point.RightTrackVertexPosition,a_body);
            l_plane.Restitution = GuardRailRestitution;
            l_plane.Friction = GuardRailFriction;
            l_plane.CollisionID = EvCollisionPrimitive.CollisionPrimitiveID.GUARD_RAILS_ID ;
        }

        /// <summary>
        /// Returns the component-wise absolute value of the vector.
        /// </summary>
        private static Vector3 CheckAndAjustVectorPositivity(Vector3 half_size)
        {
            if(half_size.X < 0)
            {
                half_size.X = -half_size.X;
            }
            if(half_size.Y < 0)
            {
                half_size.Y = -half_size.Y;
            }

            if(half_size.Z < 0)
            {
                half_size.Z = -half_size.Z;
            }
            return half_size;
        }

        [Conditional("DEBUG")]
        private static void DebugDrawGuardRailBoxes(EvTrackVertex current_point, EvTrackVertex next_point, Vector3 box_center, Vector3 half_size, Quaternion quat)
        {
        }

        /// <summary>
        /// Same above-quad test as the position search, but over an explicit pair of samples and
        /// without widening by a body radius.
        /// </summary>
        private bool TestPlane(Vector3 a_car_pos, int first_num, int second_num , ref Vector3 a_down_vector)
        {
            EvTrackVertex current_point = m_points_list[first_num];
            EvTrackVertex next_point = m_points_list[second_num];

            return EvBasicPrimitiveTestsHelper.IsItemAboveQuadrilateral(a_car_pos, current_point.LeftTangentVertex.pos, next_point.LeftTangentVertex.pos, next_point.RightTangentVertex.pos, current_point.RightTangentVertex.pos);
        }

        /// <summary>
        /// The index is used as given, without wrapping.
        /// </summary>
        public EvTrackVertex GetTrackPoint(int a_segment_number)
        {
            return m_points_list[a_segment_number];
        }
        /// <summary>
        /// Interpolates a frame and road widths at a fraction of a sample span, using Catmull-Rom
        /// on positions and on each frame vector. The fraction is clamped to [0,1] first.
        /// </summary>
        public void GetTrackPositionMatrix(int a_track_segment_number, float a_track_segment_percent,out float a_road_width, out float a_next_road_width, out Matrix a_track_matrix)
        {
            if (a_track_segment_percent < 0) a_track_segment_percent = 0;
            if (a_track_segment_percent > 1) a_track_segment_percent = 1;

            float l_percent = a_track_segment_percent;

            // Segment numbers of Count or more wrap back to the start of the list.
            int internal_segment = a_track_segment_number % m_points_list.Count;

            EvTrackVertex p0 = m_points_list[((internal_segment - 1) < 0) ? (m_points_list.Count - 1) : (internal_segment - 1)];
            EvTrackVertex p1 = m_points_list[internal_segment];
            EvTrackVertex p2 = m_points_list[(internal_segment + 1) % m_points_list.Count];
            EvTrackVertex p3 = m_points_list[(internal_segment + 2) % m_points_list.Count];

            Vector3 l_position = Vector3.CatmullRom(p0.m_position, p1.m_position, p2.m_position, p3.m_position, l_percent);
            Vector3 l_direction = Vector3.CatmullRom(p0.m_direction,p1.m_direction,p2.m_direction,p3.m_direction, l_percent);
            Vector3 l_right = Vector3.CatmullRom(p0.m_right, p1.m_right, p2.m_right, p3.m_right, l_percent);
            // The direction, right and up vectors are interpolated component-wise and stored in
            // the matrix as they come out.
            Vector3 l_up = Vector3.CatmullRom(p0.m_up, p1.m_up, p2.m_up, p3.m_up, l_percent);

            a_track_matrix = Matrix.Identity;
            a_track_matrix.Right = l_right;
            a_track_matrix.Up = l_up;
            a_track_matrix.Forward = l_direction;
            a_track_matrix.Translation = l_position;

            // Widths are interpolated linearly and scaled by 60. The next width applies the same
            // fraction one span further on, from p2 to p3.
            a_road_width = MathHelper.Lerp(p1.m_road_width, p2.m_road_width, l_percent) * 60;
            a_next_road_width = MathHelper.Lerp(p2.m_road_width, p3.m_road_width, l_percent) * 60;
        }

        /// <summary>
        /// Extracts the raw control points, in file order, for Create.
        /// </summary>
        internal Vector3[] GetTrackPointArray(EvTrackData a_track_data)
        {
            List<Vector3> l_array = new List<Vector3>();

            foreach (EvTrackData.TrackPoint tp in a_track_data.m_track_points)
            {
                l_array.Add(tp.m_point);
            }

            return l_array.ToArray();
        }


        #region IEvEditable Membres

        public BoundingSphere BoundingSphere
        {
            get
            {
                // A fixed zero-radius sphere at the origin, independent of the track's points.
                return new BoundingSphere(Vector3.Zero, 0);
            }
        }

        public float DefaultRoadWidth
        {
            get
            {
                return m_track_data.m_default_road_width;
            }
            set
            {
                // Clamped to [0.05, 10]. AdjustRoadWidths still caps each sample's width at 8.
                m_track_data.m_default_road_width = MathHelper.Clamp(value, .05f, 10);
            }
        }

        public Matrix World
        {
            get 
            {
                return Matrix.Identity;
            }
        }

        public string Name
        {
            get 
            { 
                return m_file_name; 
            }
        }

        #endregion

        public virtual void Draw(GameTime a_game_time, int a_split_screen_index)
        {
        }

        public void ResetCounters()
        {
        }
        #region TrackGUI Utilities

        private int? m_selected_track_data_point_index;
        private int? m_selected_width_point_index;

        public int PointCount
        {
            get
            {
                // Includes the duplicate closing vertex appended by GenerateUTextureCoordinates.
                return m_points_list.Count;
            }
        }

        public int SmoothValues
        {
            get
            {
                return m_track_data.m_smooth_values_count;
            }
            set
            {
                // Clamped against the current sample count, so the smoothing window never exceeds
                // the track. The new value takes effect on the next Create.
                m_track_data.m_smooth_values_count = (int)MathHelper.Clamp(value, 0, m_points_list.Count - 1);
            }
        }

        #endregion
    }
}
