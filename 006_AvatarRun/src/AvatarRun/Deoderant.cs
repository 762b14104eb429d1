/*
 * Draws a bottle model that spins about its vertical axis, using one mesh, rim-lighting effect and
 * texture held in static fields shared by all instances. Each instance keeps two parallel slots of
 * scale, hit and deletable flags, so slot 0 and slot 1 can shrink or vanish independently while
 * sharing one position, rotation and bounding sphere. Update spins the model and shrinks the hit
 * slots, and Draw(camera, id) renders slot id unless that slot is deletable.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    public class Deoderant
    {
        public Vector3 position;
        private static Texture2D texture;
        private static Effect effect;
        /// <summary>
        /// Null until the first constructor call loads the mesh and effect; later instances reuse
        /// both.
        /// </summary>
        private static Model model = null;
        private int stickType = -1;
        public BoundingSphere collision;
        float rotation;
        public int scoreValue = 25;
        /// <summary>
        /// Each of these lists holds exactly two entries, indexed by the id given to Draw.
        /// </summary>
        List<float> scale = new List<float>();
        public List<bool> deletable = new List<bool>();
        public List<bool> hit = new List<bool>();

        public Deoderant(int type, Vector3 pos, float size)
        {
            if (stickType != type)
            {
                texture = AvatarDash.game.Content.Load<Texture2D>("bottle");
                stickType = type;
            }
            scale.Add(size); scale.Add(size);
            deletable.Add(false); deletable.Add(false);
            hit.Add(false); hit.Add(false);
            position = pos;
            rotation = 0;
            if (model == null)
            {
                model = AvatarDash.game.Content.Load<Model>("bottleMesh");
                effect = AvatarDash.game.Content.Load<Effect>("RimEffect");
                model.Meshes[0].MeshParts[0].Effect = effect;
            }
            collision = model.Meshes[0].BoundingSphere;
            collision.Center = position;
            // The mesh's bounding sphere is scaled by size, so size 0.5 halves its radius; the
            // shrinking in Update does not change it.
            collision.Radius*=size;
        }

        public void Update(GameTime gameTime)
        {
            rotation += 3 * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (hit[0])
            {
                // Shrinks by 10% per call, so ten frames leave about 0.35 of the original size.
                scale[0] *= 0.9f;

            }
            if (hit[1])
            {
                scale[1] *= .9f;
            }
        }

        public void Draw(Camera camera, int id)
        {
            if (deletable[id])
            {
                return;
            }
            effect.Parameters["World"].SetValue(Matrix.CreateScale(scale[id]) * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(position));
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
            effect.Parameters["WaterTint"].SetValue(0f);
            AvatarDash.game.GraphicsDevice.Textures[0] = texture;
            model.Meshes[0].Draw();
        }
    }
}
