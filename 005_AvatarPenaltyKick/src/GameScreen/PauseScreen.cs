/*
 * Overlays a pause menu on the running match. The constructor pauses the engine world and
 * remembers the split-screen mode before forcing a single screen; the Start button, cancel and the
 * Return to game entry all go through OnReturnToGame, which restores that mode, unpauses and
 * exits. Leaving for the main menu instead unpauses, resets the world, stops sound and hands over
 * to a loading screen. The background texture is created in the constructor but loaded only in
 * LoadContent, so that must run before the first Draw.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvGameState;
using Calvovio.EvInput;
using Calvovio.EvSound;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGraphics;

#endregion

namespace AvatarPenaltyKick.GameScreen
{
  class PauseScreen: Calvovio.EvGameState.EvGameScreens.EvMenuScreens.EvRouletteMenu
  {
    #region Fields
    private const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
    private const string BACKGROUND_NAME = "sousmenu";
    private const string MENU_SELECT = "menuCursor";
   #endregion

    #region Properties
    #endregion

        private EvTexture m_background_texture;
    private EvSplitScreenMode m_last_mode;

    #region Initialization
    public PauseScreen(EvEngine an_engine)
      : base("Pause", MENU_SELECT, an_engine)
    {
        an_engine.PauseWorld = true;

        // The mode is saved before it is overwritten so OnReturnToGame can put the split view back
        // exactly as it was.
        m_last_mode = an_engine.SplitScreenMode;
        an_engine.SplitScreenMode = EvSplitScreenMode.NoSplitScreen;

        EvRouletteMenuItem return_to_game =
            new EvRouletteMenuItem( "Return to game", string.Empty , PauseScreen.BACKGROUND_NAME);
        EvRouletteMenuItem  return_to_main_menu =
            new EvRouletteMenuItem( "Return to main menu", string.Empty , PauseScreen.BACKGROUND_NAME);
        EvRouletteMenuItem options_menu =
            new EvRouletteMenuItem( "Options", string.Empty , PauseScreen.BACKGROUND_NAME);

        SetEntryParameters(return_to_game);
        SetEntryParameters(return_to_main_menu);
        SetEntryParameters(options_menu);

        return_to_game.m_on_selected_event += OnReturnToGame;
        return_to_main_menu.m_on_selected_event += OnReturnToMainMenu;
        options_menu.m_on_selected_event += OnOptions;

        MenuEntries.Add(return_to_game);
            MenuEntries.Add( return_to_main_menu);

        MenuTitlePositionX = 600;
        MenuTitlePositionY = 200;
        MenuPositionX = 250;
        MenuPositionY = 280;

      TransitionOffTime = TimeSpan.Zero;
      TransitionOnTime = TimeSpan.Zero;
      TitleColor = Color.DarkTurquoise;

      // This later assignment replaces the zero set above, so the screen takes 0.2 seconds to come
      // on while going off stays instant.
      TransitionOnTime = TimeSpan.FromSeconds(0.2);
      m_background_texture = new Calvovio.EvGraphics.EvTexture(
          PauseScreen.MAIN_MENU_BACKGROUND_NAME, 
          m_engine.ScreenManager);
    }

    private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
    {
      // An alpha of zero makes the unselected colour fully transparent, while the selected entry
      // uses opaque white.
      a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0);
      a_menu_entry.SelectedEntryColor = Color.White;
      a_menu_entry.StateBarColor = Color.PowderBlue ;
      a_menu_entry.StateBarFontSize = .85f;
      a_menu_entry.StateBarPosition = new Vector2( 500f, 550f);
      a_menu_entry.YSpaceBetweenEntries = 5f;

      a_menu_entry.FontSize = 1f;

      a_menu_entry.BackgroundInflateFactor = 0.05f;
      a_menu_entry.BackgroundOffset = new Point(-20, 5);
    }
    #endregion

    #region Update and Draw
    public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
    {
        // Called every frame while the pause menu updates, so any controller vibration left from
        // the match is cut off for as long as the menu is open.
        EvGamePadsManager.StopAllVibrations();


        // Start on the default player's pad resumes the game; only that pad is checked here.
        if (EvGamePadsManager.GetGamePad(Calvovio.EvEngine.DefaultPlayerIndex).StartJustPressed)
        {
            OnReturnToGame(this, null);
        }

      base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);
    }


    protected override void OnCancel()
        {
      
      // Cancelling the menu is handled the same as choosing Return to game, so the world is
      // unpaused and the saved split-screen mode restored.
      OnReturnToGame(this, null);
    }


    protected void OnReset( object a_sender, System.EventArgs an_arg)
    {
    }

    protected void OnOptions( object a_sender, System.EventArgs an_arg)
    {
          ScreenManager.StartFadeTransitionScreen(1f);
    }

    protected void OnReturnToGame( object a_sender, System.EventArgs an_arg)
    {
        // Split mode is restored and the world unpaused before ExitScreen, so the match underneath
        // resumes with its original layout.
        ScreenManager.StartFadeTransitionScreen(0f);
        m_engine.SplitScreenMode = m_last_mode;
        m_engine.PauseWorld = false;
      ExitScreen();
    }

    protected void OnReturnToMainMenu(object a_sender, System.EventArgs an_arg)
    {
        ScreenManager.StartFadeTransitionScreen(1f);
        m_engine.PauseWorld = false;

        // The world is reset and all sound stopped before EvLoadingScreen.Load is asked to bring
        // up a new MainMenuScreen.
        m_engine.ResetGameWorld();
        m_engine.SoundManager.StopAll();
      EvLoadingScreen.Load(this.m_engine, m_engine.ScreenManager, true, null,
                           new EvGameScreen[] { new MainMenuScreen( "", m_engine) });
    }

    public override void Draw(GameTime a_game_time)
    {
      // The background is rendered first, at the top-left corner, so the menu drawn by base.Draw
      // appears over it.
      Display();
      base.Draw(a_game_time);
    }

    private void Display()
    {
        m_background_texture.RenderOnScreen(Point.Zero);
      
    }
    #endregion

    #region Content
    public override void LoadContent()
    {
      if (m_content == null)
        m_content = new ContentManager(ScreenManager.Game.Services, EvSharedStruct.EvDirectories.ContentDirectory);

       m_background_texture.Load(m_content);
      base.LoadContent();
    }

    public override void UnloadContent()
    {
      if (m_content != null)
        m_content.Unload();

      base.UnloadContent();
    }
    #endregion
  }
}
