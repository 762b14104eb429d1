using System;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;

namespace AvatarGames.Tests
{
    /// <summary>
    /// A roulette menu of three entries (the engine has no concrete one), each remembering that it
    /// was selected.
    /// </summary>
    public sealed class TestRouletteMenu : EvRouletteMenu
    {
        #region Fields
        public const int ENTRY_COUNT = 3;

        /// <summary>
        /// Index of the last entry selected, -1 before any.
        /// </summary>
        public int m_selected_index = -1;

        /// <summary>
        /// Screen that a selection opens behind a slow loading screen, none when null.
        /// </summary>
        public EvGameScreen m_next_screen;
        #endregion

        #region Members
        public TestRouletteMenu(EvEngine a_engine)
            : base("Test menu", null, a_engine)
        {
            for (int i = 0; i < ENTRY_COUNT; i++)
            {
                int l_index = i;
                EvRouletteMenuItem l_item = new EvRouletteMenuItem("Entry " + i, "Hint " + i, "blank");
                l_item.m_on_selected_event += (object a_sender, EventArgs a_args) => OnSelection(l_index);
                MenuEntries.Add(l_item);
            }
        }

        void OnSelection(int a_index)
        {
            m_selected_index = a_index;
            if (m_next_screen != null)
            {
                EvLoadingScreen.Load(Engine, ScreenManager, true, m_next_screen);
            }
        }

        /// <summary>
        /// The entry the roulette shows as selected.
        /// </summary>
        public int Current
        {
            get { return SelectedEntryIndex; }
        }
        #endregion
    }
}
