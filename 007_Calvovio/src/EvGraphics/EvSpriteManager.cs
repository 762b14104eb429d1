/*
 * Queues sprite draw requests during a frame and draws them all in one SpriteBatch pass when the
 * game component draws. Each request is a pooled EvSpriteToRender, filled by one of the
 * AddSpriteToRender overloads and appended to a list in call order, which is also the drawing
 * order. Draw scales everything from a 1280x720 layout to the engine's game size and leaves the
 * list untouched. ClearSpriteToRenderList must be called to return the entries to the static pool
 * and empty the queue; until then the same sprites are drawn again each frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;



using Calvovio.EvResource;
using Calvovio.EvMemory;


namespace Calvovio.EvGraphics
{
    internal class EvSpriteManager : DrawableGameComponent
    {
        #region CLASS: EvSpriteToRender
        /// <summary>
        /// One queued draw call. Instances are reused through the pool, so each SetParameters
        /// overload overwrites every field, and the short form resets rotation and pivot to zero.
        /// </summary>
        private class EvSpriteToRender
        {
            #region STRUCT_VAR RC_Struct_EvSpriteToRender: all members are put to public for an easier use
            public EvTexture m_texture;
            public Rectangle m_destination_rectangle;
            public Rectangle m_source_rectangle;
            public Color m_color;
            public SpriteBlendMode m_blend_mode;
            public float m_rotation;
            public Vector2 m_rotation_pivot_point;
            #endregion


            public EvSpriteToRender()
            {
            }

            public void SetParameters(EvTexture a_texture, Rectangle a_destination_rect, Rectangle a_source_rect, Color a_color, SpriteBlendMode a_blend_mode)
            {
                m_texture = a_texture;
                m_destination_rectangle = a_destination_rect;
                m_source_rectangle = a_source_rect;
                m_color = a_color;
                m_blend_mode = a_blend_mode;
                m_rotation = 0.0f;
                m_rotation_pivot_point = Vector2.Zero;
            }

            public void SetParameters(EvTexture a_texture, Rectangle a_destination_rect, Rectangle a_source_rect, Color a_color, SpriteBlendMode a_blend_mode,
                                        float a_rotation, Vector2 a_rotation_pivot_point)
            {
                m_texture = a_texture;
                m_destination_rectangle = a_destination_rect;
                m_source_rectangle = a_source_rect;
                m_color = a_color;
                m_blend_mode = a_blend_mode;
                m_rotation = a_rotation;
                m_rotation_pivot_point = a_rotation_pivot_point;
            }

            /// <summary>
            /// Skips the draw when there is no texture, when its XNA texture is missing or
            /// disposed, or when the colour is fully transparent. The sprite is drawn with no
            /// flipping at layer depth zero.
            /// </summary>
            public void Render(SpriteBatch a_sprite_batch)
            {
                if (m_texture != null && m_texture.XnaTexture != null && !m_texture.XnaTexture.IsDisposed && m_color.A != 0)
                {
                    a_sprite_batch.Draw(m_texture.XnaTexture, m_destination_rectangle, m_source_rectangle, m_color, m_rotation, m_rotation_pivot_point, SpriteEffects.None, 0.0f);
                }
            }
        }
        #endregion // CLASS: EvSpriteToRender

        #region OBJECT_VAR: sprite_to_render_pool
        /// <summary>
        /// Pool of -EvSpriteToRender-s
        /// </summary>
        private static EvPool<EvSpriteToRender> m_sprite_to_render_pool = new EvPool<EvSpriteToRender>(100);
        #endregion 
        
        private SpriteBatch m_sprite_batch;
        private EvEngine m_engine;

        #region OBJECT_VAR: m_sprites_list
        /// <summary>
        /// List of sprite to be rendered.
        /// </summary>
        private List<EvSpriteToRender> m_sprites_list = new List<EvSpriteToRender>();
        #endregion

        public EvSpriteManager(EvEngine an_engine)
            : base(an_engine.Game)
        {
            m_engine = an_engine;
        }

        /// <summary>
        /// Creates the batch only if none exists, so repeated LoadContent calls keep the same
        /// batch. UnloadContent disposes the batch and nulls the field, so the next LoadContent
        /// builds a new one for the current device.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            if (m_sprite_batch == null)
            {
                m_sprite_batch = new SpriteBatch(this.Game.GraphicsDevice);
            }
        }

        protected override void UnloadContent()
        {
            m_sprites_list.Clear();
            if (m_sprite_batch != null)
            {
                m_sprite_batch.Dispose();
                m_sprite_batch = null;
            }
            base.UnloadContent();
        }
        
        #region Methods
        internal SpriteBatch SpriteManagerBatch
        {
            get { return m_sprite_batch; }
        }        

        public void AddSpriteToRender(EvTexture a_texture, Rectangle a_destination_rect, Rectangle a_source_rect, Color a_color, SpriteBlendMode a_blend_mode)
        {
            EvSpriteToRender to_render = m_sprite_to_render_pool.Fetch();
            to_render.SetParameters(a_texture, a_destination_rect, a_source_rect, a_color, a_blend_mode);
            m_sprites_list.Add(to_render);
        }

        public void AddSpriteToRender(EvTexture a_texture, Rectangle a_destination_rect, Rectangle a_source_rect, Color a_color, SpriteBlendMode a_blend_mode,
                                        float a_rotation, Vector2 a_rotation_pivot_point)
        {
            EvSpriteToRender to_render = m_sprite_to_render_pool.Fetch();
            to_render.SetParameters(a_texture, a_destination_rect, a_source_rect, a_color, a_blend_mode, a_rotation, a_rotation_pivot_point);
            m_sprites_list.Add(to_render);
        }

        /// <summary>
        /// Draws the whole texture through its TextureRectangle, untinted in white.
        /// </summary>
        internal void AddSpriteToRender(EvTexture a_texture, Rectangle a_dest_rect)
        {
            EvSpriteToRender to_render = m_sprite_to_render_pool.Fetch();
            to_render.SetParameters(a_texture, a_dest_rect, a_texture.TextureRectangle, Color.White, SpriteBlendMode.None);
            m_sprites_list.Add(to_render);
        }

        /// <summary>
        /// Uses the same full-texture source, but with the caller's colour and blend mode.
        /// </summary>
        internal void AddSpriteToRender(EvTexture a_texture, Rectangle a_dest_rect, Color a_color, SpriteBlendMode a_blend_mode)
        {
            EvSpriteToRender to_render = m_sprite_to_render_pool.Fetch();
            to_render.SetParameters(a_texture, a_dest_rect, a_texture.TextureRectangle, a_color, a_blend_mode);
            m_sprites_list.Add(to_render);
        }

        /// <summary>
        /// Clears the queue in both paths, but disposes the batch only when called from Dispose
        /// rather than from a finalizer, following the standard dispose pattern.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_sprites_list != null)
            {
                m_sprites_list.Clear();
            }
            if (disposing)
            {
                if (m_sprite_batch != null)
                {
                    m_sprite_batch.Dispose();
                }
                m_sprite_batch = null;
            }
            base.Dispose(disposing);
        }

        public override void Draw(GameTime gameTime)
        {
            // no need to do anything if there is no sprite
            if (m_sprites_list.Count == 0)
            {
                return;
            }

            // adjust the matrix
            Matrix scale_matrix = Matrix.CreateScale(new Vector3(m_engine.GameWidth / 1280f, m_engine.GameHeight / 720f, 1));

            // Sprites are placed in a 1280x720 layout, and the scale maps that layout to the game
            // size. For example, a 1920x1080 game gives 1.5 on both axes, and a 640x360 game gives
            // 0.5. Deferred mode keeps the list order, and every sprite in the pass shares the
            // NonPremultiplied blend state.
            m_sprite_batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, scale_matrix);

            for (int i = 0; i < m_sprites_list.Count; ++i)
            {
                var sprite_to_render = m_sprites_list[i];
                sprite_to_render.Render(m_sprite_batch);
            }

            m_sprite_batch.End();
        }

        /// <summary>
        /// Returns each queued entry to the shared pool so later AddSpriteToRender calls can reuse
        /// it, then empties the queue.
        /// </summary>
        public void ClearSpriteToRenderList()
        {
            for (int i = 0; i < m_sprites_list.Count; ++i)
            {
                m_sprite_to_render_pool.Return(m_sprites_list[i]);
            }
            m_sprites_list.Clear();
        }
        #endregion
    }
}
