/*
 * A coconut or cheese obstacle that drops from its start height to targetHeight and then stays
 * where it lands. Model, texture and effect are static, so every instance shares the content
 * loaded last. Once falling is set, Update moves the obstacle down 25 units per second. On landing
 * it plays a sound, adds a dust emitter to each player and stops the cue started by playFall, so
 * playFall must run before the obstacle lands.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
namespace AvatarRun
{
    public class FallingObstacle
    {
        static Model model;
        public BoundingSphere collision;
        static Texture2D texture;
        static Effect effect;
        public Vector3 position;
        public float targetHeight;
        public bool falling;
        public bool alreadyFell;
        int type = -1;
        Cue fallCue;

        /// <summary>
        /// Holds one flag per player. Both start false, and Draw skips the obstacle for any player
        /// whose flag is set.
        /// </summary>
        public List<bool> deletable = new List<bool>();//player 0, player 1

        public FallingObstacle(int type, Vector3 pos, float target)
        {
            if (this.type != type)
            {
                // Type 0 loads the coconut; any other value loads the cheese.
                if (type == 0)
                {
                    model = AvatarDash.game.Content.Load<Model>("coconutMesh");
                    texture = AvatarDash.game.Content.Load<Texture2D>("coconut");
                }
                else
                {
                    model = AvatarDash.game.Content.Load<Model>("cheese");
                    texture = AvatarDash.game.Content.Load<Texture2D>("cheeseTex");
                }

                this.type = type;
                effect = AvatarDash.game.Content.Load<Effect>("RimEffect");
                // Sets the rim effect on the shared static model, so the change applies to all
                // instances.
                model.Meshes[0].MeshParts[0].Effect = effect;
            }
            deletable.Add(false);
            deletable.Add(false);

            position = pos;
            targetHeight = target;
            // Copies the mesh's bounding sphere and enlarges it 5 times to match the scale of 5
            // used in Draw.
            collision = model.Meshes[0].BoundingSphere;
            collision.Center = position;
            collision.Radius *= 5.0f;
            alreadyFell = false;
        }

        public void playFall()
        {
            fallCue = AvatarDash.game.soundBank.GetCue("rockFall");
            fallCue.Play();
        }

        public void Update(GameTime gameTime)
        {
            if (falling)
            {
                // Set on the first falling frame and never cleared here.
                alreadyFell = true;
                position.Y -= (float)gameTime.ElapsedGameTime.TotalSeconds * 25;
                collision.Center = position;
                // Clamps to the target so the obstacle does not overshoot. At 30 frames per second
                // each step is about 0.83 units.
                if (position.Y <= targetHeight)
                {
                    position.Y = targetHeight;
                    falling = false;
                    AvatarDash.game.soundBank.PlayCue("rockLand");
                    // Theme 0 gets sand particles and any other theme gets snow: 10 particles at
                    // speed 2, size 1, fading at rate 2, with gravity.
                    for (int i = 0; i < AvatarDash.game.players.Count; i++)
                        if (AvatarDash.game.menus.selectedTheme == 0)
                            AvatarDash.game.players[i].particleEmitters.Add(new ParticleEmitter(position, "particle_sand", 2, 10, 1f, true, false, 2.0f, true));
                        else AvatarDash.game.players[i].particleEmitters.Add(new ParticleEmitter(position, "particle_snow", 2, 10, 1f, true, false, 2.0f, true));
                    fallCue.Stop(AudioStopOptions.Immediate);
                }
            }
        }

        public void Draw(Camera camera, int id)
        {
            if (deletable[id])
                return;
            
            // Scales by 5 to match the collision radius and turns the model a quarter turn about
            // X.
            effect.Parameters["World"].SetValue(Matrix.CreateScale(5)*Matrix.CreateRotationX(-1.57f) * Matrix.CreateTranslation(position));
            effect.Parameters["View"].SetValue(camera.View);
            effect.Parameters["Projection"].SetValue(camera.Projection);
            effect.Parameters["LightDir"].SetValue(new Vector3(0, 1, -1));
            effect.Parameters["WaterTint"].SetValue(0f);
            AvatarDash.game.GraphicsDevice.Textures[0] = texture;
            model.Meshes[0].Draw();   
        }
    }
}
