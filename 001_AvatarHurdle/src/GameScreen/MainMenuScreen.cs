/*
 * Builds the main menu as a roulette menu in which each entry fires a handler that pushes another
 * screen onto the screen manager, usually after starting a fade. Trial status is read from
 * Guide.IsTrialMode on every Update. While the game is in trial mode, the 400m, championship and
 * high-score entries get a gray highlight, and their handlers show a purchase message box instead
 * of opening their screen. Once the game is bought, the buy entry is removed. Initialize creates
 * the background texture and LoadContent loads it, so both must run before Draw uses it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuItems;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;

using AvatarHurdle.GameScreen;

namespace AvatarHurdle.GameScreen
{
    class MainMenuScreen : EvRouletteMenu
    {
	#region variable
	private const string MAIN_MENU_BACKGROUND_NAME = "BGmainMenu";
	private const string BACKGROUND_NAME = "sousmenu";
	private const string MENU_SELECT = "menuCursor";

	protected EvTexture m_background_texture;

	/// <summary>
	/// Kept so that Update can remove this entry once trial mode ends. It is null when the menu was
	/// built outside trial mode, or after the entry has been removed.
	/// </summary>
	private EvRouletteMenuItem m_buy_entry;
	private EvRouletteMenuItem long_jump_mode;
	/// <summary>
	/// triple_jump_mode holds the 400m entry. It, championship_mode and high_score are recolored on
	/// each Update according to trial status.
	/// </summary>
	private EvRouletteMenuItem championship_mode;

	private EvRouletteMenuItem high_score;
	private EvRouletteMenuItem triple_jump_mode;

	/// <summary>
	/// Makes the trial-mode reset of the selection to the first entry happen only on the first
	/// trial-mode Update.
	/// </summary>
	bool m_init = false;
	#endregion

	#region constructor
	/// <summary>
	/// Entries in order: 110m hurdles, 400m hurdles, championship, high scores, options, and in
	/// trial mode the buy entry last.
	/// </summary>
	public MainMenuScreen(string a_title, Calvovio.EvEngine a_engine)
		: base(a_title, MENU_SELECT, a_engine)
	{
		long_jump_mode = AddEntry("110m Hurdles", "Run the 110 meters hurdles", On110mHurdleSelection);
		triple_jump_mode = AddEntry("400m Hurdles", "Run the 400 meters hurdles", On400mHurdleSelection);
		championship_mode = AddEntry("Championship", "110m hurdles then 400m hurdles, for the medals", OnChampionshipSelection);
		high_score = AddEntry("High Scores", "Local and online best times", OnHighScoreSelection);
		AddEntry("Options", "Music and sound effects volume", OnOptionsSelection);
		// Trial status is checked only once here. The buy entry is added last, so removing it
		// later does not shift the indices of the other entries.
		if (Guide.IsTrialMode)
		{
			m_buy_entry = AddEntry(GameResource.BuyGame, GameResource.BuyGameStatus, OnBuyGame);
		}
	}

	/// <summary>
	/// Adds one entry that calls a_handler when selected.
	/// </summary>
	private EvRouletteMenuItem AddEntry(string a_text, string a_status_text, EventHandler<EventArgs> a_handler)
	{
		// BACKGROUND_NAME is the texture drawn behind each entry. Styling is applied before the
		// entry joins MenuEntries.
		EvRouletteMenuItem l_entry = new EvRouletteMenuItem(a_text, a_status_text, BACKGROUND_NAME);
		l_entry.m_on_selected_event += a_handler;
		SetEntryParameters(l_entry);
		MenuEntries.Add(l_entry);
		return l_entry;
	}
	#endregion

	#region draw
	public override void Draw(GameTime a_game_time)
	{
		// Draw the background
		m_background_texture.RenderOnScreen(Point.Zero);

		// Draw the menue
		base.Draw(a_game_time);
	}
	#endregion

	#region initialize

	public override void Initialize()
	{
		// initialisation du menue
		base.Initialize();

		// chargement de la texture du menue
		m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
		m_engine.SoundManager.SetStreamedWaveBank("MusicBank.xwb");

		// init high score
		Engine.GetHighScoreComponent().Enabled = true;
	}

	public override void LoadContent()
	{
		base.LoadContent();
		m_background_texture.Load(m_content);
	}

	public override void UnloadContent()
	{
		base.UnloadContent();
	}

	#endregion

	#region mise a jour

	public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
	{
		// maj du menue
		if (Guide.IsTrialMode == false)
		{
			// Runs once after a purchase. The null test prevents a second removal. The selection
			// goes back to index 0 because the old index could point past the shorter list; for
			// example, index 5 is out of range once only five entries remain.
			if (m_buy_entry != null)
			{
				MenuEntries.Remove(m_buy_entry);
				m_buy_entry = null;
				SelectedEntryIndex = 0;
			}
		}

		if (Guide.IsTrialMode == false)
		{
			triple_jump_mode.SelectedEntryColor = Color.White;
			championship_mode.SelectedEntryColor = Color.White;
			high_score.SelectedEntryColor = Color.White;
		}
		else
		{
			triple_jump_mode.SelectedEntryColor = Color.Gray;
			championship_mode.SelectedEntryColor = Color.Gray;
			high_score.SelectedEntryColor = Color.Gray;

			// In trial mode the selection is forced to the first entry, 110m hurdles, a single
			// time.
			if (m_init == false)
			{
				SelectedEntryIndex = 0;
				m_init = true;
			}
		}

		m_engine.SoundManager.PlayGameMusic("menuMusic");

		// The base class processes menu input after this frame's entry colors are set.
		base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

		// timeout a la fin de la demo
		QuitDemoIfTimeOut(a_game_time);
	}

	#endregion

	#region entry
	protected override void OnCancel()
	{
		// Back on the main menu asks to quit the game rather than closing this screen.
		OnQuitGameConfirmationMsg(this, EventArgs.Empty);
	}

	protected void OnOptionsSelection(Object a_sender, EventArgs an_arg)
	{
		ScreenManager.StartFadeTransitionScreen(1.0f);
		ScreenManager.AddScreen(new OptionsScreen(Engine));
	}

	protected void On110mHurdleSelection(Object a_sender, EventArgs an_arg)
	{
		ScreenManager.StartFadeTransitionScreen(2.0f);
		// False means a single event, not a championship.
		ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, EventType.HURDLE_110, false));
	}

	protected void On400mHurdleSelection(Object a_sender, EventArgs an_arg)
	{
		if (Guide.IsTrialMode == true)
		{
			EvMsgBox message_box = new EvMsgBox("Get full game to play 400m hurdle!");
			ScreenManager.AddScreen(message_box);
			return;
		}
		ScreenManager.StartFadeTransitionScreen(2.0f);
		ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, EventType.HURDLE_400, false));
	}

	protected void OnChampionshipSelection(Object a_sender, EventArgs an_arg)
	{
		// The fade starts before the trial check, so it also runs when only the message box is
		// shown.
		ScreenManager.StartFadeTransitionScreen(2.0f);
		if (Guide.IsTrialMode == true)
		{
			EvMsgBox message_box = new EvMsgBox("Get full game to play championship!");
			ScreenManager.AddScreen(message_box);
		}
		else
		{
			// A championship starts with the 110m event, and true marks the run as a championship.
			ScreenManager.AddScreen(new PlayerSelectionScreen(Engine, EventType.HURDLE_110, true));
		}
	}

	protected void OnHighScoreSelection(Object a_sender, EventArgs an_arg)
	{
		if (Guide.IsTrialMode == true)
		{
			EvMsgBox message_box = new EvMsgBox("Get full game to see local and online highscores!");
			ScreenManager.AddScreen(message_box);
		}
		else
		{
			ScreenManager.StartFadeTransitionScreen(2.0f);
			// Opening goes through OnTrialHighScore, which starts its own one-second fade after
			// this two-second one.
			OnTrialHighScore(a_sender, an_arg);
		}
	}

	protected void OnTrialHighScore(Object a_sender, EventArgs an_arg)
	{
		ScreenManager.StartFadeTransitionScreen(1.0f);
		ScreenManager.AddScreen(new HighScoreScreen(Engine));
	}

	private void SetEntryParameters(EvRouletteMenuItem a_menu_entry)
	{
		// set color
		a_menu_entry.UnselectedEntryColor = new Color(Color.Black, 0); // change the background color relative to transparancy (100%)
		a_menu_entry.SelectedEntryColor = Color.White;
		a_menu_entry.StateBarColor = Color.PowderBlue;

		// set state bar
		a_menu_entry.StateBarFontSize = 0.85f;
		a_menu_entry.StateBarPosition = new Vector2(500, 550);
		a_menu_entry.YSpaceBetweenEntries = 5.0f;

		// set font size
		a_menu_entry.FontSize = 1.0f;

		// set back ground
		a_menu_entry.BackgroundInflateFactor = 0.05f;
		a_menu_entry.BackgroundOffset = new Point(-20, 5);
	}
	#endregion
}
}
