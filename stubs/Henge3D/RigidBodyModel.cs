// Stand-in for the Henge3D physics library (bowling), written from its callers: the rigid-body
// description that the stand-in's content processor (Henge3D.Pipeline.RigidBodyModelProcessor,
// in stubs/Henge3D/Pipeline) puts in Model.Tag, and its content reader.
using System.Collections.Generic;
using Henge3D.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Henge3D.Pipeline
{
    /// <summary>
    /// Convex parts (polyhedra as vertices and faces, or spheres), mass properties and material of a
    /// model, all in the model's space.
    /// </summary>
    public class RigidBodyModel
    {
        #region Fields

        internal Vector3[][] m_vertices;
        internal int[][][] m_faces;
        internal Vector4[] m_spheres;

        #endregion

        #region Properties

        /// <summary>
        /// Whether the model is drawn.
        /// </summary>
        public bool Visible { get; internal set; }

        public float Mass { get; internal set; }

        public Vector3 CenterOfMass { get; internal set; }

        /// <summary>
        /// Inertia tensor about the centre of mass.
        /// </summary>
        public Matrix Inertia { get; internal set; }

        public Material Material { get; internal set; }

        #endregion

        #region Public methods

        /// <summary>
        /// New parts for one body (parts are not shared between bodies).
        /// </summary>
        public List<Part> CreateParts()
        {
            List<Part> parts = new List<Part>();
            for (int i = 0; i < m_vertices.Length; i++)
                parts.Add(new PolyhedronPart(m_vertices[i], m_faces[i]));
            foreach (Vector4 sphere in m_spheres)
                parts.Add(new SpherePart(new Vector3(sphere.X, sphere.Y, sphere.Z), sphere.W));
            return parts;
        }

        #endregion
    }

    /// <summary>
    /// Reads what RigidBodyModelWriter wrote.
    /// </summary>
    public class RigidBodyModelReader : ContentTypeReader<RigidBodyModel>
    {
        protected override RigidBodyModel Read(ContentReader a_input, RigidBodyModel a_existing)
        {
            RigidBodyModel model = new RigidBodyModel();
            model.Visible = a_input.ReadBoolean();
            model.Mass = a_input.ReadSingle();
            model.CenterOfMass = a_input.ReadVector3();
            model.Inertia = a_input.ReadMatrix();
            float elasticity = a_input.ReadSingle();
            float roughness = a_input.ReadSingle();
            model.Material = new Material(elasticity, roughness);

            int polyhedron_count = a_input.ReadInt32();
            model.m_vertices = new Vector3[polyhedron_count][];
            model.m_faces = new int[polyhedron_count][][];
            for (int i = 0; i < polyhedron_count; i++)
            {
                Vector3[] vertices = new Vector3[a_input.ReadInt32()];
                for (int j = 0; j < vertices.Length; j++)
                    vertices[j] = a_input.ReadVector3();
                int[][] faces = new int[a_input.ReadInt32()][];
                for (int j = 0; j < faces.Length; j++)
                {
                    faces[j] = new int[a_input.ReadInt32()];
                    for (int k = 0; k < faces[j].Length; k++)
                        faces[j][k] = a_input.ReadInt32();
                }
                model.m_vertices[i] = vertices;
                model.m_faces[i] = faces;
            }

            model.m_spheres = new Vector4[a_input.ReadInt32()];
            for (int i = 0; i < model.m_spheres.Length; i++)
                model.m_spheres[i] = a_input.ReadVector4();
            return model;
        }
    }
}
