// Stand-in for the Henge3D physics library (bowling), written from its callers: the segment and
// sphere helpers that the engine's EvCapsule calls, and the TaskManager switch the game sets.
using System;
using Microsoft.Xna.Framework;

namespace Henge3D
{
    /// <summary>
    /// A line segment from P1 to P2.
    /// </summary>
    public struct Segment
    {
        #region Fields

        public Vector3 P1;
        public Vector3 P2;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the segment from a_p1 to a_p2.
        /// </summary>
        public Segment(Vector3 a_p1, Vector3 a_p2)
        {
            P1 = a_p1;
            P2 = a_p2;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Closest point of the segment to a_point; a_scalar is its place along the segment (0 at P1, 1 at P2).
        /// </summary>
        public void ClosestPointTo(ref Vector3 a_point, out float a_scalar, out Vector3 a_closest)
        {
            Vector3 d = P2 - P1;
            float length_sq = d.LengthSquared();
            a_scalar = length_sq > 1e-12f ? MathHelper.Clamp(Vector3.Dot(a_point - P1, d) / length_sq, 0f, 1f) : 0f;
            a_closest = P1 + d * a_scalar;
        }

        /// <summary>
        /// Closest points between two segments: a_s and a_pa on a_a, a_t and a_pb on a_b.
        /// </summary>
        public static void ClosestPoints(ref Segment a_a, ref Segment a_b,
            out float a_s, out Vector3 a_pa, out float a_t, out Vector3 a_pb)
        {
            Vector3 d1 = a_a.P2 - a_a.P1;
            Vector3 d2 = a_b.P2 - a_b.P1;
            Vector3 r = a_a.P1 - a_b.P1;
            float a = d1.LengthSquared();
            float e = d2.LengthSquared();
            float f = Vector3.Dot(d2, r);
            if (a <= 1e-12f && e <= 1e-12f)
            {
                a_s = 0f;
                a_t = 0f;
            }
            else if (a <= 1e-12f)
            {
                a_s = 0f;
                a_t = MathHelper.Clamp(f / e, 0f, 1f);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    a_t = 0f;
                    a_s = MathHelper.Clamp(-c / a, 0f, 1f);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    a_s = denom > 1e-12f ? MathHelper.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    a_t = (b * a_s + f) / e;
                    if (a_t < 0f)
                    {
                        a_t = 0f;
                        a_s = MathHelper.Clamp(-c / a, 0f, 1f);
                    }
                    else if (a_t > 1f)
                    {
                        a_t = 1f;
                        a_s = MathHelper.Clamp((b - c) / a, 0f, 1f);
                    }
                }
            }
            a_pa = a_a.P1 + d1 * a_s;
            a_pb = a_b.P1 + d2 * a_t;
        }

        #endregion
    }

    /// <summary>
    /// A sphere given by its centre and radius.
    /// </summary>
    public struct Sphere
    {
        #region Fields

        public Vector3 Center;
        public float Radius;

        #endregion

        #region Constructors

        public Sphere(Vector3 a_center, float a_radius)
        {
            Center = a_center;
            Radius = a_radius;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// First point where a_segment enters the sphere; a_scalar is its place along the segment
        /// (float.MaxValue and false when the segment misses it).
        /// </summary>
        public bool Intersect(ref Segment a_segment, out float a_scalar, out Vector3 a_point)
        {
            Vector3 d = a_segment.P2 - a_segment.P1;
            Vector3 m = a_segment.P1 - Center;
            float a = d.LengthSquared();
            float b = Vector3.Dot(m, d);
            float c = m.LengthSquared() - Radius * Radius;
            a_scalar = float.MaxValue;
            a_point = Vector3.Zero;
            if (a <= 1e-12f)
            {
                if (c > 0f)
                    return false;
                a_scalar = 0f;
                a_point = a_segment.P1;
                return true;
            }
            float discriminant = b * b - a * c;
            if (discriminant < 0f)
                return false;
            float t = (-b - (float)Math.Sqrt(discriminant)) / a;
            if (t < 0f)
                t = 0f;
            if (t > 1f)
                return false;
            a_scalar = t;
            a_point = a_segment.P1 + d * t;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Threading switch; the stand-in always steps on the calling thread.
    /// </summary>
    public static class TaskManager
    {
        public static bool IsThreadingEnabled { get; set; }
    }
}
