/*
 * Draws a texture cropped to a fraction of its size so that it reads as a filling bar.
 * ProgressStatus holds that fraction, and Orientation and Direction choose how the crop is laid
 * out. Each RenderOnScreen overload shrinks both the texture region and the on-screen rectangle by
 * the fraction. It then queues the result with the engine's sprite manager instead of drawing at
 * once. Every overload reads the fields at call time, so set the fraction and layout before
 * calling it.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Calvovio.EvGraphics.Ev2DItems
{
    public class EvProgressBar : EvTexture
    {
        /// <summary>
        /// Starts at 1, so a bar that is rendered before any update shows in full.
        /// </summary>
        float m_progress_status = 1;
        /// <summary>
        /// Defaults to Vertical, the first member, until the write-only Orientation property sets
        /// it.
        /// </summary>
        EvProgressBarOrientation m_orientation;
        /// <summary>
        /// Defaults to Straight, the first member, until the write-only Direction property sets it.
        /// </summary>
        EvProgressBarDirection m_direction;

        /// <summary>
        /// Every name other than Vertical has the Horizontal value, so any of them, Left included,
        /// takes the horizontal branch. Which end the bar fills from is set by Direction, not by
        /// these names.
        /// </summary>
        public enum EvProgressBarOrientation
        {
            Vertical,
            Horizontal,

            // Names the games use for a bar filling sideways.
            HORIZONTAL = Horizontal,
            Right = Horizontal,
            RIGHT = Horizontal,
            RIGHT_ORIENTATION = Horizontal,
            Left = Horizontal,
        }

        /// <summary>
        /// Straight grows a vertical bar upward from its anchor and a horizontal bar rightward from
        /// its left edge. Reverse grows a vertical bar downward and a horizontal bar leftward from
        /// its right edge. RIGHT compares equal to Straight.
        /// </summary>
        public enum EvProgressBarDirection
        {
            Straight,
            Reverse,

            // Name the games use for a bar filling the usual way.
            RIGHT = Straight,
        }

        public EvProgressBarOrientation Orientation
        {
            set { m_orientation = value; }
        }

        public EvProgressBarDirection Direction
        {
            set { m_direction = value; }
        }

        /// <summary>
        /// Progress, clamped between 0 and 1
        /// </summary>
        public float ProgressStatus
        {
            get { return m_progress_status; }
            // Out-of-range values are pinned: 1.4 stores 1 and -0.2 stores 0. The factor
            // multiplied into every crop below therefore stays between 0 and 1.
            set { m_progress_status = MathHelper.Clamp(value, 0, 1); }
        }

        /// <summary>
        /// The base class handles the file name and screen manager; the bar adds no setup of its
        /// own.
        /// </summary>
        public EvProgressBar(string a_file_name, Calvovio.EvGameState.EvScreenManager a_screen_manager)
            : base(a_file_name, a_screen_manager)
        {
        }

        /// <summary>
        /// Draws at the texture's own size with a white tint and alpha blending. In the
        /// vertical-straight case a_position is the bar's bottom edge. In every other case it is
        /// the top-left corner of the full-size bar.
        /// </summary>
        public override void RenderOnScreen(Point a_position)
        {
            if (this.m_orientation == EvProgressBarOrientation.Vertical)
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    // Example: texture height 100 and progress 0.25 give a 25-pixel strip from
                    // Y-25 to Y. It shows the bottom 25 rows of the texture, starting at source Y
                    // 75.
                    Rectangle destination_rect = new Rectangle(a_position.X, a_position.Y - (int)(m_progress_status * m_xna_texture.Height), m_xna_texture.Width, (int)(m_xna_texture.Height * m_progress_status));
                    Rectangle source_rect = new Rectangle(0, (int)(m_xna_texture.Height * (1 - m_progress_status)), m_xna_texture.Width, (int)(m_xna_texture.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
                else
                {
                    Rectangle destination_rect = new Rectangle(a_position.X, a_position.Y, m_xna_texture.Width, (int)(m_xna_texture.Height * m_progress_status));
                    // The source starts at the texture's bottom edge with a negative height. For
                    // height 100 and progress 0.25 that is source Y 100 with height -25, while the
                    // destination is the 25 rows starting at a_position.Y.
                    Rectangle source_rect = new Rectangle(0, m_xna_texture.Height, m_xna_texture.Width, -(int)(m_xna_texture.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
            }
            else
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    // Casts truncate, so a width of 200 at progress 0.999 gives 199 pixels. The
                    // bar reaches full width only at exactly 1.
                    int width = (int)(m_xna_texture.Width * m_progress_status);
                    Rectangle destination_rect = new Rectangle(a_position.X, a_position.Y, width, m_xna_texture.Height);
                    Rectangle source_rect = new Rectangle(0, 0, (int)(m_xna_texture.Width * m_progress_status), m_xna_texture.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
                else
                {
                    int width = (int)(m_xna_texture.Width * m_progress_status);
                    // The bar's right end stays at a_position.X plus the texture width. Width 200
                    // at progress 0.3 gives a 60-pixel strip starting at X+140, showing texture
                    // columns 140 to 199.
                    Rectangle destination_rect = new Rectangle(a_position.X + m_xna_texture.Width - width, a_position.Y, width, m_xna_texture.Height);
                    Rectangle source_rect = new Rectangle(m_xna_texture.Width - width, 0, width, m_xna_texture.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
            }
        }

        /// <summary>
        /// Uses the same crops, but the on-screen size comes from a_destination while the source is
        /// still measured on the whole texture. The shown part is therefore stretched to the
        /// destination. The caller's colour and blend mode are passed through.
        /// </summary>
        public override void RenderOnScreen(Rectangle a_destination, Color a_color, SpriteBlendMode a_blend_mode)
        {
            if (this.m_orientation == EvProgressBarOrientation.Vertical)
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    // Here a_destination.Y is again the bottom edge, so the strip is drawn above
                    // the rectangle. A destination 40 high at progress 0.5 covers Y-20 to Y.
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y - (int)(m_progress_status * a_destination.Height), a_destination.Width, (int)(a_destination.Height * m_progress_status));
                    Rectangle source_rect = new Rectangle(0, (int)(m_xna_texture.Height * (1 - m_progress_status)), m_xna_texture.Width, (int)(m_xna_texture.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
                else
                {
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y, a_destination.Width, (int)(a_destination.Height * m_progress_status));
                    Rectangle source_rect = new Rectangle(0, m_xna_texture.Height, m_xna_texture.Width, -(int)(m_xna_texture.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
            }
            else
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    // The destination width is cut by the same fraction as the texture width, so
                    // the stretch ratio stays constant as progress changes.
                    int width = (int)(a_destination.Width * m_progress_status);
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y, width, a_destination.Height);
                    Rectangle source_rect = new Rectangle(0, 0, (int)(m_xna_texture.Width * m_progress_status), m_xna_texture.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
                else
                {
                    int width = (int)(a_destination.Width * m_progress_status);
                    // Destination and texture widths can differ, so each gets its own truncated
                    // fraction. With destination width 100, texture width 256 and progress 0.5, 50
                    // screen pixels show texture columns 128 to 255.
                    int source_width = (int)(m_xna_texture.Width * m_progress_status);
                    Rectangle destination_rect = new Rectangle(a_destination.X + a_destination.Width - width, a_destination.Y, width, a_destination.Height);
                    Rectangle source_rect = new Rectangle(m_xna_texture.Width - source_width, 0, source_width, m_xna_texture.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
            }
        }

        /// <summary>
        /// Same crops as the previous overload, but with a white tint and alpha blending fixed.
        /// </summary>
        public override void RenderOnScreen(Rectangle a_destination)
        {
            if (this.m_orientation == EvProgressBarOrientation.Vertical)
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y - (int)(m_progress_status * a_destination.Height), a_destination.Width, (int)(a_destination.Height * m_progress_status));
                    Rectangle source_rect = new Rectangle(0, (int)(m_xna_texture.Height * (1 - m_progress_status)), m_xna_texture.Width, (int)(m_xna_texture.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
                else
                {
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y, a_destination.Width, (int)(a_destination.Height * m_progress_status));
                    Rectangle source_rect = new Rectangle(0, m_xna_texture.Height, m_xna_texture.Width, -(int)(m_xna_texture.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
            }
            else
            {
                if( m_direction == EvProgressBarDirection.Straight)
                {
                    int width = (int)(a_destination.Width * m_progress_status);
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y, width, a_destination.Height);
                    Rectangle source_rect = new Rectangle(0, 0, (int)(m_xna_texture.Width * m_progress_status), m_xna_texture.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
                else
                {
                    int width = (int)(a_destination.Width * m_progress_status);
                    int source_width = (int)(m_xna_texture.Width * m_progress_status);
                    Rectangle destination_rect = new Rectangle(a_destination.X + a_destination.Width - width, a_destination.Y, width, a_destination.Height);
                    Rectangle source_rect = new Rectangle(m_xna_texture.Width - source_width, 0, source_width, m_xna_texture.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, Color.White, SpriteBlendMode.AlphaBlend);
                }
            }
        }

        /// <summary>
        /// Crops inside a caller-given texture region instead of the whole texture. All source
        /// offsets are added to a_source.X and a_source.Y.
        /// </summary>
        public override void RenderOnScreen(Rectangle a_destination, Rectangle a_source, Color a_color, SpriteBlendMode a_blend_mode)
        {
            if (this.m_orientation == EvProgressBarOrientation.Vertical)
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y - (int)(m_progress_status * a_destination.Height), a_destination.Width, (int)(a_destination.Height * m_progress_status));
                    // Takes the bottom part of the region. A region at Y 32 with height 64 at
                    // progress 0.5 gives source Y 64 with height 32.
                    Rectangle source_rect = new Rectangle(a_source.X, a_source.Y + (int)(a_source.Height * (1 - m_progress_status)), a_source.Width, (int)(a_source.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
                else
                {
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y, a_destination.Width, (int)(a_destination.Height * m_progress_status));
                    // Starts at the region's bottom edge with a negative height, in the same way
                    // as the whole-texture reverse case.
                    Rectangle source_rect = new Rectangle(a_source.X, a_source.Y + a_source.Height, a_source.Width, -(int)(a_source.Height * m_progress_status));
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
            }
            else
            {
                if (m_direction == EvProgressBarDirection.Straight)
                {
                    int width = (int)(a_destination.Width * m_progress_status);
                    Rectangle destination_rect = new Rectangle(a_destination.X, a_destination.Y, width, a_destination.Height);
                    // Keeps the left part of the region; the destination width is truncated
                    // separately from the source width.
                    Rectangle source_rect = new Rectangle(a_source.X, a_source.Y, (int)(a_source.Width * m_progress_status), a_source.Height);
                    m_engine.SpriteManager.AddSpriteToRender(this, destination_rect, source_rect, a_color, a_blend_mode);
                }
            }
        }
    }
}
