/*
 * A shark shown as a spinning fin at finPos with a body three units below it, which leaps up when
 * Jump is called. setPosition moves both and clears the jump. Update spins the fin and, during a
 * jump, damps the velocity and pulls it downward, moving the body and its collision sphere. Draw
 * sets offScreen and skips drawing once the fin's bounds leave the view with the fin past the
 * camera on X. One rim effect serves both meshes, so World is set before each mesh is drawn.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace AvatarRun
{
    public class Shark
    {
        MeshTexture shark;
        MeshTexture sharkFins;
        Effect rimLight;
        public Vector3 finPos;
        public Vector3 sharkPos;
        Vector3 jumpVel;
        float finRot;
        bool jumping;
        public bool offScreen;
        BoundingSphere bounds;
        public BoundingSphere collision;

        public Shark(Vector3 pos)
        {
            shark = new MeshTexture();
            sharkFins = new MeshTexture();
            Model temp = AvatarDash.game.Content.Load<Model>("shark");
            shark.mesh = temp.Meshes[0];
            shark.texture = ((BasicEffect)temp.Meshes[0].MeshParts[0].Effect).Texture;
            temp = AvatarDash.game.Content.Load<Model>("sharkFins");
            sharkFins.mesh = temp.Meshes[0];
            sharkFins.texture = ((BasicEffect)temp.Meshes[0].MeshParts[0].Effect).Texture;
            // Copies the fin mesh's bounding sphere and triples its radius to match the scale of 3
            // used for the fin.
            bounds = sharkFins.mesh.BoundingSphere;
            bounds.Radius *= 3;
            rimLight = AvatarDash.game.Content.Load<Effect>("RimEffect");
            shark.mesh.MeshParts[0].Effect = rimLight;
            sharkFins.mesh.MeshParts[0].Effect = rimLight;
            // A small 0.5 sphere for hits; Update moves it to follow the body.
            collision = new BoundingSphere(pos, 0.5f);
            setPosition(pos);
            jumpVel = Vector3.Zero;
            finRot = 0;
        }

        public void setPosition(Vector3 pos)
        {
            finPos = pos;
            sharkPos = pos;
            sharkPos.Y -= 3;
            // Only setPosition moves bounds, so the frustum test in Draw uses the fin's position.
            bounds.Center = pos;
            offScreen = false;
            jumping = false;
            collision.Center = pos;
        }

        public void Update(GameTime gameTime)
        {
            finRot += (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
            if (jumping)
            {
                // Damping and the pull of 1 are applied once per frame, not per second. A starting
                // Y velocity of 34 becomes 31.3 after one frame.
                jumpVel *= 0.95f;
                jumpVel -= Vector3.UnitY * 1.0f;
            }
            sharkPos += jumpVel * (float)gameTime.ElapsedGameTime.TotalSeconds;
            collision.Center = sharkPos;
        }

        public void Jump( float playerSpeed)
        {
            // Only one jump can happen until setPosition clears jumping.
            if (jumping == false)
            {
                jumping = true;
                // The body starts each jump from Y 0.
                sharkPos.Y = 0;
                // Caps the speed at 17, so the launch velocity is at most 34 upward; a player
                // speed of 20 also gives 34.
                if (playerSpeed > 17)
                    playerSpeed = 17;
                jumpVel = Vector3.UnitY * playerSpeed * 2;
                AvatarDash.game.soundBank.PlayCue("roar");

            }
        }

        public void Draw(Camera camera)
        {
            if (camera.Frustum.Contains(bounds) == ContainmentType.Disjoint && finPos.X > camera.Position.X)
            {
                offScreen = true;
                return;
            }

            rimLight.Parameters["Projection"].SetValue(camera.Projection);
            rimLight.Parameters["View"].SetValue(camera.View);
            rimLight.Parameters["EyePos"].SetValue(camera.Position);
            rimLight.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
            rimLight.Parameters["WaterTint"].SetValue(0f);
            // The fin turns about Y at 2 radians per second.
            rimLight.Parameters["World"].SetValue(Matrix.CreateScale(3) * Matrix.CreateRotationY(finRot) * Matrix.CreateTranslation(finPos));
            AvatarDash.game.GraphicsDevice.Textures[0] = sharkFins.texture;
            sharkFins.mesh.Draw();

            // The two Z rotations add up to about 1.57 radians, a quarter turn for the body.
            rimLight.Parameters["World"].SetValue(Matrix.CreateScale(4) * Matrix.CreateRotationZ(3.14f) * Matrix.CreateRotationZ(-1.57f) * Matrix.CreateTranslation(sharkPos));
            AvatarDash.game.GraphicsDevice.Textures[0] = shark.texture;
            shark.mesh.Draw();

        }
        
    }
}
