/*
 * Holds one cross-section sample of a road: a centre point, its right, up and direction axes, a
 * texture coordinate and a width. Its properties build edge, quarter, middle and underside
 * vertices from that sample. The half-width along m_right is 60 × m_road_width / 2, so a width of
 * 1 puts the edges 30 units from the centre; the distances hold only when m_right has unit length.
 * Across the top surface the second texture coordinate runs from 0 at the left edge to
 * m_road_width at the right.
 */
using Microsoft.Xna.Framework;
using Calvovio.EvGraphics;

namespace Calvovio.EvTracks 
{
    public class EvTrackVertex 
    {
        #region Public Fields

        /// <summary>
        /// Width bounds in m_road_width's units; at 8.0 each edge sits 240 units from the centre.
        /// </summary>
        internal const float MIN_ROAD_WIDTH = 0.05f;
        internal const float MAX_ROAD_WIDTH = 8.0f;
        internal const float ROAD_THICKNESS = 1.0f;
        internal const float ROAD_TUNNEL_HEIGHT = 7.125f;

        #endregion
        
        #region Private Fields

        internal Vector3 m_position;
        internal Vector3 m_right;
        internal Vector3 m_up;
        internal Vector3 m_direction;
        internal Vector2 m_uv;

        /// <summary>
        /// Scales both the edge offsets and the top texture range, so a width of 2 spans the
        /// texture twice across the road.
        /// </summary>
        internal float m_road_width;
        #endregion

        #region Property
        public EvTangentVertex LeftTangentVertex
        {
            get
            {
                return new EvTangentVertex(m_position - 60.0f * m_road_width * m_right / 2.0f, new Vector2(m_uv.X, 0.0f), m_up, m_right);
            }
        }

        public EvTangentVertex RightTangentVertex
        {
            get
            {
                // The texture coordinate ends at the width, not at 1, so the texture repeats
                // across wide roads.
                return new EvTangentVertex(m_position + 60.0f * m_road_width * m_right / 2.0f,
                       new Vector2(m_uv.X, m_road_width), m_up, m_right);
            
            }
        }

        /// <summary>
        /// A full sample moved to the left edge that keeps the same axes and width, so its own edge
        /// properties would offset again from that point.
        /// </summary>
        public EvTrackVertex LeftTrackVertex
        {
            get
            {
                return new EvTrackVertex(m_position - 60.0f * m_road_width * m_right / 2.0f,
                       m_right, m_up, m_direction, new Vector2(m_uv.X, 0.0f), m_road_width);

            }
        }

        public Vector3 LeftTrackVertexPosition
        {
            get
            {
                return m_position - 60.0f * m_road_width * m_right / 2.0f;
            }
        }

        public Vector3 LeftTrackVertexUp
        {
            get
            {
                return m_up;
            }
        }
        
        public EvTrackVertex RightTrackVertex
        {
            get
            {
                return new EvTrackVertex(m_position + 60.0f * m_road_width * m_right / 2.0f,
                       m_right, m_up, m_direction, new Vector2(m_uv.X, m_road_width), m_road_width);

            }
        }

        public Vector3 RightTrackVertexPosition
        {
            get
            {
                return m_position + 60.0f * m_road_width * m_right/2.0f;
            }
        }

        public Vector3 RightTrackVertexUp
        {
            get
            {
                return m_up;
            }
        }
        
        public EvTangentVertex MiddleTangentVertex
        {
            get
            {
                // Halfway across the top texture range.
                return new EvTangentVertex(m_position, new Vector2(m_uv.X, m_road_width / 2.0f), m_up, m_right);
            }
        }
        
        public EvTangentVertex MiddleLeftTangentVertex
        {
            get
            {
                // Quarter points lie 15 × width from the centre, at a quarter and three quarters
                // of the texture range.
                return new EvTangentVertex(m_position - 60.0f * m_road_width * m_right / 4.0f, 
                       new Vector2(m_uv.X, m_road_width / 4.0f), m_up, m_right);
            }
        }

        public EvTangentVertex MiddleRightTangentVertex
        {
            get
            {
                return new EvTangentVertex(m_position + 60.0f * m_road_width * m_right / 4.0f, 
                       new Vector2(m_uv.X, m_road_width * 3.0f / 4.0f), m_up, m_right);
            }
        }

        public EvTangentVertex BottomLeftSideTangentVertex
        {
            get
            {
                // Underside corners drop by ROAD_THICKNESS × width along -up and pass the negated
                // up and right axes instead of the top ones.
                return new EvTangentVertex(m_position - 60.0f * m_road_width * m_right / 2.0f - m_up * ROAD_THICKNESS * m_road_width, 
                       new Vector2(m_uv.X, 0), -m_up, -m_right);
            }
        }

        public EvTangentVertex BottomRightSideTangentVertex
        {
            get
            {
                // Unlike the top surface, the underside texture coordinate runs from 0 to 1
                // whatever the width.
                return new EvTangentVertex(m_position + 60.0f * m_road_width * m_right / 2.0f - m_up * ROAD_THICKNESS * m_road_width,
                       new Vector2(m_uv.X, 1), -m_up, -m_right);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the axes and the width at zero, so every derived vertex collapses onto this
        /// position.
        /// </summary>
        internal EvTrackVertex(Vector3 a_position) 
        {
            m_position = a_position;
        }

        internal EvTrackVertex(Vector3 a_position, Vector3 a_right, Vector3 an_up, 
                               Vector3 a_dir, Vector2 an_UVs, float a_road_width) 
        {
            m_position = a_position;
            m_right = a_right;
            m_up = an_up;
            m_direction = a_dir;
            m_uv = an_UVs;
            m_road_width = a_road_width;
        }
        #endregion
    }
}
