/*
 * Shows a scrollable table of best race times for one of three races over a background image, and
 * lets the player change race, scroll, and toggle between online and local lists. The fixed-size
 * m_high_score array is refilled by the engine's highscore component each time the race or the
 * online/local mode changes, and the title is rebuilt to match. Draw counts down a shared repeat
 * timer, and UpdateInput resets it to zero once it expires. The navigation methods act only while
 * that timer is exactly zero, which throttles held input. Rows are drawn during Update, starting
 * from the current scroll index.
 */
using System;
using System.Linq;
using System.Text;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvHighScores;
using Calvovio.EvHelpers;

using EvSharedStruct;

namespace SummerGames.GameScreen
{
	class HighScoreScreen : EvMenuScreen
	{
		#region Constants
		/// <summary>
		/// Size of the array handed to the highscore component. With MAX_DISPLAY of 10 and the
		/// scroll clamp of 4 * MAX_DISPLAY, the last page shows slots 40 to 49, labelled 41. to 50.
		/// </summary>
		public const int HIGHSCORES_LIST_COUNT = 50;//It should be longer than MAX_DISPLAY
		public const int MAX_DISPLAY = 10;
		public const float FONT_SIZE = 1.0f;
		public static readonly string HIGHSCORES_TEXT = "TOP 50: ";
        public static readonly string DEFAULT_TEXT = "NO HIGHSCORES YET";
		public static readonly Vector2 HIGHSCORES_POSITION = new Vector2(384,130);
        public static readonly Color DEFAULT_COLOR = Color.Ivory;
        /// <summary>
        /// Race keys passed to the highscore component and shown in the title. m_race_index indexes
        /// this array and wraps at both ends.
        /// </summary>
        public static readonly string[] RACES_NAMES = new string[] { "100m", "200m", "400m" };
		#endregion
		#region Fields
		Highscore[] m_high_score = new Highscore[HIGHSCORES_LIST_COUNT];
        int m_race_index;
        /// <summary>
        /// First slot shown on screen. It stays between 0 and 40 and is kept when the race or the
        /// online/local mode changes.
        /// </summary>
        int m_scroll_index;
        bool m_display_only_local_highscores;
		#endregion
		#region Transition fields
		float m_transition_time;
		const float MAX_TRANSITION_TIME = 0.27f;
		/// <summary>
		/// Delay armed by the next navigation step. It shrinks by 10% on each repeat while a
		/// direction is held, giving 0.27, 0.243, then 0.2187 seconds, and returns to 0.27 once no
		/// direction is pressed.
		/// </summary>
		float m_current_starting_transition_time = MAX_TRANSITION_TIME;
		float m_max_transition_time = MAX_TRANSITION_TIME;
		#endregion		
		protected EvTexture m_background_texture;
		const string MAIN_MENU_BACKGROUND_NAME = "BGhighScores";
		public HighScoreScreen(EvEngine a_engine) : base("HIGHSCORES", a_engine)
		{
            MenuTitlePositionX = 640;
            MenuTitlePositionY = 130;
            // m_race_index starts at 0, so the screen opens on the online 100m list.
            MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
			m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
            m_display_only_local_highscores = false;
		}

		public override void Initialize()
		{
			m_current_starting_transition_time = MAX_TRANSITION_TIME;
			m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
			base.Initialize();
		}

		public override void LoadContent()
		{
			// A content manager is built only if none exists yet, so one that is already present
			// is reused.
			if (m_content == null)
			{
				m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
			}
			m_background_texture.Load(m_content);
			base.LoadContent();
		}

		public override void UpdateInput(EvGameScreenInputState an_input_state) 
		{
			//Local or online highscore toggle
			//Global or per race highscore toggle
			if (m_transition_time < 0)
			{
				m_transition_time = 0;
				if (an_input_state.MenuDownPressed || an_input_state.MenuUpPressed || an_input_state.MenuLeftPressed || an_input_state.MenuRightPressed)
					m_current_starting_transition_time *= 0.9f;
				else
					m_current_starting_transition_time = m_max_transition_time;
			}

			// Only one action runs per call. Left and right take priority over up and down, and
			// select and the Y button are handled only when no direction is pressed. Select exits
			// without waiting for the timer.
			if (an_input_state.MenuLeftPressed)
				TransitionLeft();
			else if (an_input_state.MenuRightPressed)
				TransitionRight();
			else if (an_input_state.MenuUpPressed)
				TransitionUp();
			else if (an_input_state.MenuDownPressed)
				TransitionDown();
			else if (an_input_state.MenuSelect)
				ExitScreen();
			else if (an_input_state.YButtonJustPressed)
                LocalOnlineSwitch();
				
			base.UpdateInput(an_input_state);	
		}

