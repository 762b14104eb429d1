/*
 * Releases a burst of particles from one point, then moves, fades and draws them as camera-facing
 * quads. The constructor gives each particle a random direction with length speed. Update moves
 * the particles by their velocity plus a steady downward drift when gravity is on, and lowers each
 * scale by fadeRate per second. Draw uses that scale as the Fade value, the size, or both.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace AvatarRun
{
    public class ParticleEmitter
    {
        List <Particle> particles = new List<Particle>();
        Texture2D texture;
        Effect effect;
        VertexDeclaration vertDec;
        public Vector3 position;
        float fadeRate;
        Vector3 gravity; 

        public ParticleEmitter(Vector3 pos, string textureName, float speed, int quantity, float size, bool fade, bool shrink, float fadeRate, bool useGravity)
        {
            
            Vector3 vel = Vector3.UnitY;
            for (int i = 0; i < quantity; i++){
                // Each component is drawn from -50 to 49 before normalizing, which gives a random
                // direction.
                vel.X = AvatarDash.game.random.Next(100) - 50;
                vel.Y = AvatarDash.game.random.Next(100) - 50;
                vel.Z = AvatarDash.game.random.Next(100) - 50;

                // If all three components come out zero, UnitZ is used instead, since a zero
                // vector cannot be normalized.
                if (vel.LengthSquared() == 0)
                    vel = Vector3.UnitZ;
                else vel.Normalize();
                // After normalizing, the velocity's length equals speed; with speed 2 a particle
                // travels 2 units per second.
                vel.X *= speed;
                vel.Y *= speed;
                vel.Z *= speed;

                Particle p = new Particle(pos, vel, size, fade, shrink);
                particles.Add(p);
            }

            texture = AvatarDash.game.Content.Load<Texture2D>(textureName);
            effect = AvatarDash.game.Content.Load<Effect>("SimpleEffect");
            position = pos;
            this.fadeRate = fadeRate;
            if (useGravity)
                gravity = -Vector3.UnitY;
            else gravity = Vector3.Zero;

            vertDec = VertexPositionTexture.VertexDeclaration;
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                particles[i].quad.position += particles[i].velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Gravity moves the particle a fixed one unit per second downward and is never
                // added into velocity, so the drop is linear rather than accelerating.
                particles[i].quad.position += gravity * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // With fadeRate 2, scale goes from 1 to 0 in half a second and keeps falling after
                // that.
                particles[i].scale -= fadeRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        public void Draw(Camera camera)
        {

            AvatarDash.game.GraphicsDevice.Textures[0] = texture;
            effect.Parameters["View"].SetValue(camera.View);

            effect.Parameters["Projection"].SetValue(camera.Projection);
            // Particles are depth-tested but write no depth, so they do not hide each other.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            for (int i = 0; i < particles.Count; i++){
                if (particles[i].fade)
                    effect.Parameters["Fade"].SetValue(particles[i].scale);
                else
                    effect.Parameters["Fade"].SetValue(1.0f);

                // Shrinking scales the quad before CreateBillboard turns it to face the camera at
                // the particle's position.
                if (particles[i].shrink)
                    effect.Parameters["World"].SetValue(Matrix.CreateScale(particles[i].scale) * Matrix.CreateBillboard(particles[i].quad.position, camera.Position, camera.Up, camera.Direction));
                else
                    effect.Parameters["World"].SetValue(Matrix.CreateBillboard(particles[i].quad.position, camera.Position, camera.Up, camera.Direction));
                // Each particle gets its own Apply so the World and Fade values just set are
                // applied before drawing.
                effect.CurrentTechnique.Passes[0].Apply();
                AvatarDash.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, particles[i].quad.verts, 0, 2);
            }
            // Restores the default state so later draws write depth again.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            
        }
    }
}
