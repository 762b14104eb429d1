// Stand-in for the JigLibX physics library (penalty kicks), written from its callers: collision
// skins, the collision system, the contact callback and the material ids.
using System.Collections.Generic;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Collision
{
    /// <summary>
    /// Contact callback: a_skin0 is the skin it was added to, a_skin1 the other one. Called once
    /// when a contact begins; the stand-in ignores the return value.
    /// </summary>
    public delegate bool CollisionCallbackFn(CollisionSkin a_skin0, CollisionSkin a_skin1);

    /// <summary>
    /// Material ids (the stand-in maps them to friction and restitution).
    /// </summary>
    public class MaterialTable
    {
        public enum MaterialID
        {
            Unset,
            UserDefined,
            NotBouncySmooth,
            NotBouncyNormal,
            NotBouncyRough,
            NormalSmooth,
            NormalNormal,
            NormalRough,
            BouncySmooth,
            BouncyNormal,
            BouncyRough,
        }

        /// <summary>
        /// Restitution and friction of a material id.
        /// </summary>
        internal static void GetProperties(int a_id, out float a_restitution, out float a_friction)
        {
            switch ((MaterialID)a_id)
            {
                case MaterialID.NotBouncySmooth: a_restitution = 0f; a_friction = 0.1f; break;
                case MaterialID.NotBouncyNormal: a_restitution = 0f; a_friction = 0.5f; break;
                case MaterialID.NotBouncyRough: a_restitution = 0f; a_friction = 1f; break;
                case MaterialID.NormalSmooth: a_restitution = 0.3f; a_friction = 0.1f; break;
                case MaterialID.NormalRough: a_restitution = 0.3f; a_friction = 1f; break;
                case MaterialID.BouncySmooth: a_restitution = 0.6f; a_friction = 0.1f; break;
                case MaterialID.BouncyNormal: a_restitution = 0.6f; a_friction = 0.5f; break;
                case MaterialID.BouncyRough: a_restitution = 0.6f; a_friction = 1f; break;
                default: a_restitution = 0.3f; a_friction = 0.5f; break;
            }
        }
    }

    /// <summary>
    /// The primitives of one body, in the body's frame, plus the pairs it never collides with.
    /// </summary>
    public class CollisionSkin
    {
        #region Fields

        private Body m_owner;
        private List<Primitive> m_primitives = new List<Primitive>();
        private List<int> m_materials = new List<int>();
        private List<CollisionSkin> m_non_collidables = new List<CollisionSkin>();

        #endregion

        #region Events

        /// <summary>
        /// Raised once when a contact with another skin begins.
        /// </summary>
        public event CollisionCallbackFn callbackFn;

        #endregion

        #region Properties

        public Body Owner
        {
            get { return m_owner; }
            internal set { m_owner = value; }
        }

        /// <summary>
        /// Skins this one never collides with.
        /// </summary>
        public List<CollisionSkin> NonCollidables
        {
            get { return m_non_collidables; }
        }

        internal List<Primitive> Primitives
        {
            get { return m_primitives; }
        }

        internal List<int> Materials
        {
            get { return m_materials; }
        }

        #endregion

        #region Constructors

        public CollisionSkin(Body a_owner)
        {
            m_owner = a_owner;
        }

        #endregion

        #region Public methods

        public void AddPrimitive(Primitive a_primitive, int a_material_id)
        {
            m_primitives.Add(a_primitive);
            m_materials.Add(a_material_id);
            Changed();
        }

        public void RemoveAllPrimitives()
        {
            m_primitives.Clear();
            m_materials.Clear();
            Changed();
        }

        /// <summary>
        /// Moves every primitive by a_transform.
        /// </summary>
        public void ApplyLocalTransform(Transform a_transform)
        {
            foreach (Primitive primitive in m_primitives)
                primitive.ApplyTransform(a_transform);
            Changed();
        }

        /// <summary>
        /// Primitive a_index (the stand-in returns it in the body's frame).
        /// </summary>
        public Primitive GetPrimitiveNewWorld(int a_index)
        {
            return m_primitives[a_index];
        }

        /// <summary>
        /// Wireframe of the skin (debug drawing only): the stand-in gives none.
        /// </summary>
        public VertexPositionColor[] GetLocalSkinWireframe()
        {
            return new VertexPositionColor[0];
        }

        /// <summary>
        /// Mass, centre of mass, inertia about the body origin and about the centre of mass, of all
        /// solid primitives.
        /// </summary>
        public void GetMassProperties(PrimitiveProperties a_properties, out float a_mass, out Vector3 a_center_of_mass,
            out Matrix a_inertia, out Matrix a_inertia_center_of_mass)
        {
            float total_volume = 0f;
            foreach (Primitive primitive in m_primitives)
            {
                float volume;
                Vector3 center;
                Matrix unit;
                primitive.GetVolumeInertia(out volume, out center, out unit);
                total_volume += volume;
            }
            float density = a_properties.MassType == PrimitiveProperties.MassTypeEnum.Density
                ? a_properties.MassOrDensity
                : (total_volume > 0f ? a_properties.MassOrDensity / total_volume : 0f);

            a_mass = 0f;
            a_center_of_mass = Vector3.Zero;
            a_inertia = new Matrix();
            foreach (Primitive primitive in m_primitives)
            {
                float volume;
                Vector3 center;
                Matrix unit;
                primitive.GetVolumeInertia(out volume, out center, out unit);
                float mass = density * volume;
                a_mass += mass;
                a_center_of_mass += mass * center;
                a_inertia += unit * mass + ParallelAxis(center, mass);
            }
            if (a_mass > 0f)
                a_center_of_mass /= a_mass;
            a_inertia_center_of_mass = a_inertia - ParallelAxis(a_center_of_mass, a_mass);
            a_inertia.M44 = 1f;
            a_inertia_center_of_mass.M44 = 1f;
        }

        #endregion

        #region Internal methods

        internal void RaiseCallback(CollisionSkin a_other)
        {
            if (callbackFn != null)
                callbackFn(this, a_other);
        }

        #endregion

        #region Private methods

        private void Changed()
        {
            if (m_owner != null && m_owner.CollisionSkin == this)
                m_owner.RebuildShapes();
        }

        /// <summary>
        /// Inertia of a point mass a_mass at a_offset.
        /// </summary>
        private static Matrix ParallelAxis(Vector3 a_offset, float a_mass)
        {
            Vector3 o = a_offset;
            float d = o.LengthSquared();
            Matrix m = new Matrix(
                d - o.X * o.X, -o.X * o.Y, -o.X * o.Z, 0f,
                -o.Y * o.X, d - o.Y * o.Y, -o.Y * o.Z, 0f,
                -o.Z * o.X, -o.Z * o.Y, d - o.Z * o.Z, 0f,
                0f, 0f, 0f, 0f);
            return m * a_mass;
        }

        #endregion
    }

    /// <summary>
    /// Holds skins that have no body of their own (static scenery).
    /// </summary>
    public abstract class CollisionSystem
    {
        /// <summary>
        /// Adds a skin; a skin without an owner gets an immovable body of its own.
        /// </summary>
        public void AddCollisionSkin(CollisionSkin a_skin)
        {
            if (a_skin.Owner == null)
            {
                Body body = new Body();
                body.Immovable = true;
                a_skin.Owner = body;
                body.CollisionSkin = a_skin;
            }
            a_skin.Owner.EnableBody();
        }
    }

    /// <summary>
    /// The brute-force collision system (Jitter2 does the detection).
    /// </summary>
    public class CollisionSystemBrute : CollisionSystem
    {
    }
}
