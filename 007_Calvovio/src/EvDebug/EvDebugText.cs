using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calvovio.EvDebug
{
    /// <summary>
    /// Debug text printed during a frame and drawn, then forgotten, at the end of it (with the
    /// debug manager's font once EvDebugManager is initialised).
    /// </summary>
    public static class EvDebugText
    {
        #region Nested Types

        /// <summary>
        /// One printed text.
        /// </summary>
        private struct EvText
        {
            public string m_text;
            public Vector2? m_position;
            public Color m_color;
        }

        #endregion

        #region Fields

        private static List<EvText> s_texts = new List<EvText>();
        private static GraphicsDevice s_device;

        #endregion

        #region Methods

        public static void Initialise(GraphicsDevice a_device)
        {
            s_device = a_device;
        }

        /// <summary>
        /// Prints a line under the previous ones.
        /// </summary>
        public static void Print(string a_text)
        {
            Print(a_text, Color.White);
        }

        /// <summary>
        /// Prints a line under the previous ones, in a colour.
        /// </summary>
        public static void Print(object a_text, Color a_color)
        {
            EvText text = new EvText();
            text.m_text = a_text != null ? a_text.ToString() : "null";
            text.m_color = a_color;
            s_texts.Add(text);
        }

        /// <summary>
        /// Prints a text at a screen position.
        /// </summary>
        public static void Print(Vector2 a_position, string a_text)
        {
            EvText text = new EvText();
            text.m_text = a_text;
            text.m_position = a_position;
            text.m_color = Color.White;
            s_texts.Add(text);
        }

        /// <summary>
        /// Draws the texts of the frame and forgets them.
        /// </summary>
        public static void Draw(Matrix a_render_matrix, float a_width, float a_height)
        {
            SpriteBatch sprite_batch = EvDebugManager.SpriteBatch;
            SpriteFont font = EvDebugManager.SpriteFont;
            if (sprite_batch != null && font != null && s_texts.Count > 0)
            {
                sprite_batch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, a_render_matrix);
                Vector2 line_position = new Vector2(a_width * 0.5f, a_height * 0.05f);
                foreach (EvText text in s_texts)
                {
                    if (text.m_position.HasValue)
                    {
                        sprite_batch.DrawString(font, text.m_text, text.m_position.Value, text.m_color);
                    }
                    else
                    {
                        sprite_batch.DrawString(font, text.m_text, line_position, text.m_color);
                        line_position.Y += font.LineSpacing;
                    }
                }
                sprite_batch.End();
            }
            s_texts.Clear();
        }

        #endregion
    }
}
