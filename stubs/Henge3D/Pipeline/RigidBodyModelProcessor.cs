// Stand-in for the Henge3D content-pipeline extension (bowling), written from its callers: a model
// processor that also puts a rigid-body description in Model.Tag (one convex part per mesh, or one
// sphere), with mass properties from the mesh, and the writer for it. The runtime half
// (RigidBodyModel and its reader) is in the stand-in's Henge3D assembly.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Henge3D.Pipeline
{
    /// <summary>
    /// Shape given to the model's meshes.
    /// </summary>
    public enum PhysicalShape
    {
        /// <summary>One convex polyhedron per mesh (the convex hull of its vertices).</summary>
        Polyhedron,
        /// <summary>One sphere around all vertices.</summary>
        Sphere,
    }

    /// <summary>
    /// Rigid-body description built at content time (written as Henge3D.Pipeline.RigidBodyModel).
    /// </summary>
    public class RigidBodyModelContent
    {
        public bool Visible;
        public float Mass;
        public Vector3 CenterOfMass;
        public Matrix Inertia;
        public float Elasticity;
        public float Roughness;
        public List<Vector3[]> Vertices = new List<Vector3[]>();
        public List<int[][]> Faces = new List<int[][]>();
        public List<Vector4> Spheres = new List<Vector4>();
    }

    /// <summary>
    /// Model processor that puts a RigidBodyModel in Model.Tag.
    /// </summary>
    [ContentProcessor(DisplayName = "Rigid Body Model Processor")]
    public class RigidBodyModelProcessor : ModelProcessor
    {
        #region Constants

        /// <summary>
        /// Vertices closer than this are merged.
        /// </summary>
        private const float WELD_DISTANCE = 1e-4f;

        #endregion

        #region Parameters

        [DefaultValue(PhysicalShape.Polyhedron)]
        [DisplayName("Default Shape")]
        [Description("Shape of the meshes: one convex polyhedron per mesh, or one sphere.")]
        public PhysicalShape DefaultShape { get; set; } = PhysicalShape.Polyhedron;

        [DefaultValue(1f)]
        [DisplayName("Default Density")]
        [Description("Density used for the mass properties.")]
        public float DefaultDensity { get; set; } = 1f;

        [DefaultValue(0f)]
        [DisplayName("Default Elasticity")]
        [Description("Restitution of the body.")]
        public float DefaultElasticity { get; set; } = 0f;

        [DefaultValue(0.5f)]
        [DisplayName("Default Roughness")]
        [Description("Friction of the body.")]
        public float DefaultRoughness { get; set; } = 0.5f;

        [DefaultValue(true)]
        [DisplayName("Visible")]
        [Description("Whether the model is drawn (false for collision-only models).")]
        public bool Visible { get; set; } = true;

        [DefaultValue("")]
        [DisplayName("Model Processor")]
        [Description("Processor that builds the drawn model (for example MainShaderModelProcessor); empty: this processor (a ModelProcessor).")]
        public string ModelProcessorName { get; set; } = "";

        #endregion

        #region Public methods

        public override ModelContent Process(NodeContent a_input, ContentProcessorContext a_context)
        {
            ModelContent model = string.IsNullOrEmpty(ModelProcessorName)
                ? base.Process(a_input, a_context)
                : a_context.Convert<NodeContent, ModelContent>(a_input, ModelProcessorName);

            List<Vector3[]> vertices = new List<Vector3[]>();
            List<int[][]> faces = new List<int[][]>();
            CollectMeshes(a_input, vertices, faces);
            if (vertices.Count == 0)
                throw new InvalidContentException("RigidBodyModelProcessor: the model has no mesh.", a_input.Identity);

            RigidBodyModelContent body = new RigidBodyModelContent();
            body.Visible = Visible;
            body.Elasticity = DefaultElasticity;
            body.Roughness = DefaultRoughness;
            if (DefaultShape == PhysicalShape.Sphere)
                BuildSphere(vertices, body);
            else
                BuildPolyhedra(vertices, faces, body);
            model.Tag = body;
            return model;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// A material the importer left untyped (MonoGame 3.8.6 reads .obj materials so) becomes a
        /// BasicEffect material with its textures, which the runtime can load.
        /// </summary>
        protected override MaterialContent ConvertMaterial(MaterialContent a_material, ContentProcessorContext a_context)
        {
            if (a_material != null && a_material.GetType() == typeof(MaterialContent))
            {
                BasicMaterialContent basic = new BasicMaterialContent();
                basic.Name = a_material.Name;
                basic.Identity = a_material.Identity;
                foreach (KeyValuePair<string, ExternalReference<TextureContent>> texture in a_material.Textures)
                    basic.Textures.Add(texture.Key, texture.Value);
                a_material = basic;
            }
            return base.ConvertMaterial(a_material, a_context);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// One welded vertex list and triangle list per mesh, in model space.
        /// </summary>
        private static void CollectMeshes(NodeContent a_node, List<Vector3[]> a_vertices, List<int[][]> a_faces)
        {
            MeshContent mesh = a_node as MeshContent;
            if (mesh != null)
            {
                Matrix transform = mesh.AbsoluteTransform;
                List<Vector3> points = new List<Vector3>();
                List<int[]> triangles = new List<int[]>();
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    int[] map = new int[geometry.Vertices.VertexCount];
                    for (int i = 0; i < map.Length; i++)
                        map[i] = Weld(points, Vector3.Transform(geometry.Vertices.Positions[i], transform));
                    for (int i = 0; i + 2 < geometry.Indices.Count; i += 3)
                    {
                        int a = map[geometry.Indices[i]];
                        int b = map[geometry.Indices[i + 1]];
                        int c = map[geometry.Indices[i + 2]];
                        if (a != b && b != c && a != c)
                            triangles.Add(new int[] { a, b, c });
                    }
                }
                if (points.Count >= 4)
                {
                    a_vertices.Add(points.ToArray());
                    a_faces.Add(triangles.ToArray());
                }
            }
            foreach (NodeContent child in a_node.Children)
                CollectMeshes(child, a_vertices, a_faces);
        }

        private static int Weld(List<Vector3> a_points, Vector3 a_point)
        {
            for (int i = 0; i < a_points.Count; i++)
            {
                if (Vector3.DistanceSquared(a_points[i], a_point) < WELD_DISTANCE * WELD_DISTANCE)
                    return i;
            }
            a_points.Add(a_point);
            return a_points.Count - 1;
        }

        /// <summary>
        /// One sphere around every vertex: centre of their bounding box, radius to the farthest vertex.
        /// </summary>
        private void BuildSphere(List<Vector3[]> a_vertices, RigidBodyModelContent a_body)
        {
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            foreach (Vector3[] part in a_vertices)
            {
                foreach (Vector3 p in part)
                {
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
            }
            Vector3 center = (min + max) * 0.5f;
            float radius = 0f;
            foreach (Vector3[] part in a_vertices)
            {
                foreach (Vector3 p in part)
                    radius = Math.Max(radius, Vector3.Distance(center, p));
            }
            a_body.Spheres.Add(new Vector4(center, radius));
            a_body.Mass = DefaultDensity * 4f / 3f * MathHelper.Pi * radius * radius * radius;
            a_body.CenterOfMass = center;
            float i = 0.4f * a_body.Mass * radius * radius;
            a_body.Inertia = Matrix.CreateScale(i);
        }

        /// <summary>
        /// One convex part per mesh. Mass, centre of mass and inertia are integrated over each mesh
        /// as tetrahedra from its vertices' centroid to its triangles, which is exact for a closed
        /// convex mesh.
        /// </summary>
        private void BuildPolyhedra(List<Vector3[]> a_vertices, List<int[][]> a_faces, RigidBodyModelContent a_body)
        {
            List<float> volumes = new List<float>();
            List<Vector3> centers = new List<Vector3>();
            List<float[,]> covariances = new List<float[,]>();
            float volume = 0f;
            Vector3 first = Vector3.Zero;
            for (int p = 0; p < a_vertices.Count; p++)
            {
                Vector3[] points = a_vertices[p];
                Vector3 apex = Vector3.Zero;
                foreach (Vector3 point in points)
                    apex += point;
                apex /= points.Length;

                // Triangles facing away from the centroid and triangles facing it are summed apart;
                // the larger set is the surface (a mesh drawn with both windings has both).
                float[] set_volume = new float[2];
                Vector3[] set_first = new Vector3[2];
                float[][,] set_second = { new float[3, 3], new float[3, 3] };
                foreach (int[] face in a_faces[p])
                {
                    Vector3 a = points[face[0]] - apex;
                    Vector3 b = points[face[1]] - apex;
                    Vector3 c = points[face[2]] - apex;
                    float signed = Vector3.Dot(a, Vector3.Cross(b, c)) / 6f;
                    int set = signed >= 0f ? 0 : 1;
                    float v = Math.Abs(signed);
                    Vector3 s = a + b + c;
                    set_volume[set] += v;
                    set_first[set] += v * s / 4f;
                    AddOuter(set_second[set], s, s, v / 20f);
                    AddOuter(set_second[set], a, a, v / 20f);
                    AddOuter(set_second[set], b, b, v / 20f);
                    AddOuter(set_second[set], c, c, v / 20f);
                }
                int chosen = set_volume[0] >= set_volume[1] ? 0 : 1;
                float part_volume = set_volume[chosen];
                Vector3 part_first = set_first[chosen];
                float[,] part_second = set_second[chosen];
                a_body.Vertices.Add(points);
                a_body.Faces.Add(a_faces[p]);
                if (part_volume <= 1e-12f)
                    continue;
                Vector3 local = part_first / part_volume;
                AddOuter(part_second, local, local, -part_volume);
                volumes.Add(part_volume);
                centers.Add(apex + local);
                covariances.Add(part_second);
                volume += part_volume;
                first += part_volume * (apex + local);
            }

            if (volume <= 1e-9f)
            {
                // Flat meshes: the runtime then takes the mass from the shapes.
                a_body.Mass = 0f;
                a_body.CenterOfMass = Vector3.Zero;
                a_body.Inertia = Matrix.Identity;
                return;
            }
            Vector3 com = first / volume;
            float[,] cov = new float[3, 3];
            for (int p = 0; p < volumes.Count; p++)
            {
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        cov[i, j] += covariances[p][i, j];
                Vector3 d = centers[p] - com;
                AddOuter(cov, d, d, volumes[p]);
            }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    cov[i, j] *= DefaultDensity;
            float trace = cov[0, 0] + cov[1, 1] + cov[2, 2];
            a_body.Mass = DefaultDensity * volume;
            a_body.CenterOfMass = com;
            a_body.Inertia = new Matrix(
                trace - cov[0, 0], -cov[0, 1], -cov[0, 2], 0f,
                -cov[1, 0], trace - cov[1, 1], -cov[1, 2], 0f,
                -cov[2, 0], -cov[2, 1], trace - cov[2, 2], 0f,
                0f, 0f, 0f, 1f);
        }

        private static void AddOuter(float[,] a_m, Vector3 a_u, Vector3 a_v, float a_scale)
        {
            float[] u = { a_u.X, a_u.Y, a_u.Z };
            float[] v = { a_v.X, a_v.Y, a_v.Z };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    a_m[i, j] += a_scale * u[i] * v[j];
        }

        #endregion
    }

    /// <summary>
    /// Writes RigidBodyModelContent for Henge3D.Pipeline.RigidBodyModelReader (stand-in Henge3D assembly).
    /// </summary>
    [ContentTypeWriter]
    public class RigidBodyModelWriter : ContentTypeWriter<RigidBodyModelContent>
    {
        protected override void Write(ContentWriter a_output, RigidBodyModelContent a_value)
        {
            a_output.Write(a_value.Visible);
            a_output.Write(a_value.Mass);
            a_output.Write(a_value.CenterOfMass);
            a_output.Write(a_value.Inertia);
            a_output.Write(a_value.Elasticity);
            a_output.Write(a_value.Roughness);
            a_output.Write(a_value.Vertices.Count);
            for (int i = 0; i < a_value.Vertices.Count; i++)
            {
                a_output.Write(a_value.Vertices[i].Length);
                foreach (Vector3 p in a_value.Vertices[i])
                    a_output.Write(p);
                a_output.Write(a_value.Faces[i].Length);
                foreach (int[] face in a_value.Faces[i])
                {
                    a_output.Write(face.Length);
                    foreach (int index in face)
                        a_output.Write(index);
                }
            }
            a_output.Write(a_value.Spheres.Count);
            foreach (Vector4 sphere in a_value.Spheres)
                a_output.Write(sphere);
        }

        public override string GetRuntimeReader(TargetPlatform a_target_platform)
        {
            return "Henge3D.Pipeline.RigidBodyModelReader, Henge3D";
        }

        public override string GetRuntimeType(TargetPlatform a_target_platform)
        {
            return "Henge3D.Pipeline.RigidBodyModel, Henge3D";
        }
    }
}
