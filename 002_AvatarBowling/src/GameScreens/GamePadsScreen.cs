/*
 * Asks whether players share one gamepad or each use their own, then pushes a
 * PlayerSelectionScreen for bowling whose last argument is false or true to match. The constructor
 * sets the roulette layout, builds and styles the two entries and wires their selection events. It
 * also switches the engine's split-screen mode to ToggleDisplayed, first keeping the previous
 * mode. Each frame Update stops all vibration before the base menu handles input. Draw paints the
 * background before the menu, and the Load/Unload pair creates a content manager if needed and
 * releases it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens;
using AvatarBowling;
using Calvovio;
using Calvovio.EvInput;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvSound;
using Calvovio.EvGraphics;
using EvSharedStruct;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace AvatarBowling.GameScreens
{
    /// <summary>
    /// A roulette-style menu whose layout values match PauseScreen's.
    /// </summary>
    internal class GamePadsScreen : EvRouletteMenu
    {
        #region Fields

        const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";

        private EvTexture m_background_texture;

        private EvEngine.EvSplitScreenMode m_last_mode;

        const string BACKGROUND_NAME      = @"sousmenu";
        const string MENU_SELECT = "menuCursor";
        private GameType m_event_type;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public GamePadsScreen(EvEngine an_engine, GameType a_event_type)
            : base("", MENU_SELECT, an_engine)
        {
            m_event_type = a_event_type;
            // Reactiver l'affichage dynamique au cas ou
            m_last_mode = an_engine.SplitScreenMode;
            // Forces the split-screen display mode while this menu is shown.
            an_engine.SplitScreenMode = EvEngine.EvSplitScreenMode.ToggleDisplayed;

            // These layout values are the same as in PauseScreen, so both menus look alike.
            BackgroundSize = new Point(128, 128);
            SelectedEntryPad = 200;
            HalfMaxEntries = 2;
            MaxTransitionTime = .27f;

            SelectionTextureOffset = new Point(-10, 0);

            EvRouletteMenuItem l_one_gp_entry =
                new EvRouletteMenuItem("One Gamepad",
                                       "One game pad for ALL players",
                                       BACKGROUND_NAME);

            EvRouletteMenuItem l_several_gp_entry =
                new EvRouletteMenuItem("Several Gamepads",
                                       "One game pad PER player",
                                       BACKGROUND_NAME);


            // Gives both entries the shared style before they are added.
            SetEntryParameters(l_one_gp_entry);
            SetEntryParameters(l_several_gp_entry);


            // Link the on_selected with the events
            l_one_gp_entry.m_on_selected_event += OnOneGamePad;
            // Each handler fades the screen and pushes PlayerSelectionScreen; only the last
            // constructor argument differs.
            l_several_gp_entry.m_on_selected_event += OnSeveralGamePad;

            // add each entry to the menu
            MenuEntries.Add(l_one_gp_entry);
            // Entry order sets the menu order: "One Gamepad" first, then "Several Gamepads".
            MenuEntries.Add(l_several_gp_entry);

            MenuTitlePositionX = 600;
            MenuTitlePositionY = 200;

            MenuPositionX = 250;
            MenuPositionY = 280;

            // TransitionOnTime is set to zero here and then to 0.2 s below, so only
            // TransitionOffTime stays zero.
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            TitleColor = Color.DarkTurquoise;
            TransitionOnTime = TimeSpan.FromSeconds(.2f);

            // The texture is created here but only loaded in LoadContent, once the content manager
            // exists.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, Engine.ScreenManager);
        }

        private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
        {
            // Black with alpha 0 makes unselected entry text fully transparent; only the selected
            // entry shows in white.
            a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
            a_menu_entry.SelectedEntryColor = Color.White;
            a_menu_entry.StateBarColor = Color.PowderBlue;
            a_menu_entry.StateBarFontSize = .85f;
            a_menu_entry.StateBarPosition = new Vector2(500, 550);
            a_menu_entry.YSpaceBetweenEntries = 5;
            a_menu_entry.FontSize = 1f;
            a_menu_entry.BackgroundInflateFactor = .05f;
            a_menu_entry.BackgroundOffset = new Point(-20, 5);
        }

        #endregion

        #region Handle Input


        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Runs every frame this screen updates, so no rumble left from earlier play goes on
            // under the menu.
            Calvovio.EvInput.EvGamePadsManager.StopAllVibrations();

                base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
        }

        protected override void OnCancel()
        {
            base.OnCancel();
        }

        /// <summary>
        /// OnReset method, called when the reset entry is selected
        /// </summary>
        /// <param name="a_sender">a_sender parameter
        /// Type: System.Object
        /// The object called this delegate</param>
        /// <param name="an_arg">an_arg parameter
        /// Type: System.EventArgs
        /// Parameters of the event</param>
        protected void OnReset(object a_sender, EventArgs an_arg)
        {
        }

        /// <summary>
        /// OnOptions method, called when the options entry is selected
        /// </summary>
        /// <param name="a_sender">a_sender parameter
        /// Type: System.Object
        /// The object called this delegate</param>
        /// <param name="an_arg">an_arg parameter
        /// Type: System.EventArgs
        /// Parameters of the event</param>
        protected void OnOptions(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(1f);
        }

        protected void OnOneGamePad(object a_sender, EventArgs an_arg)
        {
            // The fade starts before the next screen is added, so the new screen appears behind
            // the transition.
            ScreenManager.StartFadeTransitionScreen(2f);
            ScreenManager.AddScreen(new PlayerSelectionScreen(Engine,
                                                                            GameType.BOWLING_GAME,
                                                                            false, false));
        }

        protected void OnSeveralGamePad(object a_sender, EventArgs an_arg)
        {
            ScreenManager.StartFadeTransitionScreen(2f);
            ScreenManager.AddScreen(new PlayerSelectionScreen(Engine,
                                                                            GameType.BOWLING_GAME,
                                                                            false, true));
        }

        #endregion

        #region Draw
        /// <summary>
        /// This is called when the screen should Draw itself.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            Display();
            base.Draw(a_game_time);
        }

        private void Display()
        {
            m_background_texture.RenderOnScreen(Point.Zero);
        }
        #endregion

        #region Load / Unload
        /// <summary>
        /// Load graphics content for the game. IF ANYTHING NEEDS TO BE ADDED,
        /// SIMPLY ADD IT TO THE LIST
        /// </summary>
        public override void LoadContent()
        {
            // Created only once, so later LoadContent calls reuse the same manager.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services,
                                               EvDirectories.ContentDirectory);
            }
            // The background loads before base.LoadContent.
            m_background_texture.Load(m_content);
            base.LoadContent();
        }

        /// <summary>
        /// Unload loaded graphics content
        /// </summary>
        public override void UnloadContent()
        {
            // Guarded because the manager exists only if LoadContent ran first.
            if (m_content != null)
            {
                m_content.Unload();
            }
            base.UnloadContent();
            
        }

        #endregion
    }
}
