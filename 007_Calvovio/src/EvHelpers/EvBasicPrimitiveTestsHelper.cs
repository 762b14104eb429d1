/*
 * Geometric tests on XNA vectors: projecting a point onto the line through two points, deciding
 * whether a point lies in a triangle, and treating a quad as the two triangles (a,b,c) and
 * (c,d,a). IsItemAboveQuadrilateral casts a ray from the item along the quad's normal and tests
 * the hit point with PointInTriangle. GetRayIntersectionWithOriginPlane hits the y = 0 plane.
 */
using Microsoft.Xna.Framework;

namespace Calvovio.EvHelpers
{
	public class EvBasicPrimitiveTestsHelper
	{
		public static float ProjectPointOnSegment( Vector3 a_point, Vector3 a_segment_start, Vector3 a_segment_end, out Vector3 a_projected_point )
		{

			float t = 0;
			Vector3 segment_vec =  a_segment_end - a_segment_start;
			// t is not clamped: 0 is the start, 1 the end, and values outside [0,1] lie beyond it.
			// Example: start (0,0,0), end (2,0,0), point (1,5,0) gives t = 2/4 = 0.5 and
			// projection (1,0,0).
			t = Vector3.Dot( a_point - a_segment_start, segment_vec ) / Vector3.Dot( segment_vec, segment_vec );
			a_projected_point = a_segment_start + (t * segment_vec );

			return t;
		}

		public static bool PointInTriangle( Vector3 p, Vector3 a, Vector3 b, Vector3 c )
		{
			a -= p;
			b -= p;
			c -= p;

			Vector3 u, v, w;

			u = Vector3.Cross( b, c );
			v = Vector3.Cross( c, a );

			// With p moved to the origin, u and v are normals of triangles pbc and pca; opposite
			// directions mean p is outside. A point on an edge gives zero and passes.
			if ( Vector3.Dot( u, v ) < 0.0f )
			{
				return false;
			}

			w = Vector3.Cross( a, b );

			if ( Vector3.Dot( u, w ) < 0.0f )
			{
				return false;
			}

			return true;
		}

		public static bool IsItemAboveQuadrilateral( Vector3 an_item_pos, Vector3 a, Vector3 b, Vector3 c, Vector3 d )
		{
			Vector3 point_on_plane_normal = Vector3.Cross( c - a, b - a );
			// XNA's Ray.Intersects returns null for planes behind the ray, so only points on the
			// side the normal points from count.
			Ray ray = new Ray( an_item_pos, point_on_plane_normal );

			Plane plane = new Plane( a, b, c );
			float? distance_to_plane = ray.Intersects( plane );

			//if ray interseccts plane
			if ( distance_to_plane != null )
			{
				Vector3 intersection_point = ray.Position + ( ray.Direction * distance_to_plane.Value );
				bool is_point_inside_triangle = PointInTriangle( intersection_point, a, b, c );

				if ( is_point_inside_triangle )
				{
					return true;
				}

				// The point hit on plane (a,b,c) is reused, since both triangles share a plane for
				// a flat quad.
				plane = new Plane( c, d, a );
				distance_to_plane = ray.Intersects( plane );

				if ( distance_to_plane != null && PointInTriangle( intersection_point, c, d, a ) )
				{
					return true;
				}
			}

			return false;
		}

		public static Vector3 GetRayIntersectionWithOriginPlane( Ray a_ray )
		{
			Plane plane = new Plane( Vector3.Up, 0.0f );
			float? distance_to_plane = a_ray.Intersects( plane );

			if ( distance_to_plane != null )
			{
				return a_ray.Position + ( a_ray.Direction * distance_to_plane.Value );
			}

			// Zero also comes back for a parallel ray, the same as a real hit at the origin.
			return Vector3.Zero;
		}

		public static bool IsPointInQuad( Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 a_point )
		{
			if ( PointInTriangle( a_point, a, b, c ) )
			{
				return true;
			}

			if ( PointInTriangle( a_point, c, d, a ) )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The plane is n·x = d. Example: q = (0,5,0), n = Up, d = 2 gives t = 3 and result
		/// (0,2,0).
		/// </summary>
		public static Vector3 ClosestPtPointOnPlane(Vector3 q, Vector3 n, float d)
		{
			// Distance of q from the plane
		    float t = Vector3.Dot( n, q ) - d;
		    
		    // Plane projection
		    return q - t * n;
		}
	}
}