		public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
		{
			base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

			if (!a_covered_by_another_screen && !IsExiting)
			{
                Vector2 current_position = HIGHSCORES_POSITION;                
				// Draws at most MAX_DISPLAY rows starting at m_scroll_index. For m_scroll_index 3
				// this shows slots 3 to 12, labelled 4. to 13.
				for (int i = m_scroll_index; i < m_high_score.Length && i < m_scroll_index + MAX_DISPLAY; ++i)
				{
					// An empty slot still takes a row, labelled with its rank and the default
					// text, so the list keeps the same height.
					if (m_high_score[i] != null)
					{
						StringBuilder sb = new StringBuilder(((i+1)).ToString());
						sb.Append(".  ");
						sb.Append(EvDisplayHelper.DisplayTimeSpan(ref m_high_score[i].Score));
						sb.Append(" ");
						sb.Append(m_high_score[i].Gamer);
						sb.Append(" ");
						String str = sb.ToString();
						m_engine.FontManager.DrawString(ref str, current_position, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, 1.0f);
						// Each row moves the next one down by the measured height of its own text.
						current_position.Y += m_engine.FontManager.MeasureSecondFontString(str).Y * 1.0f;
					}
					else
					{
						StringBuilder sb = new StringBuilder(((i + 1)).ToString());
						sb.Append(". ");
						sb.Append(DEFAULT_TEXT);
						String str = sb.ToString();
						m_engine.FontManager.DrawString(ref str, current_position, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, 1.0f);
						current_position.Y += m_engine.FontManager.MeasureSecondFontString(str).Y * 1.0f;
					}
				}
			}
		}

		public override void Draw(GameTime a_game_time)
		{
			// The timer counts down by real frame time even while the screen is exiting; only the
			// background drawing is skipped then.
			m_transition_time -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
			//Texture set background
			if (!IsExiting)
                m_background_texture.RenderOnScreen(Point.Zero);

			base.Draw(a_game_time);
		}
		#region Transitions
		void TransitionDown()
		{
			if (m_transition_time == 0)
			{
				m_transition_time = m_current_starting_transition_time;
				m_scroll_index++;
				// This clamp keeps the visible window inside the array: index 40 plus 10 rows ends
				// at slot 49.
				if (m_scroll_index > 4 * MAX_DISPLAY)
					m_scroll_index = 4 * MAX_DISPLAY;
				Engine.SoundManager.Play2DCue("updown");
			}
		}

		void TransitionUp()
		{
			if (m_transition_time == 0)
			{
				m_transition_time = m_current_starting_transition_time;
				m_scroll_index--;
				if (m_scroll_index < 0)
					m_scroll_index = 0;
				Engine.SoundManager.Play2DCue("updown");
			}
		}

		void TransitionLeft()
		{
			if (m_transition_time == 0)
			{
				m_transition_time = m_current_starting_transition_time;
				m_race_index--;
				// Wraps around, so stepping left from 100m goes to 400m.
				if (m_race_index < 0)
					m_race_index = RACES_NAMES.Length -1;
				if (!m_display_only_local_highscores)
				{
					m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
					MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
				}
				else
				{
					m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
					MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
				}
				Engine.SoundManager.Play2DCue("updown");
			}
		}

        void LocalOnlineSwitch()
        {
            if (m_transition_time == 0)
            {
                // The flag flips before the fetch, so the list loaded and the title prefix match
                // the new mode.
                m_display_only_local_highscores = !m_display_only_local_highscores;
                m_transition_time = m_current_starting_transition_time;
                if (!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                Engine.SoundManager.Play2DCue("updown");
            }
        }

		void TransitionRight()
		{
			if (m_transition_time == 0)
			{
				m_transition_time = m_current_starting_transition_time;
				m_race_index++;
				// Wraps around, so stepping right from 400m returns to 100m.
				if (m_race_index > RACES_NAMES.Length - 1)
					m_race_index = 0;
				if (!m_display_only_local_highscores)
				{
					m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
					MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
				}
				else
				{
					m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
					MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
				}
				Engine.SoundManager.Play2DCue("updown");
			}
		}

		private void DrawLeftStickButton()
		{
			//Only show Dpad messages
			//Direction
			Color message_color = new Color(FONT_COLOR.R, FONT_COLOR.G, FONT_COLOR.B, TransitionAlpha);
			String message_text = "Track";
			ScreenManager.FontManager.DrawString(m_engine.ScreenManager.GlobalResources.LeftThumbstickLeftRightButton,
				0.3f, ref message_text, EvPositionHelper.m_menu_L_stick_left_right_messages_pos, message_color, 1, 0.8f);
			//Scrolling
			message_text = "Scroll";
			ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.LeftThumbstickUpDownButton,
				0.3f, ref message_text, EvPositionHelper.m_menu_L_stick_up_down_messages_pos, message_color, 1, 0.8f); 
		}
		#endregion
	}
}
