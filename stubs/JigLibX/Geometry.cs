// Stand-in for the JigLibX physics library (penalty kicks), written from its callers: the
// collision primitives, their local transform, and the mass-property request. Each primitive makes
// the Jitter2 shape that does the collision work.
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using JigLibX.Utils;
using Microsoft.Xna.Framework;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace JigLibX.Math
{
    /// <summary>
    /// A position and an orientation.
    /// </summary>
    public struct Transform
    {
        public Vector3 Position;
        public Matrix Orientation;

        public Transform(Vector3 a_position, Matrix a_orientation)
        {
            Position = a_position;
            Orientation = a_orientation;
        }
    }
}

namespace JigLibX.Geometry
{
    /// <summary>
    /// A collision primitive placed in its skin's (body's) local frame.
    /// </summary>
    public abstract class Primitive
    {
        #region Fields

        protected Vector3 m_position;
        protected Matrix m_orientation = Matrix.Identity;

        #endregion

        #region Properties

        public Vector3 Position
        {
            get { return m_position; }
        }

        public Matrix Orientation
        {
            get { return m_orientation; }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Moves the primitive by a_transform (rotation first, then translation).
        /// </summary>
        internal void ApplyTransform(JigLibX.Math.Transform a_transform)
        {
            m_position = Vector3.Transform(m_position, a_transform.Orientation) + a_transform.Position;
            m_orientation = m_orientation * a_transform.Orientation;
        }

        /// <summary>
        /// The Jitter2 shape of this primitive, in the body's frame.
        /// </summary>
        internal abstract RigidBodyShape CreateShape();

        /// <summary>
        /// Volume, centre and inertia per unit of mass about the centre (body axes).
        /// </summary>
        internal abstract void GetVolumeInertia(out float a_volume, out Vector3 a_center, out Matrix a_unit_inertia);

        /// <summary>
        /// a_shape placed at a_center with the primitive's orientation.
        /// </summary>
        protected RigidBodyShape Place(RigidBodyShape a_shape, Vector3 a_center, Matrix a_orientation)
        {
            if (a_center.LengthSquared() < 1e-12f && a_orientation == Matrix.Identity)
                return a_shape;
            return new TransformedShape(a_shape, JitterConvert.ToJVector(a_center), JitterConvert.ToJMatrix(a_orientation));
        }

        /// <summary>
        /// Diagonal inertia a_x, a_y, a_z (primitive axes) turned into body axes by the orientation.
        /// </summary>
        protected Matrix Rotate(float a_x, float a_y, float a_z, Matrix a_orientation)
        {
            Matrix r = a_orientation;
            r.Translation = Vector3.Zero;
            r.M44 = 1f;
            Matrix d = Matrix.CreateScale(a_x, a_y, a_z);
            return Matrix.Transpose(r) * d * r;
        }

        #endregion
    }

    /// <summary>
    /// A sphere.
    /// </summary>
    public class Sphere : Primitive
    {
        public float Radius { get; private set; }

        public Sphere(Vector3 a_position, float a_radius)
        {
            m_position = a_position;
            Radius = a_radius;
        }

        internal override RigidBodyShape CreateShape()
        {
            return Place(new SphereShape(System.Math.Max(Radius, 1e-3f)), m_position, Matrix.Identity);
        }

        internal override void GetVolumeInertia(out float a_volume, out Vector3 a_center, out Matrix a_unit_inertia)
        {
            a_volume = 4f / 3f * MathHelper.Pi * Radius * Radius * Radius;
            a_center = m_position;
            a_unit_inertia = Matrix.CreateScale(0.4f * Radius * Radius);
        }
    }

    /// <summary>
    /// An infinite plane n.x + d = 0, stood in for by a large thick slab under it (static skins only).
    /// </summary>
    public class Plane : Primitive
    {
        private const float SLAB_SIZE = 1000f;
        private const float SLAB_THICKNESS = 10f;

        public Vector3 Normal { get; private set; }
        public float D { get; private set; }

        public Plane(Vector3 a_normal, float a_d)
        {
            Normal = Vector3.Normalize(a_normal);
            D = a_d;
        }

        internal override RigidBodyShape CreateShape()
        {
            Vector3 center = -D * Normal - Normal * (SLAB_THICKNESS * 0.5f) + m_position;
            JQuaternion q = JQuaternion.CreateFromToRotation(JVector.UnitY, JitterConvert.ToJVector(Normal));
            return new TransformedShape(new BoxShape(SLAB_SIZE, SLAB_THICKNESS, SLAB_SIZE),
                JitterConvert.ToJVector(center), JMatrix.CreateFromQuaternion(q));
        }

