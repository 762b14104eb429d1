/*
 * Shows a scrollable list of up to 50 high score entries for one named board, either the online or
 * the local list, ten rows at a time over a background texture. The constructor and each left,
 * right or Y action refill m_high_score through the engine's high score component and rebuild the
 * menu title to match the current board and mode. Input is throttled by a countdown that Draw
 * lowers each frame and UpdateInput snaps back to zero, and the Transition methods act only when
 * it is exactly zero. The rows are drawn from Update, not Draw, and only while the screen is
 * neither covered nor exiting.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using EvSharedStruct;
using Calvovio.EvGraphics;
using Calvovio.EvHighScores;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvHelpers;
using System.Text;

namespace AvatarKungFu.GameScreens
{
    // This screen displays the online or local high scores.
    internal class HighScoreScreen : EvMenuScreen
    {

        #region Fields

        /// <summary>
        /// Filled in place by GetHighscores or GetLocalHighscores; a null slot is shown as a NO
        /// HIGHSCORES YET row. Its length of 50, together with MAX_DISPLAY of 10, gives the scroll
        /// limit of 40 used in TransitionDown.
        /// </summary>
        private Highscore[] m_high_score = new Highscore[HIGHSCORES_LIST_COUNT];

        public const int HIGHSCORES_LIST_COUNT = 50;

        private const float MAX_TRANSITION_TIME = 0.27f;

        /// <summary>
        /// Delay applied after each accepted action. UpdateInput shrinks it by 10% for each repeat
        /// while a direction is held, and restores it to m_max_transition_time when none is held.
        /// Example: the first three delays are 0.27, 0.243 and 0.2187 seconds.
        /// </summary>
        private float m_current_starting_transition_time = MAX_TRANSITION_TIME;

        private float m_max_transition_time = MAX_TRANSITION_TIME;

        public const int MAX_DISPLAY = 10;

        public const float FONT_SIZE = 1.0f;

        // Which race type selected ?
        private int m_race_index = 0;

        // Which result to display
        private int m_scroll_index = 0;

        /// <summary>
        /// False shows the online list and true shows the local one. Only LocalOnlineSwitch flips
        /// it, and every refetch and title picks its call and prefix from it.
        /// </summary>
        private bool m_display_only_local_highscores = false;

        // Buttons can be pressed when not believed they should be
        private float m_transition_time = 0.0f;

        public static readonly string HIGHSCORES_TEXT = "TOP 50: ";

        public static readonly string DEFAULT_TEXT = "NO HIGHSCORES YET";

        /// <summary>
        /// Top-left of the first row; each later row is placed below the previous one by the
        /// measured height of its text.
        /// </summary>
        public static readonly Vector2 HIGHSCORES_POSITION = new Vector2(384, 130);

        public static readonly Color DEFAULT_COLOR = Color.Ivory;

        /// <summary>
        /// Board names passed to the high score component and shown in the title. Left and right
        /// cycle m_race_index through this array, so with this single entry both keep index 0 and
        /// only refetch the same board.
        /// </summary>
        public static readonly string[] GAMES_NAMES = new string[] { "Avatar Kung Fu" };

        private const string MAIN_MENU_BACKGROUND_NAME = "BGhighScores";

        protected EvTexture m_background_texture;

        private const int JUMP_EVENTS_INDEX = 0;

        /// <summary>
        /// Lower bound below which TransitionLeft wraps m_race_index to the last name.
        /// </summary>
        private const int MIN_RACE_INDEX = 0;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public HighScoreScreen(EvEngine a_engine)
            : base("HIGHSCORES", a_engine)
        {
            MenuTitlePositionX = 640;
            MenuTitlePositionY = 130;
            // Starts in online mode, matching m_display_only_local_highscores being false, so the
            // title reads ONLINE TOP 50: followed by the first board name.
            MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
            // Fills m_high_score with the online entries for the first board before the screen is
            // first updated.
            m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
            m_display_only_local_highscores = false;
            DrawButtons = false;
        }

        /// <summary>
        /// Initializes the input device on the second pass.
        /// </summary>
        public override void Initialize()
        {
            // Restores the full delay whenever the screen is initialized, so a repeat delay
            // shortened on an earlier visit does not carry over.
            m_current_starting_transition_time = MAX_TRANSITION_TIME;

            // Only created here; LoadContent loads it and therefore relies on Initialize having
            // run first.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);

            base.Initialize();
        }

        /// <summary>
        /// Load graphical content.
        /// </summary>
        public override void LoadContent()
        {
            // Reuses an existing content manager, and creates one rooted at the engine content
            // directory only when none is set.
            if (m_content == null)
            {
                m_content = new ContentManager(ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);

            base.LoadContent();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Handles the menu input of the high score screen.
        /// </summary>
        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            // Draw counts m_transition_time down from the delay set by the last action. Once it
            // drops below zero, it is snapped to exactly 0 so the equality checks in the
            // Transition methods pass again. While it is still positive, every action except
            // select is ignored. It starts at 0, so the first press acts at once.
            if (m_transition_time < 0)
            {
                m_transition_time = 0.0f;

                if ((an_input_state.MenuDownPressed) ||
                    (an_input_state.MenuUpPressed) ||
                    (an_input_state.MenuLeftPressed) ||
                    (an_input_state.MenuRightPressed)
                    )
                {
                    // Holding a direction when the delay runs out makes the next delay 10%
                    // shorter, so held scrolling speeds up. If all four directions are released at
                    // that moment, the delay goes back to m_max_transition_time.
                    m_current_starting_transition_time *= 0.9f;
                }
                else
                {
                    m_current_starting_transition_time = m_max_transition_time;
                }

            }

            // The else-if chain runs at most one action per frame, in the order left, right, up,
            // down, select, Y.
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
                // Select closes the screen without waiting for the delay.
                ExitScreen();
            }
            else if (an_input_state.YButtonJustPressed)
            {
                LocalOnlineSwitch();
            }

            base.UpdateInput(an_input_state);
        }

        /// <summary>
        /// Displays the visible high score entries.
        /// </summary>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            if (!a_covered_by_another_screen && !IsExiting)
            {
                Vector2 l_position = HIGHSCORES_POSITION;
                // Draws at most MAX_DISPLAY rows from m_scroll_index on, stopping at the end of
                // the array. With m_scroll_index capped at 40, the last page shows entries 41 to
                // 50.
                for (int l_count = m_scroll_index; l_count < m_high_score.Length && l_count < m_scroll_index + MAX_DISPLAY; l_count++)
                {
                    if (m_high_score[l_count] != null)
                    {
                        // A negative m_race_index builds a row from ScoreTime; any other index
                        // takes the points row below.
                        if (m_race_index < 0)
                        {
                            StringBuilder l_output_string = new StringBuilder((l_count + 1).ToString());
                            l_output_string.Append(".  ");
                            l_output_string.Append(EvDisplayHelper.DisplayTimeSpan(ref m_high_score[l_count].ScoreTime));
                            l_output_string.Append(" ");
                            l_output_string.Append(m_high_score[l_count].Gamer);
                            l_output_string.Append(" ");

                            m_engine.FontManager.DrawString(
                            l_output_string.ToString(),
                            l_position,
                                        DEFAULT_COLOR,
                                        EvFontManager.EvFontAlignment.Left,
                            1,
                            1.0f);

                            // Row height comes from measuring the drawn text with the second font,
                            // so the next row starts just below this one.
                            l_position.Y += m_engine.FontManager.MeasureSecondFontString(l_output_string.ToString()).Y * 1.0f;
                        }
                        else
                        {
                            // The cast to int drops any fractional part of Score before
                            // formatting.
                            string l_points = string.Format("{0} pts ", (int)m_high_score[l_count].Score);

                            // Ranks count from 1, so array index 2 with 500 points begins "3.  500
                            // pts", followed by the gamer name and AdditionalStuff.
                            StringBuilder l_output_string = new StringBuilder((l_count + 1).ToString());
                            l_output_string.Append(".  ");
                            l_output_string.Append(l_points);
                            l_output_string.Append(m_high_score[l_count].Gamer);
                            l_output_string.Append(" ");
                            l_output_string.Append(m_high_score[l_count].AdditionalStuff);
                            m_engine.FontManager.DrawString(
                            l_output_string.ToString(),
                            l_position,
                                        DEFAULT_COLOR,
                                        EvFontManager.EvFontAlignment.Left,
                            1,
                            1.0f);

                            l_position.Y += m_engine.FontManager.MeasureSecondFontString(l_output_string.ToString()).Y * 1.0f;
                        }
                    }
                    else
                    {
                        // An empty slot still gets a numbered row, so a list with three entries
                        // fills the remaining seven of the ten rows with NO HIGHSCORES YET.
                        StringBuilder l_default = new StringBuilder((l_count + 1).ToString());
                        l_default.Append(". ");
                        l_default.Append(DEFAULT_TEXT);
                        m_engine.FontManager.DrawString(
                        l_default.ToString(),
                        l_position,
                                    DEFAULT_COLOR,
                                    EvFontManager.EvFontAlignment.Left,
                        1,
                        1.0f);

                        l_position.Y += m_engine.FontManager.MeasureSecondFontString(l_default.ToString()).Y * 1.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the high score screen.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            // The input delay counts down here by elapsed game seconds, so it only advances on
            // frames when this screen is drawn. UpdateInput resets it once it passes zero.
            m_transition_time -= (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (!IsExiting)
            {
                // The background is skipped while the screen is exiting.
                m_background_texture.RenderOnScreen(Point.Zero);
            }

            base.Draw(a_game_time);
        }

        /// <summary>
        /// Scroll down the list
        /// </summary>
        private void TransitionDown()
        {
            // Acts only when the delay has been reset to exactly 0. It then restarts the delay at
            // the current repeat value before moving.
            if (m_transition_time == 0.0f)
            {
                m_transition_time = m_current_starting_transition_time;

                m_scroll_index++;

                // 40 is HIGHSCORES_LIST_COUNT minus MAX_DISPLAY, so the last page still shows ten
                // rows, 41 to 50.
                if (m_scroll_index > 40)
                    m_scroll_index = 40;

                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Scroll up the list
        /// </summary>
        private void TransitionUp()
        {
            if (m_transition_time == 0.0f)
            {
                m_transition_time = m_current_starting_transition_time;

                m_scroll_index--;

                // Clamped at the top rather than wrapping, so Up on the first page only plays the
                // sound.
                if (m_scroll_index < 0)
                    m_scroll_index = 0;

                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Transition to a previous race type
        /// </summary>
        private void TransitionLeft()
        {
            if (m_transition_time == 0.0f)
            {
                m_transition_time = m_current_starting_transition_time;

                m_race_index--;
                // Wraps from the first board to the last.
                if (m_race_index < MIN_RACE_INDEX)
                    m_race_index = GAMES_NAMES.Length - 1;

                // The fetch overwrites m_high_score in place from the source that matches the
                // current mode. m_scroll_index is kept, so the list stays on the same page.
                if (!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                }
                else
                {
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                }

                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// online or offline switch
        /// </summary>
        private void LocalOnlineSwitch()
        {
            if (m_transition_time == 0.0f)
            {
                // The mode flips before the refetch, so the fetch and the title below use the new
                // mode.
                m_display_only_local_highscores = !m_display_only_local_highscores;
                m_transition_time = m_current_starting_transition_time;

                if (!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                }
                else
                {
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                }

                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Transition to a next race type
        /// </summary>
        private void TransitionRight()
        {
            if (m_transition_time == 0.0f)
            {
                m_transition_time = m_current_starting_transition_time;

                m_race_index++;
                // Wraps past the last board back to 0; Count() here and Length in TransitionLeft
                // give the same array size.
                if (m_race_index > GAMES_NAMES.Count() - 1)
                    m_race_index = 0;

                if (!m_display_only_local_highscores)
                {
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                }
                else
                {
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                }
                else
                {
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                }

                Engine.SoundManager.Play2DCue("updown");
            }
        }


        /// <summary>
        /// Draws the left stick help messages
        /// </summary>
        private void DrawLeftStickButton()
        {
            // The help labels use FONT_COLOR's RGB but take their alpha from TransitionAlpha.
            Color l_translucent = new Color(FONT_COLOR.R, FONT_COLOR.G, FONT_COLOR.B, TransitionAlpha);

            // left - right
            //
            string l_text = "Track";
            // Left/right on the left stick is labelled Track, matching the board switch, and
            // up/down is labelled Scroll, matching the list movement.
            this.ScreenManager.FontManager.DrawString(
                        m_engine.ScreenManager.GlobalResources.LeftThumbstickLeftRightButton,
                        0.3f,
                        l_text,
                        EvPositionHelper.m_menu_L_stick_left_right_messages_pos,
                        l_translucent,
                        1,
                        0.8f);

            // up-down
            //
            l_text = "Scroll";
            this.ScreenManager.FontManager.DrawString(
                        ScreenManager.GlobalResources.LeftThumbstickUpDownButton,
                        0.3f,
                        l_text,
                        EvPositionHelper.m_menu_L_stick_up_down_messages_pos,
                        l_translucent,
                        1,
                        0.8f);
        }

        #endregion



    }
}
