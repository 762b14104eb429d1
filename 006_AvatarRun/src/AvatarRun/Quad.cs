/*
 * Builds a square of four vertices in the XY plane, one corner at the local origin, in
 * triangle-strip order, plus a position and world matrix that its owner sets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    public class Quad
    {
        public Vector3 position;
        public Matrix world;
        
        public VertexPositionTexture[] verts = new VertexPositionTexture[4];
        public float rotOffset;

        public Quad(Vector3 pos, float size)
        {
            // Gives a random spin phase between 0 and about 6.22 radians.
            rotOffset = AvatarDash.game.random.Next(100) * 0.01f * 6.28f;

            position = pos;
            verts[0].Position = new Vector3(0,0,0);
            verts[1].Position = new Vector3(size,0,0);
            verts[2].Position = new Vector3(0,size,0);
            verts[3].Position = new Vector3(size,size,0);

            // U follows the quad's Y axis and V runs against its X axis, so the texture is mapped
            // turned a quarter relative to the vertices.
            verts[0].TextureCoordinate = new Vector2(0, 1);
            verts[1].TextureCoordinate = new Vector2(0, 0);
            verts[2].TextureCoordinate = new Vector2(1, 1);
            verts[3].TextureCoordinate = new Vector2(1, 0);
        }
    }
}
