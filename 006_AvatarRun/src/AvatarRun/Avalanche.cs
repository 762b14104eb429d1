/*
 * Draws a moving avalanche made of ten flat textured quads that spin about Z and ten tumbling rock
 * chunks, all placed relative to basePos. The constructor scatters both sets at random offsets and
 * loads their content. Update moves basePos toward negative X, rebuilds each quad's world matrix
 * and rocks each chunk sideways on its own clock. Draw renders the chunks first with the rim
 * effect, then the quads without depth writes, and restores the default depth state at the end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRun
{
    public class Avalanche
    {
        Texture2D texture;
        Effect effect;
        Effect quadEffect;
        VertexDeclaration vertDec;
        MeshTexture chunk;
        public Vector3 basePos = Vector3.Zero;

        List<Quad> quads = new List<Quad>();
        List<Vector3> positions = new List<Vector3>();
        List<float> times = new List<float>();

        public Avalanche()
        {
            for (int i = 0; i < 10; i++)
            {
                Vector3 qPos = Vector3.Zero;
                // Next(100) returns 0 to 99, so X falls between 0 and 7.92 in steps of 0.08, Y
                // between 3 and 7.95, and Z between 0 and 2.97.
                qPos.X = AvatarDash.game.random.Next(100) * 0.01f * 8;
                qPos.Y = AvatarDash.game.random.Next(100) * 0.01f * 5 + 3;
                qPos.Z = AvatarDash.game.random.Next(100) * 0.01f * 3;
                Quad temp = new Quad(qPos, 5);
                quads.Add(temp);
            }

            for (int i = 0; i < 10; i++)
            {
                Vector3 chunkPos = Vector3.Zero;
                chunkPos.X = AvatarDash.game.random.Next(100) * 0.01f * 4;
                chunkPos.Y = AvatarDash.game.random.Next(100) * 0.01f * 8 + 3;
                chunkPos.Z = AvatarDash.game.random.Next(100) * 0.01f * 1;
                positions.Add(chunkPos);
                // Each chunk gets its own starting phase from 0 to 0.99, so the chunks do not sway
                // in step.
                times.Add(AvatarDash.game.random.Next(100) * 0.01f);
            }

            texture = AvatarDash.game.Content.Load<Texture2D>("avalanche");
            quadEffect = AvatarDash.game.Content.Load<Effect>("SimpleEffect");
            effect = AvatarDash.game.Content.Load<Effect>("RimEffect");
            Model temp2 = AvatarDash.game.Content.Load<Model>("avalancheChunk");
            chunk = new MeshTexture();
            chunk.mesh = temp2.Meshes[0];
            chunk.mesh.MeshParts[0].Effect = effect;
            chunk.texture = AvatarDash.game.Content.Load<Texture2D>("mountainDeco");
            vertDec = VertexPositionTexture.VertexDeclaration;

        }

        public void Update(GameTime gameTime)
        {
            // Moves the whole avalanche 3 units per second toward negative X, so after 2 seconds
            // basePos.X is -6.
            basePos.X -= (float)gameTime.ElapsedGameTime.TotalSeconds * 3;
            // The angle comes from total game time, so it is set fresh each frame rather than
            // accumulated, and rotOffset staggers the quads. Rotating before translating turns
            // each quad about its corner vertex at the local origin.
            for (int i = 0; i < quads.Count; i++)
                quads[i].world = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds * 1.7f + quads[i].rotOffset) * Matrix.CreateTranslation(quads[i].position + basePos);
            
            for (int i = 0; i < positions.Count; i++)
            {
                // Each chunk's clock advances 12 per second, which drives both its sway and its
                // spin in Draw.
                times[i] += (float)gameTime.ElapsedGameTime.TotalSeconds * 12;
                Vector3 temp = positions[i];
                // The sine term is added to the stored position every frame, so each chunk moves
                // back and forth by at most 0.07 units per frame.
                temp.X += 0.07f*(float)Math.Sin(times[i]);
                positions[i] = temp;
            }
        }

        public void Draw(Camera camera)
        {
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["EyePos"].SetValue(camera.Position);
            effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
            effect.Parameters["WaterTint"].SetValue(0f);
            effect.Parameters["FogTint"].SetValue(0f);
            // Binds the chunk texture once for all ten chunk draws.
            AvatarDash.game.GraphicsDevice.Textures[0] = chunk.texture;
            for (int i = 0; i < positions.Count; i++){
                // Spin uses a tenth of the chunk's clock plus Y times 10, so chunks at different
                // heights start at different angles.
                effect.Parameters["World"].SetValue(Matrix.CreateScale(3.5f)*Matrix.CreateRotationZ(times[i]*0.1f+positions[i].Y*10)*Matrix.CreateTranslation(basePos+positions[i]));
                chunk.mesh.Draw();
            }
            AvatarDash.game.GraphicsDevice.Textures[0] = texture;
            quadEffect.Parameters["View"].SetValue(camera.View);
            quadEffect.Parameters["Projection"].SetValue(camera.Projection);
            // The quads are depth-tested but write no depth, so overlapping quads do not cut into
            // each other.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            quadEffect.Parameters["Fade"].SetValue(1.0f);
            for (int i = 0; i < quads.Count; i++)
            {
                quadEffect.Parameters["World"].SetValue(quads[i].world);
                // Apply runs for every quad so that quad's World matrix is in effect before it is
                // drawn.
                quadEffect.CurrentTechnique.Passes[0].Apply();
                // Four vertices in a triangle strip make the two triangles of the quad.
                AvatarDash.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, quads[i].verts, 0, 2);
            }
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
