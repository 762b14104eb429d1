using System;
using System.Collections.Generic;
using System.Linq;
 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;


namespace Calvovio.EvGameState.EvGameScreens.EvMenuScreens
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class EvMenuScreen : EvGameScreen
    {
        readonly Point VERSION_POSITION = new Point(1024, 648);

        int m_menu_title_position_x = 320;
        int m_menu_title_position_y = 125;

        int m_menu_position_x = 640;
        int m_menu_position_y = 360;

        Color m_title_color = Color.LawnGreen;

        List<EvMenuItem> m_menu_entries_list = new List<EvMenuItem>();

        protected int m_selected_entry = 0;
        string m_menu_title;

        protected int m_total_width = 0;
        internal int TotalWidth
        {
            get { return m_total_width; }
            set { m_total_width = value; }
        }

        bool m_draw_navigation_buttons = true;
        protected bool DrawButtons
        {
            get { return m_draw_navigation_buttons; }
            set { m_draw_navigation_buttons = value; }
        }

        #region Properties

        public int MenuPositionX
        {
            get { return m_menu_position_x; }
            set { m_menu_position_x = value; }
        }


        public int MenuPositionY
        {
            get { return m_menu_position_y; }
            set { m_menu_position_y = value; }
        }

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected List<EvMenuItem> MenuEntries
        {
            get { return m_menu_entries_list; }
        }

        /// <summary>
        /// Wraps by one step: -1 becomes the last entry and Count becomes 0. With no entries, -1
        /// stays -1.
        /// </summary>
        protected int SelectedEntryIndex
        {
            get { return m_selected_entry; }
            set { m_selected_entry = value;
                if (m_selected_entry < 0)
                    m_selected_entry = m_menu_entries_list.Count - 1;

                if (m_selected_entry >= m_menu_entries_list.Count)
                    m_selected_entry = 0;
            }
        }

        public string MenuTitle
        {
            get { return m_menu_title; }
            set { m_menu_title = value; }
        }

        public Color TitleColor
        {
            set { m_title_color = value; }
        }

        protected internal int MenuTitlePositionX
        {
            get { return m_menu_title_position_x; }
            set { m_menu_title_position_x = value; }
        }


        protected internal int MenuTitlePositionY
        {
            get { return m_menu_title_position_y; }
            set { m_menu_title_position_y = value; }
        }
        

        #endregion Properties

        public EvMenuScreen(string a_menu_title, EvEngine an_engine)
        {
            Engine = an_engine;
            m_menu_title = a_menu_title;
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Plays the selection sound and activates the selected entry.
        /// </summary>
        protected void OnSelectEntry()
        {
            
            // An empty list or a null slot makes select do nothing, and no sound plays.
            if ((m_menu_entries_list != null) && (m_menu_entries_list.Count > 0))
            {
                if (m_menu_entries_list[m_selected_entry] != null)
                {
                    m_menu_entries_list[m_selected_entry].PlaySelectedEntrySound(m_engine);

                    m_menu_entries_list[m_selected_entry].OnSelectEntry();
                }

            }
                
        }

        /// <summary>
        /// The fade starts before the screen exits; the cancel cue plays last.
        /// </summary>
        protected virtual void OnCancel()
        {
            ScreenManager.StartFadeTransitionScreen(1);
            ExitScreen();
            Engine.SoundManager.Play2DCue("cancel");
        }


        /// <summary>
        /// Event handler for when the Cancel button is selected.
        /// </summary>
        protected void OnCancel(object a_sender, EventArgs an_event_arg)
        {
            OnCancel();
        }


        public override void Draw(GameTime a_game_time)
        {

            // Only the focused screen draws its title, entries and buttons; base.Draw always runs.
            if (HasFocus)
            {
                // resets the total width in this entry
                TotalWidth = 0;


                Vector2 position = new Vector2(m_menu_position_x, m_menu_position_y);

                position = SlideMenuHorizontally(position);

                // Draw each menu entry in turn.
                DrawMenuTitle();

                for (int i = 0; i < m_menu_entries_list.Count; i++)
                {
                    EvMenuItem menu_entry = m_menu_entries_list[i];

                    // Highlight needs both IsActive and a matching index, so an inactive screen
                    // shows no selection.
                    bool is_selected = IsActive && (i == m_selected_entry);

                    if (menu_entry != null)
                    {
                        menu_entry.Draw(this, position, is_selected, a_game_time);

                        // The next entry's Y is this entry's second height plus its own
                        // Position.Y, so Position.Y works as extra spacing, not an absolute place.
                        position.Y += menu_entry.GetSecondHeight(this);

                        // move down for next item
                        position.Y += menu_entry.Position.Y;

                        if (TotalWidth < (int)(menu_entry.GetItemSize(this).X))
                        {
                            TotalWidth = ((int)menu_entry.GetItemSize(this).X);
                        }

  
                    }

                }

                if (DrawButtons)
                {
                    DrawNavigationButtons(true);
                }
            }
            
            base.Draw(a_game_time);

        }

        /// <summary>
        /// Draws the menu title
        /// </summary>
        protected void DrawMenuTitle()
        {

            Color color = new Color(m_title_color.R, m_title_color.G, m_title_color.B, TransitionAlpha);

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more exciting (this makes
            // the movement slow down as it nears the end).
            float transition_offset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = new Vector2(m_menu_title_position_x, m_menu_title_position_y);

                // At TransitionPosition 0.5 the title is 25 pixels above its place, and at 1 it is
                // 100 pixels above.
                position.Y -= transition_offset * 100;

            ScreenManager.FontManager.DrawString(m_menu_title, position, color, EvFontManager.EvFontAlignment.BottomMiddle, 0, 1f);

        }


        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool is_covered_by_other_screen)
        {

            base.Update(a_game_time, an_other_screen_has_focus, is_covered_by_other_screen);

            // Update each nested menu entry.
            if (an_other_screen_has_focus == false && is_covered_by_other_screen == false)
            {

                for (int i = 0; i < m_menu_entries_list.Count; i++)
                {
                    bool is_selected = IsActive && (i == m_selected_entry);

                    if (m_menu_entries_list[i] != null)
                        if (m_menu_entries_list[i].Update(this, is_selected, a_game_time))
                        {
                            SelectedEntryIndex = i;
                        }
                }
            }
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {

            // Move to the previous menu entry?
            if (an_input_state.MenuUp)
            {
                SelectedEntryIndex--;

            }
            // Move to the next menu entry?
            else if (an_input_state.MenuDown)
            {
                SelectedEntryIndex++;

            }

            // Accept or cancel the menu?
            else if (an_input_state.MenuSelect)
            {
                OnSelectEntry();
            }
            else if (an_input_state.MenuCancel)
            {
                OnCancel();
            }
                
        }

        /// <summary>
        /// Slides the menu horizontally by the given position ammount.
        /// </summary>
        /// <param name="position">Position.</param>
        protected Vector2 SlideMenuHorizontally( Vector2 position)
        {
            // While transitioning on, the menu slides in from the left by up to MenuPositionX, so
            // it starts at x 0. Otherwise it moves right by up to 512. Example: MenuPositionX 640
            // at 0.5 gives x 480.
            float transition_offset = (float)Math.Pow(TransitionPosition, 2);
            if (ScreenState == EvScreenState.TransitionOn)
                position.X -= transition_offset * MenuPositionX;
            else
                position.X += transition_offset * 512;

            return position;
        }

        public Rectangle GetMenuRectangle()
        {
            // The height is always 200. The width is whatever the last Draw left, and 0 before the
            // first Draw.
            return new Rectangle(this.MenuPositionX, this.MenuPositionY, this.TotalWidth, 200);
        }

        public override void Initialize()
        {
            foreach (EvMenuItem menu_entry in this.MenuEntries)
                if (menu_entry != null)
                    menu_entry.Initialize(this);
        }





    }
}
