/*
 * A menu entry that cycles through a list of values of type T and draws the current one between a
 * left arrow and a right arrow. Text is not set at construction. Each Draw recomputes it from the
 * current element, through m_string_func when that is assigned, or otherwise by casting the
 * element to string. NextElement and PreviousElement wrap around the ends of the list.
 */
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Calvovio.EvGraphics.EvFontManager;
using Calvovio.EvGraphics;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Calvovio.EvGameState.EvGameScreens.EvMenuItems
{
    public class EvArrowListMenuEntry<T> : EvMenuItem
    {
        #region EvArrowListFormatStringDelegate
        public delegate string EvArrowListFormatStringDelegate( T an_item );
        #endregion

        private List<T> m_elements_list = new List<T>();
        private int m_current_element_index;

        /// <summary>
        /// When this is null, any element that is not a string yields null Text, because the
        /// as-cast returns null.
        /// </summary>
        public EvArrowListFormatStringDelegate m_string_func;
        #region Properties
        public T CurrentElement
        {
            // With no elements added, this indexer throws ArgumentOutOfRangeException, and so does
            // Draw.
            get { return m_elements_list[m_current_element_index]; }
        }
        #endregion
        #region Initialization
        /// <summary>
        /// The base gets null item text; Text is filled in on the first Draw.
        /// </summary>
        public EvArrowListMenuEntry( String a_state_bar_text )
            : base( null, a_state_bar_text )
        {
        }
        #endregion
        #region Methods
        public void AddElement( T an_item )
        {
            m_elements_list.Add( an_item );
        }
        #endregion

        #region EvMenuItem Overrides
        public override void Draw( EvMenuScreen a_screen, Vector2 a_position, 
            bool an_is_selected, GameTime a_game_time )
        {
            if (m_string_func != null)
                Text = m_string_func( m_elements_list[m_current_element_index] );
            else
                Text = m_elements_list[m_current_element_index] as string;

            // Draw the selected entry in the selected color, otherwise the unselected color.
            Color color = an_is_selected ? m_selected_entry_color : m_unselected_entry_color;

            // Modify the alpha to fade text out during transitions.
            color = new Color(color.R, color.G, color.B, a_screen.TransitionAlpha );

            // The layout runs left to right, starting at the screen position plus this item's
            // Position. The left arrow is drawn at its texture size, then the text at its measured
            // size, then the right arrow just after the text. Unlike the base Draw, the state text
            // here uses the entry color rather than the state bar color.
            Rectangle entry_rect = m_entry_rect;
            entry_rect.X = (int)a_position.X +(int)Position.X;
            entry_rect.Y = (int)a_position.Y +(int)Position.Y;

            entry_rect.Width = a_screen.ScreenManager.GlobalResources.LeftArrowListButton.TextureRectangle.Width;
            entry_rect.Height = a_screen.ScreenManager.GlobalResources.LeftArrowListButton.TextureRectangle.Height;

            a_screen.ScreenManager.GlobalResources.LeftArrowListButton.RenderOnScreen(entry_rect, 
                color, SpriteBlendMode.None);

            // The text is measured with the screens' second font; that width decides where the
            // right arrow starts.
            Vector2 size = a_screen.ScreenManager.GlobalResources.ScreensSecondFont.MeasureString(Text);

            entry_rect.X += entry_rect.Width;
            entry_rect.Width = (int)size.X;
            entry_rect.Height = (int)size.Y;

            a_screen.ScreenManager.FontManager.DrawString(Text, 
                new Vector2(entry_rect.X, entry_rect.Y), color,
                EvFontAlignment.TopLeft, 1, 1);

            entry_rect.X += (int)size.X;

            entry_rect.Width = a_screen.ScreenManager.GlobalResources.RightArrowListButton.TextureRectangle.Width;
            entry_rect.Height = a_screen.ScreenManager.GlobalResources.RightArrowListButton.TextureRectangle.Height;

            a_screen.ScreenManager.GlobalResources.RightArrowListButton.RenderOnScreen(entry_rect, 
                color, SpriteBlendMode.None);


            // Draw state text if any
            if (m_state_bar_text != null && an_is_selected)
                DrawStateText(a_screen, color);
            
        }
        #endregion

        #region Methods
        public void NextElement()
        {
            // Wraps past the end: with 3 elements, index 2 goes to 3 and then back to 0.
            m_current_element_index++;
            if ( m_current_element_index >= m_elements_list.Count )
            {
                m_current_element_index = 0;
            }
        }

        public void PreviousElement()
        {
            // Wraps below zero to the last element: with 3 elements, index 0 goes to 2.
            m_current_element_index--;
            if ( m_current_element_index < 0  )
            {
                m_current_element_index = m_elements_list.Count - 1;
            }
        }

        internal void SetCurrentElementByIndex( int an_index )
        {
            // The index is stored unchecked. It must lie between 0 and Count - 1, or the next Draw
            // or CurrentElement read throws.
            m_current_element_index = an_index;
        }
        #endregion
    }
}
