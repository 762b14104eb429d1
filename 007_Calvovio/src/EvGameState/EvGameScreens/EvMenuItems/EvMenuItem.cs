/*
 * Base menu entry that keeps its text, colors, font size, pulsation settings and an optional state
 * bar message, and raises m_on_selected_event when the entry is chosen. Update eases
 * m_selection_fade toward 1 while the entry is selected and toward 0 otherwise. Draw uses that
 * fade to grow a sine pulsation on the text scale. An entry with no handler on the selection event
 * is drawn in the deactivated color and plays a locked cue instead of a confirm cue. Draw, Update
 * and the size methods are virtual so derived entries can replace them.
 */
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;

using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using static Calvovio.EvGraphics.EvFontManager;

namespace Calvovio.EvGameState.EvGameScreens.EvMenuItems
{
/// <summary>
/// This is the base class representing an entry in a menu screen.  This class 
/// lets the game screen display the entry and update it, and also provides properties 
/// that subclasses can use to modify the appearance and behavior of the entry.
/// </summary>
	public class EvMenuItem
    {
        #region Fields

        protected Color m_deactivated_entry_color = Color.Gray;

        protected Rectangle m_entry_rect = new Rectangle();
        protected float m_font_size = 1.0f;
        protected Vector2 m_position = Vector2.Zero;
        /// <summary>
        /// At full fade, pulsation adds up to twice this range to the font size; with 0.05 and font
        /// size 1 the text scale moves between 1.0 and 1.1.
        /// </summary>
        private float m_pulsate_range = 0.05f;
        /// <summary>
        /// Angular speed of the sine in radians per second; 6 gives one full pulse about every 1.05
        /// seconds.
        /// </summary>
        private float m_pulsate_speed = 6;

        private float m_state_bar_font_size = 1.0f;
        protected Color m_state_bar_font_color = Color.Yellow;
        private Vector2 m_state_bar_position = new Vector2(640, 627);// Bottom center used by default
        protected String m_state_bar_text;
        private String m_text;

        protected Color m_selected_entry_color = Color.Yellow;
        protected Color m_unselected_entry_color = Color.BurlyWood;

        /// <summary>
        /// Ranges from 0 to 1, and only Update changes it.
        /// </summary>
        protected float m_selection_fade;

        #endregion

        #region Events

        /// <summary>
        /// Having any handler attached is what marks the entry as active for both drawing and
        /// sound.
        /// </summary>
        public event EventHandler<EventArgs> m_on_selected_event;

