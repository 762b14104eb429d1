/*
 * Builds a sphere collision body with a bouncy material. The radius and pose can be given or left
 * at defaults. Setting Radius replaces all of the skin's primitives with a single sphere centred
 * at the origin, so that setter needs the skin to exist already.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Utils;
using JigLibX.Math;

using Calvovio.EvInput;

namespace Calvovio.EvPhysics.EvJPhysics
{
    public class EvJSphereObject : EvJPhysicObject
    {
        private float m_radius;

        public float Radius
        {
            get
            {
                return m_radius;
            }
            set
            {
                m_radius = value;
                // Replacing the primitives instead of adding one means each call leaves exactly
                // one sphere in the skin.
                m_collision_skin.RemoveAllPrimitives();

                m_collision_skin.AddPrimitive(
                    new Sphere(Vector3.Zero, value), (int)MaterialTable.MaterialID.BouncyNormal); 
            }
        }

        public EvJSphereObject() : base()
        {
            // The Radius property is read while the field is still at its default value.
            SetupSkin(Radius, Vector3.Zero, Vector3.Zero);
        }

        public EvJSphereObject(float a_radius) : base()
        {
            SetupSkin(a_radius, Vector3.Zero, Vector3.Zero);
        }

        public EvJSphereObject(float a_radius,
                               Vector3 a_position,
                               Vector3 a_rotation) : base()
        {
            SetupSkin(a_radius, a_position, a_rotation);
        }

        public override void DebugDraw()
        {
            Sphere sphere = m_collision_skin.GetPrimitiveNewWorld(0) as Sphere;
        }

        private void SetupSkin(float Radius,
                               Vector3 a_position,
                               Vector3 a_rotation)
        {
            // The body and skin must exist before the Radius setter runs, because that setter
            // writes to the skin.
            InitializeBody();

            // The parameter named Radius hides the property, so 'this.' is needed to reach the
            // setter.
            this.Radius = Radius;

            Position = a_position;
            // The vector is read as yaw, pitch and roll, in that order.
            EulerRotation = a_rotation;
        }
    }
}
