using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Holds track informations for the editor and the track
    /// </summary>
    public class EvTrackData
    {
        /// <summary>
        /// This class represent a point in 3D space for editor
        /// </summary>
        [System.Serializable]
        public class TrackPoint : IEvEditable
        {
            /// <summary>
            /// Point position
            /// We used content serailizer to avoid vector three explicite read
            /// on main Track structure.
            /// </summary>
            [ContentSerializerAttribute(FlattenContent = true)]
            public Vector3 m_point = Vector3.Zero;

            /// <summary>
            /// Default cst
            /// </summary>
            public TrackPoint()
            {  }

            /// <summary>
            /// Specific cst
            /// </summary>
            /// <param name="a_position"></param>
            public TrackPoint(Vector3 a_position){
                // Replaces the default zero position.
                m_point = a_position;
            }

            /// <summary>
            /// Rotate the object
            /// </summary>
            /// <param name="an_axe"></param>
            /// <param name="mouse_move"></param>
            public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
            {
                // Rotation is not supported for track points; any caller reaching this throws.
                throw new NotImplementedException();
            }

            // Get the track point a a specific name
            public string Name
            {
                // Fixed name shared by every track point, so it cannot tell points apart.
                get { return "TrackPoint"; }
            }

            /// <summary>
            /// Kept out of serialization because the setter throws and the getter is constant.
            /// </summary>
            [ContentSerializerIgnoreAttribute]
            public bool Visible
            {
                get { return true; }
                set { throw new NotImplementedException(); }
            }

            /// <summary>
            /// Rotate on Y axis
            /// </summary>
            public float Yaw
            {
                // Every rotation accessor throws, so editor code must not read or write
                // orientation on a track point.
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Rotate on x axis
            /// </summary>
            public float Pitch
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Rotate on z axis
            /// </summary>
            public float Roll
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// This class represent witdh road
        /// </summary>
        [System.Serializable]
        public class TrackWidth : IEvEditable
        {
            /// <summary>
            /// Position
            /// </summary>
            public Vector3 m_position = new Vector3();
            /// <summary>
            /// Width
            /// </summary>
            public float m_width;

            /// <summary>
            /// Default constructor
            /// </summary>
            public TrackWidth()
            { }

            /// <summary>
            /// Specific cst
            /// </summary>
            /// <param name="a_position"></param>
            /// <param name="a_width"></param>
            public TrackWidth(Vector3 a_position, float a_width)
            {
                // The width is stored as given; nothing clamps it to MIN_ROAD_WIDTH or
                // MAX_ROAD_WIDTH here.
                m_position = a_position;
                m_width = a_width;
            }

            /// <summary>
            /// Rotate an object
            /// </summary>
            /// <param name="an_axe"></param>
            /// <param name="mouse_move"></param>
            public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Fixed name shared by every width handle.
            /// </summary>
            public string Name
            {
                get { return "TrackWidth";  }
            }

            /// <summary>
            /// Rotation accessors throw for width handles just as they do for track points.
            /// </summary>
            public float Yaw
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public float Pitch
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public float Roll
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }
        }
                        
        /// <summary>
        /// Represent a 3D Object on the road
        /// </summary>
        [System.Serializable]
        public class RoadObject
        {
            /// <summary>
            /// Kind of decoration or marker placed along the road.
            /// </summary>
            public enum RoadObjectType
            {
                Tunnel,
                Palms,
                Laterns,
                Reset
            }

            /// <summary>
            /// Type of this object
            /// </summary>
            public RoadObjectType m_object_type;
            /// <summary>
            /// World position of this object
            /// </summary>
             public Vector3 m_position;

            /// <summary>
            /// Default cst
            /// </summary>
             public RoadObject() { }

            /// <summary>
            /// Specialised cst
            /// </summary>
            /// <param name="a_type"></param>
            /// <param name="a_position"></param>
             public RoadObject(RoadObjectType a_type, Vector3 a_position) 
            {
                // Both fields are set together; the default constructor leaves the type as Tunnel
                // and the position at zero.
                this.m_object_type = a_type; this.m_position = a_position;
            }
        }

        /// <summary>
        /// Represent a object in the space
        /// </summary>
        [System.Serializable]
        public class BackGroundObject
        {
            /// <summary>
            /// Name of the model
            /// </summary>
            public String m_model_name;
            /// <summary>
            /// World matrix
            /// </summary>
            public Matrix m_world_matrix;

            /// <summary>
            /// Default cst
            /// </summary>
            public BackGroundObject() { }

            /// <summary>
            /// Specialized cst
            /// </summary>
            /// <param name="a_model_name"></param>
            /// <param name="a_matrix"></param>
            public BackGroundObject(String a_model_name, Matrix a_matrix)
            {
                // Stores the model name and world matrix as given, with no validation.
                this.m_model_name = a_model_name; this.m_world_matrix = a_matrix;
            }
        }

        /// <summary>
        ///  Define a width scaling constant 
        /// </summary>
        public const float ROAD_WIDTH_SCALE = 60;
        /// <summary>
        /// Min size of the road
        /// </summary>
        public const float MIN_ROAD_WIDTH = 0.05f;
        /// <summary>
        /// Max size of the road
        /// </summary>
        public const float MAX_ROAD_WIDTH = 10.0f;

        // Track 
        /// <summary>
        /// Points defining the track
        /// </summary>
        public List<TrackPoint> m_track_points = new List<TrackPoint>();
        /// <summary>
        /// width of the track
        /// </summary>
        public List<TrackWidth> m_track_width = new List<TrackWidth>();
      
        /// <summary>
        /// List of object on the track
        /// </summary>
        [ContentSerializerIgnoreAttribute]
        public List<RoadObject> m_road_objects = new List<RoadObject>();
        /// <summary>
        /// List of bg objects
        /// </summary>
        [ContentSerializerIgnoreAttribute]
        public List<BackGroundObject> m_background_objects = new List<BackGroundObject>();

        /// <summary>
        /// Number of interpolated points
        /// </summary>
        public int m_smooth_values_count = 100; 

        /// <summary>
        /// Define a floatng witdh of the road
        /// </summary>
        public float m_default_road_width = 1;
        /// <summary>
        /// Default friction coefficient constant
        /// </summary>
        public float m_guard_rails_friction = 1;
        /// <summary>
        /// Default restitution coefficient constant
        /// </summary>
        public float m_guard_rails_resitution = 1;

        /// <summary>
        /// Default cst
        /// </summary>
        public EvTrackData()
        {}

        /// <summary>
        /// Specialized cst
        /// </summary>
        /// <param name="a_points"></param>
        public EvTrackData(Vector3[] a_points)
        {
            // Each array position becomes one track point in the same order; an empty array gives
            // an empty track, and a null array throws.
            for (int i = 0; i < a_points.Length; i++)
            {
                TrackPoint pnt = new TrackPoint(a_points[i]);
                this.m_track_points.Add(pnt);
            }
        }

        /// <summary>
        /// Default texture asset paths for road and guard rail rendering; the back road normal
        /// reuses the road texture path.
        /// </summary>
        public String m_road_texture_name = "Track\\Road";
        public String m_road_normal_name = "Track\\RoadNormal";
        public String m_back_road_texture_name = "Track\\RoadBack";
        public String m_back_road_normal_name = "Track\\Road";
        public String m_guard_rail_texture_name = "Track\\Leitplanke";
        public String m_guard_rail_normal_name = "Track\\LeitplankeNormal";
    }
}
