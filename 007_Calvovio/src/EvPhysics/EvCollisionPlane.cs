/*
 * Stores a plane as a normal and an offset, so that every point p on it satisfies normal·p =
 * offset, optionally with its rigid body and four corner points. The point-based constructors and
 * SetParameters derive the normal from (b−a)×(c−a) and the offset from normal·a, so the winding of
 * a, b and c decides which side the normal faces. SetParameters refills an existing instance in
 * place.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Calvovio.EvPhysics
{
    public class EvCollisionPlane: EvCollisionPrimitive
    {
        // Infinite plane direction
        public Vector3 m_normal;
        // Distance from origin
        public float m_plane_offset;

        // Points of the plane
        public Vector3 m_pointA;

        public Vector3 m_pointB;

        public Vector3 m_pointC;

        public Vector3 m_pointD;

        // Constructor for floor and Roof planes
        public EvCollisionPlane( float a_offset, Vector3 a_normal ) 
        {
            // The normal is stored as given, without normalizing, so the offset is a true distance
            // only when the normal has unit length.
            m_normal = a_normal;
            m_plane_offset = a_offset;
        }
        
        // Constructor for infinite triangle collision planes
        public EvCollisionPlane(Vector3 a, Vector3 b, Vector3 c, EvRigidBody a_body)
        {
            // Collinear points give a zero cross product and no usable normal. Example: a (0,2,0),
            // b (1,2,0) and c (0,2,-1) give normal (0,1,0) and offset 2.
            m_normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            m_plane_offset = Vector3.Dot(m_normal, a);
            m_body = a_body;
        }

        // Constructor for infinite quad with swept sphere
        public EvCollisionPlane( Vector3 a, Vector3 b, Vector3 c, Vector3 d, EvRigidBody a_body )
        {
            m_normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            m_plane_offset = Vector3.Dot(m_normal, a);
            m_body = a_body;
            m_pointA = a;
            m_pointB = b;
            m_pointC = c;
            m_pointD = d;
        }

        // Default Constructor
        public EvCollisionPlane() { }

        // Initializes the plane with 4 points
        internal void SetParameters(Vector3 a, Vector3 b, Vector3 c, Vector3 d, EvRigidBody a_body)
        {
            Vector3 lab = b - a;
            Vector3 lac = c - a;

            // Gives the same result as the four-point constructor, using the ref overloads to
            // write straight into the fields.
            Vector3.Cross(ref lab, ref lac, out m_normal);
            m_normal.Normalize();

            Vector3.Dot(ref m_normal, ref a, out m_plane_offset);
            m_body = a_body;
            m_pointA = a;
            m_pointB = b;
            m_pointC = c;
            m_pointD = d;
        }
    }
}