        public virtual void OnSelectEntry() 
        {
            if (m_on_selected_event != null)
                m_on_selected_event(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Many of these properties have only setters; Draw and DrawStateText read the values they
        /// set.
        /// </summary>
        public float FontSize
        {
            set { m_font_size = value; }
        }

        public Vector2 Position
        {
    	    get { return m_position; }
    	    set { m_position = value; }
        }

        public float PulsateRange
        {
            set { m_pulsate_range = value; }
        }

        public float PulsateSpeed
        {
            set { m_pulsate_speed = value; }
        }

        public Vector2 StateBarPosition
        {
            set { m_state_bar_position = value; }
        }

        public string StateBarText
        {
            set { m_state_bar_text = value; }
        }

        public Color StateBarColor
        {
            set { m_state_bar_font_color = value; }
        }

        public float StateBarFontSize
        {
            set { m_state_bar_font_size = value; }
        }

        public Color SelectedEntryColor
        {
            get { return m_selected_entry_color; }
            set { m_selected_entry_color = value; }
        }

        public Color DeactivatedEntryColor
        {
            set { m_deactivated_entry_color = value; }
        }

        public string Text
        {
    	    get { return m_text; }
    	    set { m_text = value; }
        }

        public Color UnselectedEntryColor
        {
            get { return m_unselected_entry_color; }
            set { m_unselected_entry_color = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public EvMenuItem(string a_text, String a_state_bar_text)
        {
            Text = a_text;

            m_state_bar_text = a_state_bar_text;
        }
        #endregion
        #region Update and Draw

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual bool Update(EvMenuScreen a_screen, bool an_is_selected, 
            GameTime a_game_time)
        {
            float elapsed = (float) a_game_time.ElapsedGameTime.TotalSeconds;

            // The fade moves by the elapsed seconds each frame and is clamped. It takes one second
            // of selection to rise from 0 to 1 and one second of deselection to return to 0.
            if (an_is_selected)
                m_selection_fade = Math.Min(m_selection_fade + elapsed, 1);
            else
                m_selection_fade = Math.Max(m_selection_fade - elapsed, 0);

            // The base entry always returns false.
            return false;
        }

        public virtual void Draw(EvMenuScreen a_screen, Vector2 a_position, bool an_is_selected, 
            GameTime a_game_time)
        {
            // Draw the selected entry in the selected color, otherwise the unselected color.
            Color color = an_is_selected ? m_selected_entry_color : m_unselected_entry_color;

            // The deactivated color replaces both the selected and the unselected color.
            if (!IsOnSelectEntryEventSet())
                color = m_deactivated_entry_color;

            // Pulsate the size of the selected menu entry.
            double time = a_game_time.TotalGameTime.TotalSeconds;

            // Adding 1 keeps the factor between 0 and 2, so the pulsation only ever enlarges the
            // text.
            float pulsate = (float) Math.Sin(time * m_pulsate_speed) + 1;

            // The fade gates the pulse: an unselected entry at fade 0 draws at exactly
            // m_font_size, even though the sine keeps running.
            float scale = m_font_size + pulsate * m_pulsate_range * m_selection_fade;

            // Modify the alpha to fade text out during transitions.
            color = new Color(color.R, color.G, color.B, a_screen.TransitionAlpha);

            Vector2 position = a_position;

            // Only the vertical part of Position is added; the horizontal position comes from
            // a_position alone.
            position.Y += Position.Y;

            // Draw text.
            a_screen.ScreenManager.FontManager.DrawString(Text, position, color, 
                EvFontAlignment.TopLeft, 0, scale);

            // Modify the alpha to fade text out during transitions.
            color = new Color(m_state_bar_font_color.R, m_state_bar_font_color.G,
                m_state_bar_font_color.B, a_screen.TransitionAlpha);

            

            // Draw state text if any
            if (m_state_bar_text != null && an_is_selected)
                DrawStateText(a_screen, color);

        }

        protected void DrawStateText(EvMenuScreen a_screen, Color color)
        {
            // The state text is aligned bottom-middle at m_state_bar_position, wherever the entry
            // itself is drawn.
            a_screen.ScreenManager.FontManager.DrawString(m_state_bar_text, 
                m_state_bar_position, color, EvFontAlignment.BottomMiddle, 
                1, m_state_bar_font_size);
        }

        /// <summary>
        /// Player load menu texture content
        /// </summary>
        internal virtual void LoadContent(EvMenuScreen a_screen)
        {
            
        } // Player texture content

#endregion

        public virtual float GetHeight(EvMenuScreen a_screen)
        {
            // Heights scale with m_font_size only and ignore the pulsation, so layout stays steady
            // while an entry pulses.
            return (float) (a_screen.ScreenManager.FontManager.Height * m_font_size);
        }
        public virtual float GetSecondHeight(EvMenuScreen a_screen)
        {
            return (float)(a_screen.ScreenManager.FontManager.SecondHeight * m_font_size);
        }

        public virtual Vector2 GetItemSize(EvMenuScreen a_screen)
        {
            // Text must be non-null here; an EvArrowListMenuEntry sets Text only when it is drawn.
            return a_screen.ScreenManager.FontManager.MeasureString(Text.ToString()) * m_font_size;
        }

        protected bool IsOnSelectEntryEventSet()
        {
            return (m_on_selected_event != null);
        }


        internal virtual void Initialize(EvMenuScreen a_screen)
        {
           
        }

        public void PlaySelectedEntrySound(EvEngine an_engine)
        {
            // Plays "confirm" when the entry has a handler and "menuLocked" otherwise; when there
            // is no SoundManager it plays nothing.
            if (IsOnSelectEntryEventSet())
            {
                if (an_engine.SoundManager != null)
                    an_engine.SoundManager.Play2DCue("confirm");
            }
            else
            {
                if (an_engine.SoundManager != null)
                    an_engine.SoundManager.Play2DCue("menuLocked");
            }
        }
    }
}
