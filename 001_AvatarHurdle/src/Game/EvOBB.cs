using System;
using Microsoft.Xna.Framework;

namespace AvatarHurdle.Game
{
    /// <summary>
    /// Oriented bounding box: a centre, half extents along its own axes and the rotation of those axes.
    /// </summary>
    class EvOBB
    {
        #region Fields
        /// <summary>
        /// Centre of the box.
        /// </summary>
        public Vector3 Center;
        /// <summary>
        /// Half size of the box along its own X, Y and Z axes.
        /// </summary>
        public Vector3 HalfExtent;
        /// <summary>
        /// Rotation of the box axes.
        /// </summary>
        public Quaternion Rotation;
        #endregion

        #region Members
        /// <summary>
        /// Box of centre a_center and half extents a_half_extent turned by a_rotation.
        /// </summary>
        public EvOBB(Vector3 a_center, Vector3 a_half_extent, Quaternion a_rotation)
        {
            Center = a_center;
            HalfExtent = a_half_extent;
            Rotation = a_rotation;
        }

        /// <summary>
        /// The box turned by a_rotation about the origin, then moved by a_translation.
        /// </summary>
        public EvOBB Transform(Quaternion a_rotation, Vector3 a_translation)
        {
            return new EvOBB(Vector3.Transform(Center, a_rotation) + a_translation, HalfExtent, Quaternion.Concatenate(Rotation, a_rotation));
        }

        /// <summary>
        /// Whether a_sphere lies outside, across or inside the box.
        /// </summary>
        public ContainmentType Contains(ref BoundingSphere a_sphere)
        {
            // The sphere centre in the box's own frame.
            Vector3 l_local = Vector3.Transform(a_sphere.Center - Center, Quaternion.Inverse(Rotation));
            Vector3 l_closest = Vector3.Clamp(l_local, -HalfExtent, HalfExtent);
            float l_distance_squared = Vector3.DistanceSquared(l_local, l_closest);
            if (l_distance_squared > a_sphere.Radius * a_sphere.Radius)
            {
                return ContainmentType.Disjoint;
            }
            Vector3 l_inner = HalfExtent - new Vector3(Math.Abs(l_local.X), Math.Abs(l_local.Y), Math.Abs(l_local.Z));
            if (l_inner.X >= a_sphere.Radius && l_inner.Y >= a_sphere.Radius && l_inner.Z >= a_sphere.Radius)
            {
                return ContainmentType.Contains;
            }
            return ContainmentType.Intersects;
        }
        #endregion
    }
}
