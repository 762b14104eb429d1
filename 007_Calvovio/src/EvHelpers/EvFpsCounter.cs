/*
 * Measures and draws frames per second. Draw counts frames, and Update adds elapsed milliseconds;
 * once more than a second has gathered, Update turns the count into a rate shown by the next
 * Draws. All state is static, so every instance shares one count, font, sprite batch and content
 * manager, and the rate is readable through FPS without an instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using EvSharedStruct;

namespace Calvovio.EvHelpers
{
    class EvFpsCounter : DrawableGameComponent
    {
        const string FONT_NAME = "console";
        private static int m_current_frame_count = 0;

        /// <summary>
        /// Reported until the first window of over one second closes.
        /// </summary>
        private static int m_last_fps = 60;

        private static float m_start_time = 0;
        private static float m_total_time = 0;

        private static SpriteFont m_fps_font = null;
        private static SpriteBatch m_fps_sprite_batch = null;
        private static ContentManager m_content_manager = null;

        //-------------------------
        public static int FPS { get { return m_last_fps; } }
        //-------------------------
        public EvFpsCounter(EvEngine an_engine)
            : base(an_engine.Game)
        {
        }

        //-------------------------
        public override void Update(GameTime gameTime)
        {
            ComputeFPS(gameTime);

            base.Update(gameTime);
        }

        //-------------------------
        private void ComputeFPS(GameTime gameTime)
        {
            m_total_time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Current time - last 'stored' time has gone over a second
            if ((m_total_time - m_start_time) > 1000)
            {
                // Frames are divided by the actual window length: 58 frames over 1010 ms give
                // 57.4, truncated to 57.
                m_last_fps = (int)((m_current_frame_count * 1000) / (m_total_time - m_start_time));

                // Reset frame count
                m_current_frame_count = 0;

                // Update the start time counter
                m_start_time = m_total_time;
            }
        }

        //-------------------------
        public override void Draw(GameTime gameTime)
        {
            // Frames are counted when drawn, not when updated, so frames whose draw is skipped
            // lower the rate.
            m_current_frame_count++;

            // Draw it
            string fps = string.Format("fps: {0}", m_last_fps.ToString());
            m_fps_sprite_batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            m_fps_sprite_batch.DrawString(m_fps_font, fps, new Vector2(64, 32), Color.White);
            m_fps_sprite_batch.End();
            base.Draw(gameTime);
        }

        protected override void LoadContent()
        {
            // The content manager and sprite batch are created only when missing, while the font
            // is reloaded on every LoadContent.
            if (m_content_manager == null)
            {
                m_content_manager = new ContentManager(Game.Services);
            }
            if (m_fps_sprite_batch == null)
            {
                m_fps_sprite_batch = new SpriteBatch(Game.GraphicsDevice);
            }

            m_fps_font = m_content_manager.Load<SpriteFont>(Path.Combine(EvDirectories.ContentFontDirectory, FONT_NAME));

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (m_content_manager != null)
            {
                m_content_manager.Unload();
            }

            if (m_fps_sprite_batch != null)
            {
                m_fps_sprite_batch.Dispose();
                // Nulling the batch lets the next LoadContent create a new one; Draw needs
                // LoadContent to have run first.
                m_fps_sprite_batch = null;
            }
            base.UnloadContent();
        }
    }
}
