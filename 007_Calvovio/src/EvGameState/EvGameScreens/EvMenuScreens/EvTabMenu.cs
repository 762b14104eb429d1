/*
 * Shows several roulette menus as tabs laid out left to right, one of which takes input at a time.
 * Left and right switch the current tab with wraparound, and any other input goes to the current
 * tab only. Initialize, LoadContent and Update are passed on to every tab, and Draw places each
 * tab just right of the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvovio.EvGameState.EvGameScreens;
using Microsoft.Xna.Framework;

namespace Calvovio.EvGameState.EvGameScreens.EvMenuScreens
{
    public class EvTabMenu : EvMenuScreen
    {

        int m_current_menu_index = 0;
        List<EvRouletteMenu> m_menu_list = new List<EvRouletteMenu>();

        public EvTabMenu(string a_menu_title, EvEngine an_engine)
            : base(a_menu_title, an_engine)
        {
            m_current_menu_index = 0;
        }

        public void AddMenu(EvRouletteMenu a_menu)
        {
            m_menu_list.Add(a_menu);
        }

        public override void Initialize()
        {
            // Each tab gets this screen's ScreenManager before its own Initialize runs, so
            // ScreenManager must be set on the tab menu first.
            foreach (EvMenuScreen menu in m_menu_list)
            {
                menu.ScreenManager = base.ScreenManager;
                menu.Initialize(); 
            }
        }

        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            if (an_input_state.MenuLeft)
            {
                // Wraps around: with three tabs, left from index 0 gives 2, and right from 2 gives
                // 0.
                m_current_menu_index--;
                if (m_current_menu_index < 0)
                    m_current_menu_index = m_menu_list.Count - 1;
            }
            else if (an_input_state.MenuRight)
            {
                m_current_menu_index++;
                if (m_current_menu_index >= m_menu_list.Count)
                    m_current_menu_index = 0;
            }
            else
            {
                m_menu_list[m_current_menu_index].UpdateInput(an_input_state);
            }
        }

        public override void LoadContent()
        {
            foreach (EvMenuScreen menu in m_menu_list)
            {
                menu.LoadContent();
            }
            base.LoadContent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Every tab is updated, not just the current one, with this screen's focus and cover
            // flags.
            foreach (EvMenuScreen menu in m_menu_list)
            {
                menu.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
            }

            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        public override void Draw(GameTime a_game_time)
        {
            int x = MenuPositionX;
            int y = MenuPositionY;

            for (int i = 0; i < m_menu_list.Count; i++)
            {
                m_menu_list[i].MenuPositionX = x;
                m_menu_list[i].MenuPositionY = y;
                m_menu_list[i].MenuTitlePositionX = x;
                m_menu_list[i].MenuTitlePositionY = y;

                // Every tab except the current one is drawn with DrawOnlyOne set.
                if (i != m_current_menu_index)
                    m_menu_list[i].DrawOnlyOne = true;
                else
                    m_menu_list[i].DrawOnlyOne = false;

                m_menu_list[i].Draw(a_game_time);


                // TotalWidth is read after the tab's Draw. With widths 200 and 150 and
                // MenuPositionX 640, the tabs start at 640, 840 and 990.
                x += m_menu_list[i].TotalWidth;
            }
            

            base.Draw(a_game_time);
        }
    }
}
