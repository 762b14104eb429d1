/*
 * Shows one high score board at a time as a scrolling list of ten rows out of a 50-slot array,
 * filled by the engine's high score component for the board named by RACES_NAMES[m_race_index]. Up
 * and down scroll, left and right cycle the board name, Y toggles between online and local lists,
 * and select leaves the screen; board and source changes refetch the list and rewrite the title. A
 * shared countdown is lowered in Draw and checked in UpdateInput and the Transition methods, and
 * it throttles held input so a move happens only when the timer has been reset to exactly zero.
 * The rows themselves are drawn from Update.
 */
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvGraphics;
using Calvovio.EvHighScores;
using Calvovio.EvHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Text;
using EvSharedStruct;

namespace AvatarPenaltyKick.GameScreen
{
    class HighScoreScreen : EvMenuScreen
    {
        /// <summary>
        /// Starting delay in seconds between repeated moves while a direction is held, and the
        /// value the delay snaps back to once input is released.
        /// </summary>
        private const float MAX_TRANSITION_TIME = 0.27f;
        /// <summary>
        /// Reads HIGHSCORES_LIST_COUNT, a const, so its value 50 is available even though it is
        /// declared further down; the result is "TOP 50: ".
        /// </summary>
        public static readonly string HIGHSCORES_TEXT = "TOP " + HIGHSCORES_LIST_COUNT + ": ";
        public static readonly string DEFAULT_TEXT = "NO HIGHSCORES YET";

        private const string MAIN_MENU_BACKGROUND_NAME = "BGhighScores";

        public static readonly Vector2 HIGHSCORES_POSITION              = new Vector2(384, 130);
        public static readonly Color   DEFAULT_COLOR                    = Color.Ivory;
        /// <summary>
        /// Board names are used both to fetch scores here and, through index 0, to submit streak
        /// scores; with a single name, left and right always land back on index 0 and only reload
        /// the same board.
        /// </summary>
        public static readonly string[] RACES_NAMES                      = { "Penalty Streak" };

        private int m_race_index                        = 0;
        private int m_scroll_index                      = 0;
        private bool m_display_only_local_highscores    = false;
        private float m_current_starting_transition_time    = MAX_TRANSITION_TIME;
        private float m_max_transition_time                 = MAX_TRANSITION_TIME;
        /// <summary>
        /// Countdown in seconds: Draw lowers it every frame, UpdateInput clamps it to 0 once it
        /// goes negative, and a move runs only when it equals exactly 0, then sets it to the
        /// current delay.
        /// </summary>
        private float m_transition_time                     = 0;

        public const int HIGHSCORES_LIST_COUNT  = 50;
        public const int MAX_DISPLAY            = 10;
        public const float FONT_SIZE            = 1;

        /// <summary>
        /// Filled in place by GetHighscores or GetLocalHighscores; slots that are null are drawn as
        /// placeholder rows.
        /// </summary>
        Highscore[] m_high_score = new Highscore[HIGHSCORES_LIST_COUNT];

        protected EvTexture m_background_texture;


        public HighScoreScreen(EvEngine a_engine)
            : base("HIGHSCORES", a_engine)
        {
            this.MenuTitlePositionX = 640;
            this.MenuTitlePositionY = 130;
            this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            // The screen opens on the online list of the first board, matching the "ONLINE" title
            // set just above.
            m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
            m_display_only_local_highscores = false;
            DrawButtons = false;
        }

        public override void Initialize()
        {
            m_current_starting_transition_time = MAX_TRANSITION_TIME;

            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);

            base.Initialize();
        }

        public override void LoadContent()
        {
            // Creates a content manager only when none exists yet, so the background texture built
            // in Initialize has one to load from.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);

            base.LoadContent();
        }

        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            // This shows how the repeat rate speeds up: the first move uses a 0.27 s delay; if a
            // direction is still pressed when it expires, the delay becomes 0.243 s, then 0.2187
            // s, each step multiplying by 0.9. Releasing every direction restores 0.27 s.
            if (m_transition_time < 0)
            {
                m_transition_time = 0;
                if (an_input_state.MenuDownPressed || an_input_state.MenuUpPressed || an_input_state.MenuLeftPressed || an_input_state.MenuRightPressed)
                {
                    m_current_starting_transition_time *= 0.9f;
                }
                else
                {
                    m_current_starting_transition_time = m_max_transition_time;
                }
            }

            // At most one action runs per call, in this priority: left, right, up, down, select,
            // then Y.
            if (an_input_state.MenuLeftPressed)
            {
                TransitionLeft();
            }
            else if (an_input_state.MenuRightPressed)
            {
                TransitionRight();
            }
            else if (an_input_state.MenuUpPressed)
            {
                TransitionUp();
            }
            else if (an_input_state.MenuDownPressed)
            {
                TransitionDown();
            }
            else if (an_input_state.MenuSelect)
            {
                ExitScreen();
            }
            else if (an_input_state.YButtonJustPressed)
            {
                LocalOnlineSwitch();
            }

