/*
 * Describes one point-sprite vertex for XNA: a position plus three floats for size, opacity and
 * rotation. Sequential layout makes the struct's memory match the VertexElements declaration. A
 * vertex built with the constructor starts fully opaque and unrotated.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Calvovio.EvGraphics
{
    [StructLayout(LayoutKind.Sequential)]// permet d'avoir les donnees stocker l'une a la suite de l'autre dans la meme ordre que dans le struc
    public struct VertexPointSprite
    {
        public Vector3 Position;
        public float Size;
        public float Opacity;
        public float Rotation;

        public VertexPointSprite(Vector3 position, float size)
        {
            Position = position;
            Size = size;
            Opacity = 1.0f;
            Rotation = 0.0f;
        }

        /// <summary>
        /// Six floats give 24 bytes: 3 for position, then one each for size, opacity and rotation.
        /// This matches the last element's offset of 20 plus its 4 bytes.
        /// </summary>
        public static int SizeInBytes = sizeof(float) * 6; //position 12 + size 4 + Rotation 4 +Opacity 4

        /// <summary>
        /// The offsets 0, 12, 16 and 20 follow the field order. Opacity and rotation are declared
        /// as Color usage indices 0 and 1, so a shader reads them through those semantics.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
             new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
             new VertexElement(0, sizeof(float)*3, VertexElementFormat.Single , VertexElementMethod.Default, VertexElementUsage.PointSize, 0),
             new VertexElement(0, sizeof(float)*4, VertexElementFormat.Single , VertexElementMethod.Default, VertexElementUsage.Color, 0),
             new VertexElement(0, sizeof(float)*5, VertexElementFormat.Single , VertexElementMethod.Default, VertexElementUsage.Color, 1)
        };
    }
}
