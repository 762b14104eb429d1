/*
 * Animates three octopus arms as wavy, textured ribbons and draws them. The constructor lays out
 * each arm as a straight line of 40 points, with its own rotation and wave phase. Update moves
 * every point up and down on a sine wave, then rebuilds each arm's vertex list. Draw renders each
 * list as a triangle strip. Update must run before Draw, because the vertex lists start empty and
 * Draw skips any list with two or fewer vertices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace AvatarRun
{
    public class Octopus
    {
        //vertex stuff
        Texture2D texture;
        VertexDeclaration vertDec;
        Effect effect;

        //octo...stuff
        List<float> baseRotation = new List<float>();
        List<float> baseTime = new List<float>();
        List<Vector3> basePos = new List<Vector3>();
        List<List<Vector3>> arms = new List<List<Vector3>>();
        List<List<VertexPositionTexture>> verts = new List<List<VertexPositionTexture>>();

        public Octopus()
        {
            vertDec = VertexPositionTexture.VertexDeclaration;
            float length = 20;

            baseRotation.Add(0.4f);
            baseRotation.Add(-0.1f);
            baseRotation.Add(0.0f);
            for (int j = 0; j < 3; j++)
            {
                basePos.Add(new Vector3(8, 7, 0));
                List<Vector3> newArm = new List<Vector3>();
                for (int i = 0; i < 40; i++)
                {
                    // Points are spaced length/40 = 0.5 apart, running from X = 0 to X = -19.5 at
                    // i = 39.
                    newArm.Add(-Vector3.UnitX * ((float)i / 40f) * length);
                }
                arms.Add(newArm);
                verts.Add(new List<VertexPositionTexture>());
                // Phases of 0, 1.57 and 3.14 put the arms about a quarter wave apart, so they
                // don't move in step.
                baseTime.Add(j * 1.57f);
            }
            effect = AvatarDash.game.Content.Load<Effect>("SimpleEffect");
            texture = AvatarDash.game.Content.Load<Texture2D>("octopusArm");
        }

        public void Update(GameTime gameTime)
        {            
            for (int j = 0; j < arms.Count; j++)
            {
                for (int i = 0; i < arms[j].Count; i++)
                {
                    Vector3 pos = arms[j][i];
                    // Y is replaced outright rather than offset, while X never changes after
                    // construction. The pos.X * 0.5 term makes the wave travel along the arm.
                    pos.Y = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4 + baseTime[j] + pos.X * 0.5f);
                    arms[j][i] = pos;
                }
            }
            setupVerts();

        }


        void setupVerts()
        {
            for (int j = 0; j < arms.Count; j++)
            {
                verts[j].Clear();
                // Each segment yields one pair of vertices, so 40 points give 39 pairs (78
                // vertices); the last point only supplies the direction of the final segment.
                for (int i = 0; i < arms[j].Count - 1; i++)
                {
                    Vector3 wind = -Vector3.UnitZ;
                    Vector3 up;
                    Vector3 current = arms[j][i];
                    Vector3 next = arms[j][i + 1];
                    Vector3.Subtract(ref next, ref current, out up);
                    // This guards against normalizing a zero-length segment, which would produce
                    // NaN.
                    if (up.Length() != 0)
                        up.Normalize();
                    Vector3 side;
                    // Crossing the segment direction with -Z gives a unit vector perpendicular to
                    // it within the XY plane, so the ribbon is 2 units wide.
                    Vector3.Cross(ref up, ref wind, out side);
                    VertexPositionTexture point = new VertexPositionTexture();
                    VertexPositionTexture point2 = new VertexPositionTexture();
                    point.Position = arms[j][i] + side;
                    point2.Position = arms[j][i] - side;
                    // Z is overridden per arm (1.0, 1.25, 1.5) so the arms sit on separate layers.
                    point.Position.Z = 1.0f + j * 0.25f;
                    point2.Position.Z = 1.0f + j * 0.25f;

                    // U runs from 0 at i = 0 to 1 at i = 38, the last pair, because Count - 2 =
                    // 38.
                    point.TextureCoordinate = new Vector2((float)i / (arms[j].Count - 2), 1);
                    point2.TextureCoordinate = new Vector2(point.TextureCoordinate.X, 0);

                    verts[j].Add(point);
                    verts[j].Add(point2);
                }
            }
        }


        public void Draw(Camera camera)
        {

            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["Fade"].SetValue(1.0f);
            AvatarDash.game.GraphicsDevice.Textures[0] = texture;
            AvatarDash.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // Depth is tested but not written, so overlapping blended arms don't cut each other
            // out. The default state is restored after the loop.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            for (int j = 0; j < arms.Count; j++)
            {
                if (verts[j].Count > 2)
                {
                    effect.Parameters["World"].SetValue(Matrix.CreateRotationZ(baseRotation[j]) * Matrix.CreateTranslation(basePos[j]));
                    effect.Techniques[0].Passes[0].Apply();
                    // A strip of 78 vertices draws 78 - 2 = 76 triangles.
                    AvatarDash.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, verts[j].ToArray(), 0, verts[j].Count - 2);
                }
            }

            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
