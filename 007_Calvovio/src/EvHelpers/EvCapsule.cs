/*
 * Describes a capsule as the segment P1 to P2 swept by Radius, with overlap and swept collision
 * tests built on Henge3D's Segment and Sphere. The static sphere test compares the squared
 * distance from the sphere centre to the nearest axis point with the squared sum of the radii. The
 * capsule-capsule test shifts this capsule by an offset, and the capsule SweptTest steps that
 * offset along a displacement until the shapes overlap. The sphere SweptTest grows the capsule by
 * the sphere's radius and casts the sphere centre's path with Intersect, which solves a cylinder
 * quadratic and then tests the two end spheres.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;
using Henge3D;


namespace Calvovio.EvHelpers
{
    /// <summary>
    /// Describes a capsule structure.
    /// </summary>
    public struct EvCapsule : IEquatable<EvCapsule>
    {
        /// <summary>
        /// Extremities of the capsule axis; the radius applies along the whole segment, including
        /// the rounded ends.
        /// </summary>
        public Vector3 P1, P2;
        public float Radius;

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="a_first_extremity"> The first extremity of the capsule</param>
        /// <param name="a_second_extremity"> The second extremity of the capsule</param>
        /// <param name="a_radius"> The radius of the capsule</param>
        public EvCapsule(Vector3 a_first_extremity, Vector3 a_second_extremity, float a_radius)
        {
            P1 = a_first_extremity;
            P2 = a_second_extremity;
            Radius = a_radius;
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through IEquatable; all fields are
        /// compared exactly, with no tolerance.
        /// </summary>
        bool IEquatable<EvCapsule>.Equals(EvCapsule other)
        {
            return (P1 == other.P1) &&
                    (P2 == other.P2) &&
                    (Radius == other.Radius);
        }

        /// <summary>
        /// Checks if the capsule intersects a sphere
        /// </summary>
        /// <param name="sphere"> The sphere we want to check the collision with</param>
        /// <param name="a_pt"> The collision return point</param>
        /// <param name="a_normal"> The normal at the collision point</param>
        /// <returns>Collision happened or not</returns>
        public bool Intersects(ref BoundingSphere sphere, out Vector3 a_pt, out Vector3 a_normal)
        {
            // Squared sum of the radii; for example, radii 1 and 2 give 9.
            float lengthSq = (sphere.Radius + Radius);
            lengthSq *= lengthSq;

            Segment seg = new Segment(P1, P2);
            float scalar;
            Vector3 p;
            seg.ClosestPointTo(ref sphere.Center, out scalar, out p);
            Vector3.Subtract(ref sphere.Center, ref p, out a_normal);
            // Overlap holds when the squared gap is less than lengthSq plus 1e-6; a sphere centre
            // exactly 3 from the axis with radii 1 and 2 gives 9 - 9 = 0 and counts as a hit.
            if (a_normal.LengthSquared() - lengthSq >= 1e-06f)
            {
                a_pt = Vector3.Zero;
                a_normal = Vector3.Zero;
                return false;
            }
            // The normal points from the nearest axis point toward the sphere centre.
            a_normal.Normalize();
            Vector3 temp;
            // The returned point is the sphere centre moved against the normal by the sphere radius.
            Vector3.Multiply(ref a_normal, -sphere.Radius, out temp);
            Vector3.Add(ref sphere.Center, ref temp, out a_pt);
            Vector3.Multiply(ref a_normal, Radius, out temp);
            Vector3.Add(ref p, ref temp, out p);
            return true;
        }

        /// <summary>
        /// Tests this capsule, shifted by a_offset, against another capsule; SweptTest calls it
        /// with growing offsets.
        /// </summary>
        private bool Intersects(ref EvCapsule a_capsule, Vector3 a_offset)
        {
            Segment segThis = new Segment();
            Segment segPartB = new Segment(a_capsule.P1, a_capsule.P2);
            Vector3.Add(ref P1, ref a_offset, out segThis.P1);
            Vector3.Add(ref P2, ref a_offset, out segThis.P2);
            Vector3 t, partBpoint, temp, scaled;
            float distance, u;
            float lengthSq = (Radius + a_capsule.Radius);
            lengthSq *= lengthSq;

            // ClosestPoints gives t and partBpoint as the nearest points on the two axes; distance
            // and u are then compared with 0 and 1 as segment parameters.
            Segment.ClosestPoints(ref segThis, ref segPartB, out distance, out t,out u, out partBpoint);
            Vector3.Subtract(ref t, ref partBpoint,out  temp);
            if (temp.LengthSquared() - lengthSq >= 1e-06f)
                return false;

            // When the axes meet, the gap has no direction, so UnitZ is used instead to keep
            // Normalize away from a zero vector.
            if (temp.LengthSquared() < 1e-06f)
                temp = Vector3.UnitZ;

            temp.Normalize();

            Vector3.Multiply(ref temp, -Radius, out scaled);
            Vector3.Add(ref t, ref scaled, out t);
            Vector3.Multiply(ref temp, a_capsule.Radius, out scaled);
            Vector3.Add(ref partBpoint, ref scaled, out partBpoint);

            Vector3.Subtract(ref t, ref a_offset, out t);

            // From here the result is true whichever branch runs; the branches only recompute the
            // contact points for end-of-segment cases.
            if (distance == 0 || distance == 1)
            {
                t = (distance == 0) ? segThis.P2 : segThis.P1;
                segPartB.ClosestPointTo(ref t, out distance, out partBpoint);
            }
            else if (u == 0 || u == 1)
            {
                partBpoint = (u == 0) ? segPartB.P2 : segPartB.P1;
                segThis.ClosestPointTo(ref partBpoint, out u, out t);
            }
            else
            {
                return true;
            }
            float subDistance;
            Vector3.DistanceSquared(ref t, ref partBpoint, out subDistance);
            if (subDistance - lengthSq < 1e-06f)
            {
                Vector3.Multiply(ref temp, -Radius, out scaled);
                Vector3.Add(ref t, ref scaled, out t);
                Vector3.Multiply(ref temp, a_capsule.Radius, out scaled);
                Vector3.Add(ref partBpoint, ref scaled, out partBpoint);
                Vector3.Subtract(ref t, ref a_offset, out t);
            }
            return true;
        }

        public void SweptTest(ref EvCapsule partB, Vector3 delta, out Vector3 offset)
        {
            Vector3 offsetIncrement = Vector3.Zero;
            offset = Vector3.Zero;
            // Step count is about 0.9 per radius of travel, with at least one step. For example, a
            // displacement of length 10 with radius 1 gives 9 steps of 10/9 each. The offset
            // starts at zero, so an overlap that already exists returns a zero offset. Without any
            // hit, the offset ends at the full delta.
            int i = Math.Max(1, (int)((delta.Length() / Radius) * 0.9f));
            Vector3.Divide(ref delta, i,out offsetIncrement);
            while (!Intersects(ref partB, offset) && i-- > 0)
            {
                Vector3.Add(ref offset, ref offsetIncrement, out offset);
            }
        }

        /// <summary>
        /// Checks if this capsule is intersected by a sphere
        /// </summary>
        /// <param name="partA"> The sphere to check the collision with</param>
        /// <param name="delta"> The displacement of the sphere</param>
        /// <param name="pa"> The collision point</param>
        /// <returns>Collision happened or not</returns>
        public bool SweptTest(ref BoundingSphere partA, Vector3 delta, out Vector3 pa)
        {
            // Growing the capsule by the sphere's radius reduces the sphere sweep to the segment
            // traced by the sphere centre against the larger capsule.
            BoundingSphere sphere = partA;
            EvCapsule capsule = this;
            Segment seg = new Segment();
            seg.P1 = sphere.Center;
            Vector3.Add(ref seg.P1, ref delta,out seg.P2);
            EvCapsule bExtend = capsule;
            bExtend.Radius += sphere.Radius;
            Segment segB = new Segment(capsule.P1, capsule.P2);
            float scalar;
            bExtend.Intersect(ref seg, out scalar, out pa);
            // Intersect leaves scalar at float.MaxValue when neither the side nor an end sphere is
            // hit, so this check then fails.
            if (scalar <= 1)
            {
                Vector3 t;
                segB.ClosestPointTo(ref pa,out scalar, out t);
                Vector3 n;
                // n is the unit direction from the nearest axis point to the place where the
                // centre's path meets the grown capsule.
                Vector3.Subtract(ref pa, ref t, out n);
                n.Normalize();
                Vector3.Multiply(ref n, capsule.Radius, out pa);
                Vector3.Add(ref t, ref pa, out t);
                Vector3.Multiply(ref n, -sphere.Radius, out pa);
                Vector3.Add(ref sphere.Center, ref pa, out pa);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds where a segment enters the capsule by solving a quadratic for the cylinder side,
        /// then falls back to the end spheres. Here n is the segment start relative to P1, m is the
        /// segment direction and diff is the axis; nm holds m·m and nn holds n·m. For example, axis
        /// (0,0,0) to (0,0,10) with radius 1 and segment (-5,0,5) to (5,0,5) gives coefA 10000,
        /// coefB -5000, coefC 2400 and discriminant 1000000. That yields t 0.4 and p (-1,0,5).
        /// </summary>
        public bool Intersect(ref Segment segment, out float scalar, out Vector3 p)
        {
            Vector3 diff;
            Vector3.Subtract(ref P2,ref P1,out diff);
            Vector3 n;
            Vector3.Subtract(ref segment.P1, ref P1,out n);
            Vector3 m;
            Vector3.Subtract( ref segment.P2,ref segment.P1,out m) ;
            float nd, md, dd, nn, nm, coefA, k;
            Vector3.Dot(ref n,ref diff, out nd);
            Vector3.Dot(ref m, ref diff, out md);
            Vector3.Dot(ref diff,ref  diff, out dd);
            // When both segment ends lie beyond the same end plane of the axis, the side cannot be
            // hit, so only the end spheres are tested.
            if (!(nd < 0 && nd + md < 0) && !(nd > dd && nd + md > dd))
            {
                Vector3.Dot(ref m,ref  m, out nm);
                Vector3.Dot(ref n, ref m,out  nn);
                coefA = dd * nm - md * md;
                Vector3.Dot(ref n,ref n, out k);
                k -= Radius * Radius;
                float coefC = dd * k - nd * nd;
                // A segment parallel to the capsule axis is left to the endpoint tests
                if (Math.Abs(coefA) >= 1e-06f)
                {
                    float coefB = dd * nn - nd * md, discriminant = coefB * coefB - coefA * coefC;
                    if (discriminant >= 0.0f)
                    {
                        // The smaller root is where the segment first enters the infinite
                        // cylinder.
                        float t = (-coefB - (float)Math.Sqrt(discriminant)) / coefA;
                        float distanceFromEnd = nd + t * md;
                        // The hit must lie on the segment and between the capsule extremities
                        if (t >= 0.0f && t <= 1.0f && distanceFromEnd >= 0.0f && distanceFromEnd <= dd)
                        {
                            scalar = t;
                            Vector3.Multiply(ref m, t, out p);
                            Vector3.Add(ref segment.P1, ref p, out p);

                            return true;
                        }
                    }
                }
            }

            // Intersect the endpoints
            Sphere sph = new Sphere(P1, Radius);
            // Of the two end-sphere hits, the one with the smaller parameter is kept; the result
            // is true only when that parameter lies within [0,1].
            scalar = float.MaxValue;
            p = Vector3.Zero;
            float tempScalar;
            Vector3 tempP;
            if (sph.Intersect(ref segment, out tempScalar, out tempP))
            {
                scalar = tempScalar;
                p = tempP;
            }
            sph.Center = P2;
            if (sph.Intersect(ref segment, out tempScalar, out tempP) && tempScalar < scalar)
            {
                scalar = tempScalar; p = tempP;
            }
            return scalar >= 0f && scalar <= 1f;
           
        }

       /// <summary>
       /// Both extremities are transformed and the radius is copied unchanged, so a scaling matrix
       /// does not change the radius.
       /// </summary>
       public EvCapsule Transform(Matrix transform)
        {
            EvCapsule c = new EvCapsule(P1, P2, Radius);
            
            Vector3.Transform(ref P1,ref transform, out c.P1);
            Vector3.Transform(ref P2,ref  transform, out c.P2);
            return c;
        }
    }
}
