using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using EvSharedStruct;

namespace Calvovio.EvGraphics.EvPostEffects
{
    public class EvRadialBlurEffect : DrawableGameComponent
    {
        private RenderTarget2D m_resolve_target;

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

             // The target matches the back buffer size and format, since the scene is drawn into it
             // in place of the back buffer (BeginScene).
             m_resolve_target = new RenderTarget2D(GraphicsDevice,
                                                     pp.BackBufferWidth,
                                                     pp.BackBufferHeight,
                                                     false,
                                                     pp.BackBufferFormat,
                                                     pp.DepthStencilFormat);
             m_resolve_target.ContentLost += OnContentLost;
         }        

        /// <summary>
        /// Sends the scene drawing into the target this effect blurs; call it before the scene is
        /// drawn.
        /// </summary>
        public void BeginScene()
        {
            if (Visible && m_resolve_target != null)
            {
                GraphicsDevice.SetRenderTarget(m_resolve_target);
            }
        }

        public override void Draw(GameTime gameTime)
        {           
            if (Visible) // s'il est visible
            {
                // The scene was drawn into the target (BeginScene), so this component must draw
                // after the scene it blurs; drawing goes back to the back buffer.
                GraphicsDevice.SetRenderTarget(null);

                // The full-screen quad has no depth, so depth testing is turned off here and
                // turned back on below.
                GraphicsDevice.DepthStencilState = DepthStencilState.None;

                // Deferred mode delays drawing until End; the quad is then drawn through the
                // radial blur shader given to Begin.
                m_scene_sprite_batch.Begin(SpriteSortMode.Deferred,
                                           BlendState.Opaque,
                                           null, null, null,
                                           m_radial_blur_effect);


                // The rectangles are fixed at 1280x720 and do not follow the back buffer size used
                // to create the texture.
                m_scene_sprite_batch.Draw(m_resolve_target,
                                          new Rectangle(0, 0, 1280, 720),
                                          new Rectangle(0, 0, 1280, 720),
                                          Color.White);                

                m_scene_sprite_batch.End();

                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }
    }
}
