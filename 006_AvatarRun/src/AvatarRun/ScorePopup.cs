/*
 * Draws a floating score marker in 3D as a textured quad that rises and fades over time. The
 * textures, effect and quad vertices are static, shared by all popups and loaded by the first
 * constructor call, so AvatarDash.game and its content must be ready before any popup is made. A
 * type of 0 shows plus25, and any other value shows plus50.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    public class ScorePopup
    {
        static Texture2D plus25 = null;
        static Texture2D plus50 = null;
        static Effect effect = null;
        static VertexDeclaration vertDec;
        static VertexPositionTexture[] verts = new VertexPositionTexture[4];

        Vector3 position;
        public float fade;
        int type;

        public ScorePopup(int type, Vector3 pos)
        {
            if (plus25 == null)
            {
                plus25 = AvatarDash.game.Content.Load<Texture2D>("plus25");
                plus50 = AvatarDash.game.Content.Load<Texture2D>("plus50");
                effect = AvatarDash.game.Content.Load<Effect>("SimpleEffect");


                // The quad is two units wide and one tall, with its bottom edge centred on the
                // popup position in the XY plane.
                verts[0].Position = new Vector3(-1, 0, 0);
                verts[1].Position = new Vector3(1, 0, 0);
                verts[2].Position = new Vector3(-1, 1, 0);
                verts[3].Position = new Vector3(1, 1, 0);

                // U runs from 1 on the left to 0 on the right, so the texture is flipped
                // horizontally against the quad's local X.
                verts[0].TextureCoordinate = new Vector2(1, 1);
                verts[1].TextureCoordinate = new Vector2(0, 1);
                verts[2].TextureCoordinate = new Vector2(1, 0);
                verts[3].TextureCoordinate = new Vector2(0, 0);

                vertDec = VertexPositionTexture.VertexDeclaration;
            }
            position = pos;
            fade = 1;
            this.type = type;
        }

        public void Update(GameTime gameTime)
        {
            position.Y += (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
            // Fade drops 0.5 per second, so it goes from 1 to 0 in two seconds while the popup
            // rises 4 units.
            fade -= (float)gameTime.ElapsedGameTime.TotalSeconds * (0.5f);
        }

        public void Draw(Camera camera)
        {
            effect.Parameters["World"].SetValue(Matrix.CreateTranslation(position));
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["Fade"].SetValue(fade);

            // DepthRead tests popups against the scene but writes no depth for them.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            AvatarDash.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            if (type == 0)
            {
                AvatarDash.game.GraphicsDevice.Textures[0] = plus25;
            }
            else
            {
                AvatarDash.game.GraphicsDevice.Textures[0] = plus50;
            }

            effect.CurrentTechnique.Passes[0].Apply();

            // The four strip vertices form the quad's two triangles.
            AvatarDash.game.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, verts, 0, 2);


            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }


}
