/*
 * Creates a static, infinite floor at y = 0 whose skin is registered directly with the collision
 * system.
 */
using JigLibX.Math;
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using Plane = JigLibX.Geometry.Plane;
using Calvovio.EvHelpers;

namespace Calvovio.EvPhysics.EvJPhysics
{
    /// <summary>
    /// A static infinite flat plane that acts as a floor or wall
    /// </summary>
    public class EvJPlaneObject : EvJPhysicObject
    {
        const float DEBUG_DRAW_MAX_RANDOM_POINT = 1000.0f;

        public EvJPlaneObject() : base()
        {
            SetupSkin();
        }

        public override void DebugDraw()
        {
            // The primitive is taken in its world-space form, and the 'as' cast gives null when
            // primitive 0 is not a plane.
            Plane plane = m_collision_skin.GetPrimitiveNewWorld(0) as Plane;

            if (plane != null)
            {
                // The four corners of a 2000 by 2000 square at y = 0 are projected onto the plane.
                Vector3 pos_1 = new Vector3(DEBUG_DRAW_MAX_RANDOM_POINT, 0, -DEBUG_DRAW_MAX_RANDOM_POINT);
                Vector3 pos_2 = new Vector3(-DEBUG_DRAW_MAX_RANDOM_POINT, 0, -DEBUG_DRAW_MAX_RANDOM_POINT);
                Vector3 pos_3 = new Vector3(-DEBUG_DRAW_MAX_RANDOM_POINT, 0, DEBUG_DRAW_MAX_RANDOM_POINT);
                Vector3 pos_4 = new Vector3(DEBUG_DRAW_MAX_RANDOM_POINT, 0, DEBUG_DRAW_MAX_RANDOM_POINT);

                Vector3 projected_1 = EvBasicPrimitiveTestsHelper.ClosestPtPointOnPlane(
                    pos_1, plane.Normal, plane.D);
                Vector3 projected_2 = EvBasicPrimitiveTestsHelper.ClosestPtPointOnPlane(
                    pos_2, plane.Normal, plane.D);
                Vector3 projected_3 = EvBasicPrimitiveTestsHelper.ClosestPtPointOnPlane(
                    pos_3, plane.Normal, plane.D);
                Vector3 projected_4 = EvBasicPrimitiveTestsHelper.ClosestPtPointOnPlane(
                    pos_4, plane.Normal, plane.D);
            }
        }

        private void SetupSkin()
        {
            m_body = new Body();
            // The skin has no owning body and is added to the collision system directly, so the
            // body is never enabled and the plane is never moved by the simulation.
            m_collision_skin = new CollisionSkin(null);

            // With the up normal and a distance of 0, the plane is the y = 0 ground.
            m_collision_skin.AddPrimitive(
                new Plane(Vector3.Up, 0), (int)(MaterialTable.MaterialID.NotBouncySmooth));
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.
                AddCollisionSkin(m_collision_skin);

            // This marks the unused body as immovable.
            Immovable = true;
        }
    }
}
