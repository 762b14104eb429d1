/*
 * Approximates a solid cylinder of given radius and total length by combining a capsule with two
 * square boxes. The boxes are turned 45° from each other, and together they give flat ends and an
 * octagonal cross-section. The skin is re-centred on its centre of mass. Inertia is then set from
 * a closed formula, and the body is stood on end.
 */
using System;
using JigLibX.Geometry;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Physics;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using JigLibX.Math;
using Microsoft.Xna.Framework.Content;

namespace Calvovio.EvPhysics.EvJPhysics
{
    public class EvJCylinderObject : EvJPhysicObject
    {
        private float m_radius;
        private float m_length;

        public EvJCylinderObject(float a_radius, float a_length, Vector3 a_position)
        {
            m_length = a_length;
            m_radius = a_radius;

            InitializeBody();

            //Cylinder Capsule
            Primitive cap_primitive = new Capsule(Vector3.Zero, Matrix.Identity,
                                                    a_radius, a_length - 2.0f * a_radius);
            // A square inscribed in a circle of radius r has side r·√2. For r = 1 that is about
            // 1.414, so the corner sits at (-0.707, -0.707, -1).
            float box_length = 2.0f * a_radius / (float)Math.Sqrt(2.0f);
            // The Z start of -radius lines the boxes up with the bottom of the lower cap, so they
            // run along the capsule's full length.
            Vector3 pos = new Vector3(-0.5f * box_length,
                        -0.5f * box_length, -a_radius);

            // We must use a boxes instead of a ClosedCylinder since the ClosedCylinder
            // Primitive is not properly completed in jlibX
            //
            // http://jiglibx.codeplex.com/discussions/216677
            Primitive box_1 = new Box(pos, Matrix.Identity,
                                    new Vector3(box_length, box_length, a_length));
            Primitive box_2 = new Box(
                Vector3.Transform(pos, Matrix.CreateRotationZ(MathHelper.PiOver4)),
                Matrix.CreateRotationZ(MathHelper.PiOver4),
                new Vector3(box_length, box_length, a_length));
          
            
            m_collision_skin.AddPrimitive(cap_primitive, 
                (int)(MaterialTable.MaterialID.NormalSmooth));
            m_collision_skin.AddPrimitive(box_1,
                (int)(MaterialTable.MaterialID.NormalSmooth));
            m_collision_skin.AddPrimitive(box_2,
                (int)(MaterialTable.MaterialID.NormalSmooth));

            Vector3 cm = SetMass(1.0f);

            // Shifting the skin by minus the centre of mass places the mass centre at the body
            // origin.
            m_collision_skin.ApplyLocalTransform(new Transform(-cm, Matrix.Identity));

            // This runs after SetMass and replaces the inertia tensor it set, using the mass it
            // computed.
            InitializeBodyInertia(a_radius, a_length);
            // Rotating +90° about X turns local +Z toward world -Y, so the axis stands vertical.
            m_body.MoveTo(a_position, Matrix.CreateRotationX(MathHelper.PiOver2));
        }

        public override void DebugDraw()
        {
            
        }

        private void InitializeBodyInertia(float a_radius, float a_length)
        {
            float mass = m_body.Mass;

            // This is half of the straight part, measured from the origin to each end.
            float cylinder_length = (a_length - 2.0f * a_radius) * 0.5f;

            // The formulas combine a solid cylinder term with a parallel-axis term for the
            // half-length offset.
            float  izz = 0.5f * mass * a_radius * a_radius + mass * cylinder_length * cylinder_length;
            float ixx =  0.25f * mass * (a_radius * a_radius)
                + 0.08333333333333333333333333333333f * mass * (a_length * a_length)
                + (mass * cylinder_length * cylinder_length);
            float iyy = ixx;
            m_body.SetBodyInertia(ixx, iyy, izz);
        }
    }
}
