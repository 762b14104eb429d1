/*
 * Turns a model's triangles into a static JigLibX triangle mesh used as level collision.
 * ExtractData walks every mesh part and reads its vertex positions into one shared list. It moves
 * them into model space with the bone transforms. It then rebases each part's 16-bit indices onto
 * the shared list and reverses each triangle's winding. The mesh is built into a cell structure
 * from those lists. Its skin is registered directly with the collision system, so it never becomes
 * a simulated body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JigLibX.Geometry;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Physics;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace Calvovio.EvPhysics.EvJPhysics
{
    /// <summary>
    /// static collision mesh built from the triangles of a model
    /// </summary>
    public class EvJTriangleMeshObject : EvJPhysicObject
    {
        /// <summary>
        /// The two constants go to CreateMesh as the minimum cell size and the number of triangles
        /// allowed per cell.
        /// </summary>
        private const float MIN_CELL_SIZE = 1.0f;
        private const int  TRIANGLE_COUNT_PER_CELL = 4;

        private TriangleMesh m_triangle_mesh;

        public EvJTriangleMeshObject(Model a_model,
                                    Matrix a_orientation,
                                    Vector3 a_position)
            :base(a_model)
        {
            m_body = new Body();
            // The skin has no owning body and is added straight to the collision system, which
            // keeps the mesh static.
            m_collision_skin = new CollisionSkin(null);

            m_triangle_mesh = new TriangleMesh();

            List<Vector3> vertices = new List<Vector3>();
            List<TriangleVertexIndices> indices
                = new List<TriangleVertexIndices>();

            ExtractData(vertices, indices);

            m_triangle_mesh.CreateMesh(vertices, indices,
                TRIANGLE_COUNT_PER_CELL, MIN_CELL_SIZE);
            m_collision_skin.AddPrimitive(m_triangle_mesh, (int)(MaterialTable.MaterialID.NotBouncyNormal));
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.
                AddCollisionSkin(m_collision_skin);

            
            // The pose is applied to the skin's local transform as well as to the body.
            m_collision_skin.ApplyLocalTransform(new Transform(a_position, a_orientation));
            m_body.MoveTo(a_position, a_orientation);
        }

        private void ExtractData(List<Vector3> a_vertex_list,
                                 List<TriangleVertexIndices> a_index_list)
        {
            // Lookup a "local bone to world" transform for each bone.
            Matrix[] bones = new Matrix[m_model.Bones.Count];
            // The absolute transforms combine each bone with its parents, so parts attached to
            // child bones land in the right place.
            m_model.CopyAbsoluteBoneTransformsTo(bones);

            for(int curr_mesh = 0; curr_mesh != m_model.Meshes.Count; curr_mesh++)
            {
                ModelMesh mesh = m_model.Meshes[curr_mesh];

                for(int curr_mesh_part = 0; curr_mesh_part != mesh.MeshParts.Count;
                    curr_mesh_part++)
                {
                    ModelMeshPart part = mesh.MeshParts[curr_mesh_part];

                    // We will need this to offset the indices
                    // at the end of the function.
                    int ofs = a_vertex_list.Count;

                    Vector3[] vertices = new Vector3[part.NumVertices];
                    // A Vector3 is read at the start of each stride from BaseVertex on, so
                    // position must be the first element of the vertex layout. Local index 0 then
                    // matches the first vertex appended here.
                    mesh.VertexBuffer.GetData<Vector3>(
                        part.StreamOffset + part.BaseVertex * part.VertexStride,
                        vertices,
                        0,
                        part.NumVertices,
                        part.VertexStride);

                    // Transform the vertices into world space
                    for (int curr_point = 0; curr_point != vertices.Length;
                        curr_point++)
                    {
                        Vector3.Transform(ref vertices[curr_point],
                            ref bones[mesh.ParentBone.Index],
                            out vertices[curr_point]);
                    }
                    a_vertex_list.AddRange(vertices);

                    // Only 16-bit index buffers are handled. A model with 32-bit indices stops
                    // construction with an exception.
                    if (mesh.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                        throw new Exception(
                            String.Format("Model uses 32-bit indices, which are not supported."));

                    ushort[] indices = new ushort[part.PrimitiveCount * 3];
                        // The byte offset is two bytes per 16-bit index.
                        mesh.IndexBuffer.GetData<ushort>(2 * part.StartIndex,
                        indices, 0, part.PrimitiveCount*3);

                    TriangleVertexIndices[] tmp_indices = 
                        new TriangleVertexIndices[part.PrimitiveCount];

                    for (int curr_triangle = 0; curr_triangle != tmp_indices.Length;
                        ++curr_triangle)
                    {
                        // The first and third indices are swapped, which reverses each triangle's
                        // winding order.
                        tmp_indices[curr_triangle].I0 =
                            indices[curr_triangle * 3 + 2] + ofs;
                        tmp_indices[curr_triangle].I1 =
                            indices[curr_triangle * 3 + 1] + ofs;
                        tmp_indices[curr_triangle].I2 =
                            indices[curr_triangle * 3 + 0] + ofs;
                    }

                    a_index_list.AddRange(tmp_indices);
                }
            }
        }

    }
}