        internal override void GetVolumeInertia(out float a_volume, out Vector3 a_center, out Matrix a_unit_inertia)
        {
            a_volume = 0f;
            a_center = Vector3.Zero;
            a_unit_inertia = Matrix.Identity;
        }
    }

    /// <summary>
    /// A box given by one corner (Position) and its side lengths along its orientation's axes.
    /// </summary>
    public class Box : Primitive
    {
        public Vector3 SideLengths { get; private set; }

        public Box(Vector3 a_corner, Matrix a_orientation, Vector3 a_side_lengths)
        {
            m_position = a_corner;
            m_orientation = a_orientation;
            SideLengths = a_side_lengths;
        }

        private Vector3 Center
        {
            get { return m_position + Vector3.Transform(SideLengths * 0.5f, m_orientation); }
        }

        internal override RigidBodyShape CreateShape()
        {
            return Place(new BoxShape(JitterConvert.ToJVector(SideLengths)), Center, m_orientation);
        }

        internal override void GetVolumeInertia(out float a_volume, out Vector3 a_center, out Matrix a_unit_inertia)
        {
            Vector3 s = SideLengths;
            a_volume = s.X * s.Y * s.Z;
            a_center = Center;
            a_unit_inertia = Rotate((s.Y * s.Y + s.Z * s.Z) / 12f, (s.X * s.X + s.Z * s.Z) / 12f,
                (s.X * s.X + s.Y * s.Y) / 12f, m_orientation);
        }
    }

    /// <summary>
    /// A capsule whose axis runs from Position along its orientation's Backward (+Z) for Length.
    /// </summary>
    public class Capsule : Primitive
    {
        public float Radius { get; private set; }
        public float Length { get; private set; }

        public Capsule(Vector3 a_position, Matrix a_orientation, float a_radius, float a_length)
        {
            m_position = a_position;
            m_orientation = a_orientation;
            Radius = a_radius;
            Length = a_length;
        }

        private Vector3 Center
        {
            get { return m_position + Vector3.Transform(Vector3.Backward * (Length * 0.5f), m_orientation); }
        }

        internal override RigidBodyShape CreateShape()
        {
            // Jitter2's capsule lies along its Y axis: turn Y onto the capsule's Z.
            return Place(new CapsuleShape(Radius, System.Math.Max(Length, 1e-3f)), Center,
                Matrix.CreateRotationX(MathHelper.PiOver2) * m_orientation);
        }

        internal override void GetVolumeInertia(out float a_volume, out Vector3 a_center, out Matrix a_unit_inertia)
        {
            // As a cylinder of the full length (radius, length + 2 radius).
            float r2 = Radius * Radius;
            float l = Length + 2f * Radius;
            a_volume = MathHelper.Pi * r2 * Length + 4f / 3f * MathHelper.Pi * r2 * Radius;
            a_center = Center;
            float across = 0.25f * r2 + l * l / 12f;
            a_unit_inertia = Rotate(across, across, 0.5f * r2, m_orientation);
        }
    }

    /// <summary>
    /// How GetMassProperties reads its value: as a density or as the total mass.
    /// </summary>
    public class PrimitiveProperties
    {
        public enum MassDistributionEnum
        {
            Solid,
            Shell,
        }

        public enum MassTypeEnum
        {
            Mass,
            Density,
        }

        public MassDistributionEnum MassDistribution { get; private set; }
        public MassTypeEnum MassType { get; private set; }
        public float MassOrDensity { get; private set; }

        public PrimitiveProperties(MassDistributionEnum a_distribution, MassTypeEnum a_type, float a_mass_or_density)
        {
            MassDistribution = a_distribution;
            MassType = a_type;
            MassOrDensity = a_mass_or_density;
        }
    }
}

namespace JigLibX.Utils
{
    /// <summary>
    /// XNA to Jitter2 conversions.
    /// </summary>
    internal static class JitterConvert
    {
        public static JVector ToJVector(Vector3 a_v)
        {
            return new JVector(a_v.X, a_v.Y, a_v.Z);
        }

        public static Vector3 ToVector3(JVector a_v)
        {
            return new Vector3(a_v.X, a_v.Y, a_v.Z);
        }

        public static JQuaternion ToJQuaternion(Matrix a_m)
        {
            Quaternion q = Quaternion.CreateFromRotationMatrix(a_m);
            q.Normalize();
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        public static JMatrix ToJMatrix(Matrix a_m)
        {
            return JMatrix.CreateFromQuaternion(ToJQuaternion(a_m));
        }

        public static Matrix ToMatrix(JQuaternion a_q)
        {
            return Matrix.CreateFromQuaternion(new Quaternion(a_q.X, a_q.Y, a_q.Z, a_q.W));
        }
    }
}
