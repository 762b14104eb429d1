using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using EvSharedStruct;

namespace Calvovio.EvGraphics.EvPostEffects
{
    public class EvRadialBlurEffect : DrawableGameComponent
    {
        private ResolveTexture2D m_resolve_target;

        private Effect m_radial_blur_effect;

        private SpriteBatch m_scene_sprite_batch;

        public EvRadialBlurEffect(Game game)
        : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            m_scene_sprite_batch = new SpriteBatch(GraphicsDevice);
            m_radial_blur_effect = Game.Content.Load<Effect>(Path.Combine(EvDirectories.ContentShaderDirectory, "RadialBlur"));

            CreatesTargets();

            base.LoadContent();
        }

        /// <summary>
        /// Each resource is disposed and set to null, so calling this twice does no harm.
        /// </summary>
        protected override void UnloadContent()
        {
            if (m_scene_sprite_batch != null)
            {
                m_scene_sprite_batch.Dispose();
                m_scene_sprite_batch = null;
            }

            if (m_radial_blur_effect != null)
            {
                m_radial_blur_effect.Dispose();
                m_radial_blur_effect = null;
            }

            if (m_resolve_target != null)
            {
                m_resolve_target.Dispose();
                m_resolve_target = null;
            }

            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

         /// <summary>
         /// Rebuilds the capture texture when the device loses its contents. Only this component's
         /// own texture is handled.
         /// </summary>
         private void OnContentLost(object a_sender, EventArgs an_events_arg)
         {
             // texture has lost context

             if (a_sender == m_resolve_target)
             {
                 m_resolve_target.Dispose();
                 CreatesTargets();
             }
         }

         private void CreatesTargets()
         {
             PresentationParameters pp = GraphicsDevice.PresentationParameters;

             // The texture matches the back buffer size and format, because ResolveBackBuffer
             // requires that match.
             m_resolve_target = new ResolveTexture2D(GraphicsDevice,
                                                     pp.BackBufferWidth,
                                                     pp.BackBufferHeight,
                                                     1,
                                                     pp.BackBufferFormat);
             m_resolve_target.ContentLost += OnContentLost;
         }        

        public override void Draw(GameTime gameTime)
        {           
            if (Visible) // s'il est visible
            {
                // Copies the already rendered back buffer into the texture, so this component must
                // draw after the scene it blurs.
                GraphicsDevice.ResolveBackBuffer(m_resolve_target);                

                // The full-screen quad has no depth, so depth testing is turned off here and
                // turned back on below.
                GraphicsDevice.RenderState.DepthBufferEnable = false;                               

                EffectPass effect_pass = m_radial_blur_effect.CurrentTechnique.Passes[0];

                // SaveStateMode.SaveState restores the render states that the sprite batch changes
                // when End is called.
                m_scene_sprite_batch.Begin(SpriteBlendMode.None,
                                           SpriteSortMode.Deferred,
                                           SaveStateMode.SaveState);

                // The effect and its first pass are begun inside the batch, and Deferred mode
                // delays drawing until End. The quad is then drawn through the radial blur shader.
                m_radial_blur_effect.Begin();
                effect_pass.Begin();


                // The rectangles are fixed at 1280x720 and do not follow the back buffer size used
                // to create the texture.
                m_scene_sprite_batch.Draw(m_resolve_target,
                                          new Rectangle(0, 0, 1280, 720),
                                          new Rectangle(0, 0, 1280, 720),
                                          Color.White);                

                effect_pass.End();
                m_radial_blur_effect.End();

                m_scene_sprite_batch.End();

                GraphicsDevice.RenderState.DepthBufferEnable = true;                                        
            }
        }
    }
}
