// Stand-in for the Henge3D physics library (bowling), written from its callers: the collision
// parts of a body's skin. Each part makes the Jitter2 shape that does the collision work.
using System;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace Henge3D
{
    /// <summary>
    /// A convex piece of a body's collision skin, in the body's local space.
    /// </summary>
    public abstract class Part
    {
        #region Fields

        internal Physics.RigidBody m_owner;

        #endregion

        #region Internal methods

        /// <summary>
        /// The Jitter2 shape of this part, moved by a_offset (the body's local frame minus its centre of mass).
        /// </summary>
        internal abstract RigidBodyShape CreateShape(Vector3 a_offset);

        #endregion
    }

    /// <summary>
    /// A convex polyhedron: its vertices (Bodies) and faces (vertex index lists).
    /// </summary>
    public class PolyhedronPart : Part
    {
        #region Fields

        private Vector3[] m_bodies;
        private int[][] m_faces;

        #endregion

        #region Properties

        public Vector3[] Bodies
        {
            get { return m_bodies; }
        }

        public int[][] Faces
        {
            get { return m_faces; }
        }

        public int FaceCount
        {
            get { return m_faces.Length; }
        }

        #endregion

        #region Constructors

        public PolyhedronPart(Vector3[] a_bodies, int[][] a_faces)
        {
            m_bodies = a_bodies;
            m_faces = a_faces;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Vertex indices of face a_index.
        /// </summary>
        public int[] Face(int a_index)
        {
            return m_faces[a_index];
        }

        /// <summary>
        /// World position of vertex a_index, after the owning body's pose.
        /// </summary>
        public void World(int a_index, ref Vector3 a_point)
        {
            a_point = m_owner != null ? m_owner.LocalToWorld(m_bodies[a_index]) : m_bodies[a_index];
        }

        #endregion

        #region Internal methods

        internal override RigidBodyShape CreateShape(Vector3 a_offset)
        {
            JVector[] points = new JVector[m_bodies.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 p = m_bodies[i] + a_offset;
                points[i] = new JVector(p.X, p.Y, p.Z);
            }
            return new PointCloudShape(points);
        }

        #endregion
    }

    /// <summary>
    /// A polyhedron under construction; ToCompositionPart gives the part to add to a skin.
    /// </summary>
    public class CompiledPolyhedron
    {
        #region Fields

        private Vector3[] m_vertices;
        private int[][] m_faces;

        #endregion

        #region Constructors

        public CompiledPolyhedron(Vector3[] a_vertices, int[][] a_faces)
        {
            m_vertices = a_vertices;
            m_faces = a_faces;
        }

        #endregion

        #region Public methods

        public Part ToCompositionPart()
        {
            return new PolyhedronPart(m_vertices, m_faces);
        }

        #endregion
    }

    /// <summary>
    /// A sphere part (a ball's shape).
    /// </summary>
    public class SpherePart : Part
    {
        #region Fields

        private Vector3 m_center;
        private float m_radius;

        #endregion

        #region Properties

        public Vector3 Center
        {
            get { return m_center; }
        }

        public float Radius
        {
            get { return m_radius; }
        }

        #endregion

        #region Constructors

        public SpherePart(Vector3 a_center, float a_radius)
        {
            m_center = a_center;
            m_radius = a_radius;
        }

        #endregion

        #region Internal methods

        internal override RigidBodyShape CreateShape(Vector3 a_offset)
        {
            Vector3 c = m_center + a_offset;
            SphereShape sphere = new SphereShape(m_radius);
            if (c.LengthSquared() < 1e-12f)
                return sphere;
            return new TransformedShape(sphere, new JVector(c.X, c.Y, c.Z));
        }

        #endregion
    }

    /// <summary>
    /// An infinite plane through a point, stood in for by a large thick slab under it.
    /// </summary>
    public class PlanePart : Part
    {
        #region Constants

        private const float SLAB_SIZE = 1000f;
        private const float SLAB_THICKNESS = 10f;

        #endregion

        #region Fields

        private Vector3 m_point;
        private Vector3 m_normal;

        #endregion

        #region Constructors

        public PlanePart(Vector3 a_point, Vector3 a_normal)
        {
            m_point = a_point;
            m_normal = Vector3.Normalize(a_normal);
        }

        #endregion

        #region Internal methods

        internal override RigidBodyShape CreateShape(Vector3 a_offset)
        {
            Vector3 c = m_point + a_offset - m_normal * (SLAB_THICKNESS * 0.5f);
            JQuaternion q = JQuaternion.CreateFromToRotation(JVector.UnitY, new JVector(m_normal.X, m_normal.Y, m_normal.Z));
            JMatrix rotation = JMatrix.CreateFromQuaternion(q);
            JVector translation = new JVector(c.X, c.Y, c.Z);
            return new TransformedShape(new BoxShape(SLAB_SIZE, SLAB_THICKNESS, SLAB_SIZE), translation, rotation);
        }

        #endregion
    }

    /// <summary>
    /// Capsule part; the stand-in never makes one (only type tests name it).
    /// </summary>
    public class CapsulePart : Part
    {
        internal override RigidBodyShape CreateShape(Vector3 a_offset)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Triangle-mesh part; the stand-in never makes one (only the engine's debug drawing names it).
    /// </summary>
    public class MeshPart : Part
    {
        public CompiledMesh Mesh { get; private set; }

        internal override RigidBodyShape CreateShape(Vector3 a_offset)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Mesh data of a MeshPart: vertices (Body), triangles (index triples) and tree nodes.
    /// </summary>
    public class CompiledMesh
    {
        public Vector3[] Body { get; private set; }
        public int[][] Triangles { get; private set; }
        public object[] Nodes { get; private set; }
    }
}
