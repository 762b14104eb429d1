/*
 * Makes a box collision body of a given size, placed at a given position. Its own orientation is
 * applied to the box inside the skin, and the body itself stays unrotated.
 */
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Math;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Calvovio.EvInput;
using Calvovio.EvGraphics;
using Calvovio.EvDebug;
using Calvovio.EvHelpers;
using EvSharedStruct;
using JigLibX.Utils;

namespace Calvovio.EvPhysics.EvJPhysics
{
    /// <summary>
    /// basic crate physic
    /// </summary>
    public class EvJBoxObject : EvJPhysicObject
    {
        public EvJBoxObject(Vector3 a_side_lengths,
                                     Matrix a_orientation,
                                     Vector3 a_position)
            : base()
        {
            SetupSkin(a_side_lengths, a_orientation, a_position);
        }

        public override void DebugDraw()
        {
        }

        private void SetupSkin(Vector3 a_side_lengths,
                                     Matrix a_orientation,
                                     Vector3 a_position)
        {
            InitializeBody();
            // This clears the skin InitializeBody has just created, so the box is its only
            // primitive.
            m_collision_skin.RemoveAllPrimitives();

            // Corner at minus half the sides, rotated by a_orientation, centres the box on the
            // body origin; a_orientation rotates the box inside the skin.
            Box box_primitive = new Box(Vector3.Transform(-0.5f * a_side_lengths, a_orientation), a_orientation,
                a_side_lengths );
            m_collision_skin.AddPrimitive(box_primitive, (int)(MaterialTable.MaterialID.NotBouncyRough));

            // The body is placed with the identity orientation, so a_orientation affects only the
            // box inside the skin.
            m_body.MoveTo(a_position, Matrix.Identity);
        }
    }
}