            base.UpdateInput(an_input_state);
        }

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            // Rows are drawn only while the screen is uncovered and not exiting. The loop covers
            // indices m_scroll_index to m_scroll_index + 9, bounded by the array length.
            if (!a_covered_by_another_screen && !IsExiting)
            {
                Vector2 next_pos = HIGHSCORES_POSITION;
                for(int i = m_scroll_index; i < m_high_score.Length && i < m_scroll_index + MAX_DISPLAY; i ++)
                {
                    if(m_high_score[i] != null)
                    {
                        next_pos = DisplayHighScore(next_pos, i);
                    }
                    else
                    {
                        // Ranks are shown one-based, so slot 0 reads "1. NO HIGHSCORES YET".
                        StringBuilder tmp_builder = new StringBuilder((i + 1).ToString());

                        tmp_builder.Append(". ");
                        tmp_builder.Append(DEFAULT_TEXT);

                        string tmp_str = tmp_builder.ToString();

                        m_engine.FontManager.DrawString(ref tmp_str, next_pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, 1f);

                        // Each row moves the pen down by the measured height of its own text in
                        // the second font, so rows stack without a fixed line height.
                        next_pos.Y += m_engine.FontManager.MeasureSecondFontString(tmp_str).Y * 1f;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a row such as "3.  12 goals.     Name " from slot i, draws it at pos and returns
        /// pos moved down by that row's height for the next row.
        /// </summary>
        private Vector2 DisplayHighScore(Vector2 pos, int i)
        {
            StringBuilder tmp_builder = new StringBuilder((i + 1).ToString());

            tmp_builder.Append(".  ");

            tmp_builder.Append(m_high_score[i].Score);
            tmp_builder.Append(" goals.     ");

            tmp_builder.Append(m_high_score[i].Gamer);
            tmp_builder.Append(" ");

            string tmp_str = tmp_builder.ToString();

            m_engine.FontManager.DrawString(ref tmp_str, pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, 1f);

            pos.Y += m_engine.FontManager.MeasureSecondFontString(tmp_str).Y * 1f;

            return pos;
        }

        public override void Draw(GameTime a_game_time)
        {
            // The repeat countdown is lowered here by each frame's elapsed time, so throttling
            // advances once per Draw call.
            m_transition_time -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            /* Skin which will be displayed */
            if (!IsExiting)
            {
                m_background_texture.RenderOnScreen(Point.Zero);
            }

            base.Draw(a_game_time);
        }

        private void TransitionDown()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_scroll_index++;

                // Clamps to 40 (50 - 10) so the last page still shows ten slots, ranks 41 to 50.
                if (m_scroll_index > HIGHSCORES_LIST_COUNT - MAX_DISPLAY)
                {
                    m_scroll_index = HIGHSCORES_LIST_COUNT - MAX_DISPLAY;
                }
                Engine.SoundManager.Play2DCue("updown");
            }
        }

        private void TransitionUp()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_scroll_index--;

                // Stops at the top of the list instead of wrapping.
                if (m_scroll_index < 0)
                {
                    m_scroll_index = 0;
                }
                Engine.SoundManager.Play2DCue("updown");
            }
        }

        private void TransitionLeft()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_race_index--;
                // The board index wraps from the first name to the last.
                if (m_race_index < 0)
                {
                    m_race_index = RACES_NAMES.Length - 1;
                }

                // The list is refetched for the new board from whichever source, online or local,
                // is currently selected, and the title prefix follows the same flag.
                if(!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    this.MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                else
                {
                    this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }

                Engine.SoundManager.Play2DCue("updown");
            }
        }

        private void LocalOnlineSwitch()
        {
            if (m_transition_time == 0)
            {
                // Flipping the flag first makes the refetch and title below use the new source.
                m_display_only_local_highscores = !m_display_only_local_highscores;
                m_transition_time = m_current_starting_transition_time;

                if (!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    this.MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                else
                {
                    this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }

                Engine.SoundManager.Play2DCue("updown");
            }
        }

        private void TransitionRight()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_race_index++;
                // Wraps from the last board name back to the first.
                if (m_race_index > RACES_NAMES.Length - 1)
                {
                    m_race_index = 0;
                }

                if (!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    this.MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                else
                {
                    this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                Engine.SoundManager.Play2DCue("updown");
            }
        }

        private void DrawLeftStickButton()
        {
            // Uses the screen's TransitionAlpha so the hints fade with the screen. The hints label
            // the left stick's left-right motion "Track" and its up-down motion "Scroll".
            Color tmp_color = new Color(FONT_COLOR.R, FONT_COLOR.G, FONT_COLOR.B, TransitionAlpha);

            string tmp_str = "Track";
            ScreenManager.FontManager.DrawString(m_engine.ScreenManager.GlobalResources.LeftThumbstickLeftRightButton, 0.3f, ref tmp_str, EvPositionHelper.m_menu_L_stick_left_right_messages_pos, tmp_color, 1, 0.8f);

            tmp_str = "Scroll";

            ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.LeftThumbstickUpDownButton, 0.3f, ref tmp_str, EvPositionHelper.m_menu_L_stick_up_down_messages_pos, tmp_color, 1, 0.8f);
        }
    }
}
