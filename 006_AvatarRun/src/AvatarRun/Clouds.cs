using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvatarRun
{
    public class CloudQuad
    {
        //Texture being rendered
        public Texture2D texture;
        //Position on screen
        public Vector2 position;
        //Array of vertex points
        public VertexPositionTexture[] verts = new VertexPositionTexture[4];

        //Create new cloud quad
        public CloudQuad(string texName, Vector2 pos, Vector3 size, Vector4 uvs)
        {
            //Load texture
            texture = AvatarDash.game.Content.Load<Texture2D>(texName);
            //Set vertex positions based on size
            verts[0].Position = new Vector3(0, 0, 0);
            verts[1].Position = new Vector3(size.X, 0, 0);
            verts[2].Position = new Vector3(0, size.Y, 0);
            verts[3].Position = new Vector3(size.X, size.Y, 0);
            //Set texture coordinates from UVs
            verts[0].TextureCoordinate = new Vector2(uvs.X, uvs.Y); //Top Left
            // The second vertex sits at (size.X, 0) but takes its U from uvs.X and V from uvs.W,
            // so the UV layout is not the usual left-to-right mapping.
            verts[1].TextureCoordinate = new Vector2(uvs.X, uvs.W); //Top Right
            verts[2].TextureCoordinate = new Vector2(uvs.Z, uvs.Y); //Bottom Left
            verts[3].TextureCoordinate = new Vector2(uvs.Z, uvs.W); //Bottom Right
            //Set position
            position = pos;
        }
    }

    /// <summary>
    /// Four cloud meshes drifting right across the sky, each with its own texture, position and
    /// speed.
    /// </summary>
    public class Clouds
    {
        //Effect used to alpha blend clouds into background
        Effect effect;
        //Create a list of meshtextures
        List<MeshTexture> clouds = new List<MeshTexture>();
        //Create a list of vectors for cloud positions
        List<Vector3> positions = new List<Vector3>();
        //Create a list of vectors for cloud velocities
        List<Vector3> velocities = new List<Vector3>();
        //Vertex declaration
        VertexDeclaration vertDec;

        /// <summary>
        /// All four entries share the one mesh from the model, so setting its effect once per loop
        /// touches the same part every time.
        /// </summary>
        public Clouds(ContentManager Content)
        {
            //Effect used to blend the clouds
            effect = AvatarDash.game.Content.Load<Effect>("SimpleEffect");

            //Load cloud model
            Model model = Content.Load<Model>("cloud");

            //Loop 4 times creating clouds
            for (int i = 0; i < 4; i++)
            {
                //Meshtexture to be added to the cloud list
                MeshTexture m = new MeshTexture();
                //Add mesh from loaded cloud model to MeshTexture mesh
                m.mesh = model.Meshes[0];
                //Set effect
                m.mesh.MeshParts[0].Effect = effect;
                //Load cloud texture
                m.texture = Content.Load<Texture2D>("cloud" + (i + 1));
                //Add cloud mesh to list
                clouds.Add(m);
                //Set position for cloud
                positions.Add(new Vector3(-30 - AvatarDash.game.random.Next(10), AvatarDash.game.random.Next(15), 0));
                //Set velocity for cloud
                velocities.Add(new Vector3((AvatarDash.game.random.Next(10) + 1) * 0.1f, 0, 0));
            }

            //Create vertex declaration
            vertDec = VertexPositionTexture.VertexDeclaration;
            
        }

        public void Update(GameTime gameTime)
        {
            // The count of 4 must match the number of clouds added in the constructor, or indexing
            // the lists fails.
            for (int i = 0; i < 4; i++)
            {
                //Update each clouds position based on 
                //Time and velocity
                positions[i] = positions[i] + (velocities[i] * (float)gameTime.ElapsedGameTime.TotalSeconds);

                //Reset position when off screen
                if (positions[i].X > 30)
                {
                    // Velocities are always positive in X, so this check catches a cloud that has
                    // drifted past 30 on the right; respawns land in X from -39 to -30, Y from 0
                    // to 14, and unlike the constructor also get a Z from 0 to 14.
                    positions[i] = new Vector3(-30 - AvatarDash.game.random.Next(10), AvatarDash.game.random.Next(15), AvatarDash.game.random.Next(15));
                }
            }
        }

        public void Draw(Camera camera)
        {
            //Set view and projection matrices
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);

            //Set fade param to full
            effect.Parameters["Fade"].SetValue(1.0f);

            // Blending is turned on and left on after drawing; depth writes are off so overlapping
            // transparent clouds do not hide each other.
            AvatarDash.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Each cloud is scaled by 2, moved to follow the camera's X, then turned about -90
            // degrees on X, so the offset is applied before the rotation.
            for (int i = 0; i < 4; i++)
            {
                //Set world matrix
                effect.Parameters["World"].SetValue(Matrix.CreateScale(2)
                    * Matrix.CreateTranslation(new Vector3(camera.Position.X, 0, 0) + positions[i])
                    * Matrix.CreateRotationX(-1.57f));

                AvatarDash.game.GraphicsDevice.Textures[0] = clouds[i].texture;

                clouds[i].mesh.Draw();
            }

            // Depth writes go back on so later opaque geometry sorts correctly.
            AvatarDash.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
