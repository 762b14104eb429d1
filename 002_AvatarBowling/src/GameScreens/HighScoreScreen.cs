/*
 * Shows a ranked list of up to fifty high scores, ten rows at a time, for a game named in
 * GAMES_NAMES, and can switch between the online list and the local list. The constructor fills
 * m_high_score from the engine's high-score component. UpdateInput turns menu input into scroll
 * steps, game switches, list switches or leaving the screen. Update writes the visible rows as
 * text each frame, and Draw renders the background. A repeat timer ties these together: Draw
 * counts m_transition_time down, UpdateInput sets it back to exactly zero once it goes negative,
 * and each step method acts only at zero and then reloads the timer.
 */
#region

using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvHighScores;
using EvSharedStruct;

#endregion



namespace AvatarBowling.GameScreens
{
    class HighScoreScreen : EvMenuScreen
    {
        #region fields  

        /// <summary>
        /// Middle part of the menu title, placed between "ONLINE " or "LOCAL " and the game name.
        /// </summary>
        public static readonly string HIGHSCORES_TEXT = "TOP 50: ";
        /// <summary>
        /// Text shown for any slot in m_high_score that holds no entry.
        /// </summary>
        public static readonly string DEFAULT_TEXT = "NO HIGHSCORES YET";

        /// <summary>
        /// Top-left position of the first visible row; each later row moves down by the measured
        /// height of the row above it.
        /// </summary>
        public static readonly Vector2 HIGHSCORES_POSITION = new Vector2(384, 130);
        public static readonly Color DEFAULT_COLOR = Color.Ivory;        
        /// <summary>
        /// Each name is both the key used to fetch scores and the end of the title; with a single
        /// entry, left and right both wrap back to index 0.
        /// </summary>
        public static readonly string[] GAMES_NAMES = { "Bowling game" };        
       
        /// <summary>
        /// The max transition time.
        /// </summary>
        private const float MAX_TRANSITION_TIME = 0.27f;

        /// <summary>
        /// The current starting transition time.
        /// </summary>
        private float m_current_starting_transition_time = 0.27f;

        /// <summary>
        /// The max transition time.
        /// </summary>
        private float m_max_transition_time = 0.27f;

        /// <summary>
        /// The highscores list count.
        /// </summary>
        public const int HIGHSCORES_LIST_COUNT = 50;

        /// <summary>
        /// The number of highscores displayed at the same time
        /// </summary>
        public const int MAX_DISPLAY = 10;

        /// <summary>
        /// Scales both the drawn text and the vertical step between rows, so changing it keeps the
        /// rows from overlapping.
        /// </summary>
        public const float FONT_SIZE = 1f;

        /// <summary>
        /// The high scores.
        /// </summary>
        private Highscore[] m_high_score = new Highscore[HIGHSCORES_LIST_COUNT];


        /// <summary>
        /// The main menu background name.
        /// </summary>
        private const string MAIN_MENU_BACKGROUND_NAME = "BGhighScores";

        /// <summary>
        /// The m_ race index.
        /// </summary>
        private int m_race_index = 0;

        /// <summary>
        /// The m_ scroll index.
        /// </summary>
        private int m_scroll_index = 0;

        /// <summary>
        /// The jump events index.
        /// </summary>
        private const int JUMP_EVENTS_INDEX = 0;

        /// <summary>
        /// The min race index.
        /// </summary>
        private const int MIN_RACE_INDEX = 0;

        /// <summary>
        /// Highscore in format : local or online
        /// </summary>
        private bool m_display_only_local_highscores = false;

        /// <summary>
        /// The background texture.
        /// </summary>
        protected EvTexture m_background_texture;

        /// <summary>
        /// Time left to perform the next potential transition
        /// </summary>
        private float m_transition_time = 0;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="a_engine">The engine</param>
        public HighScoreScreen(EvEngine a_engine)
            : base("HIGHSCORES", a_engine)
        {
            // Title position in screen pixels, set before the title text is built.
            MenuTitlePositionX = 640;
            MenuTitlePositionY = 130;
            // With both indexes at 0 this gives "ONLINE TOP 50: Bowling game".
            MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index]; ;

            //the array will receive the scores from the engine highscore component
            m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);

            // we set the highscore screen to display online highscores upon the first call to this screen
            m_display_only_local_highscores = false;

            // Turns off the base menu's button drawing.
            DrawButtons = false;
        }

        /// <summary>
        /// Initialize the screen
        /// </summary>
        public override void Initialize()
        {
            // Each Initialize starts the repeat delay again at its full 0.27 seconds.
            m_current_starting_transition_time = MAX_TRANSITION_TIME;
            // The texture is created here but loaded in LoadContent, so Initialize must run before
            // LoadContent.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
            base.Initialize();
        }

        #endregion

        #region XNA methods

        /// <summary>
        /// Load the background
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once and reused by later loads.
            if (m_content == null)
            {
                m_content = new ContentManager(
                  ScreenManager.Game.Services,
                  EvDirectories.ContentDirectory);
            }

            // Loads the background texture created in Initialize before the base menu content is
            // loaded.
            m_background_texture.Load(m_content);
            base.LoadContent();
        }

        /// <summary>
        /// Scrolls up and down the list of scores
        /// </summary>
        /// <param name="an_input_state">The input state</param>
        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            // transition timer
            if (m_transition_time < 0)
            {
                // A negative value means Draw has used up the delay; putting it back to exactly
                // zero is what lets the step methods, which test for equality with zero, act
                // again.
                m_transition_time = 0;
                // Each time the delay runs out while a direction is reported, the next delay
                // shrinks by ten percent, for example 0.27, then 0.243, then 0.2187 seconds, so
                // repeated steps speed up.
                if (an_input_state.MenuDownPressed || an_input_state.MenuUpPressed || an_input_state.MenuLeftPressed || an_input_state.MenuRightPressed)
                {
                    m_current_starting_transition_time *= .9f;
                }
                else
                {
                    // With no direction reported, the delay returns to the full 0.27 seconds.
                    m_current_starting_transition_time = m_max_transition_time;
                }
            }
            // react accorfingly to the input
            if (an_input_state.MenuLeftPressed)
            {
                // Only one action runs per call, checked in the order left, right, up, down,
                // select, Y; a direction therefore hides a select in the same update.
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
                // Select leaves the screen instead of choosing a row.
                ExitScreen();
            }

            else if (an_input_state.YButtonJustPressed)
            {
                // The Y button switches between the online and local lists and goes through the
                // same timer gate as scrolling.
                LocalOnlineSwitch();
            }
            // Base input handling runs after this screen's own actions.
            base.UpdateInput(an_input_state);
        }

        /// <summary>
        /// Update the screen and write the visible highscores.
        /// </summary>
        /// <param name="a_game_time">The game time</param>
        /// <param name="an_other_screen_has_focus">If another screen has the focus</param>
        /// <param name="a_covered_by_another_screen">If the screen is covered by another screen</param>
        public override void Update(
            GameTime a_game_time,
            bool an_other_screen_has_focus,
            bool a_covered_by_another_screen)
        {
            // The base update runs first; rows are written only when the screen is not covered and
            // not exiting.
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            if (!a_covered_by_another_screen && !IsExiting)
            {
                // Handle the string text
                Vector2 string_position = HIGHSCORES_POSITION;

                // Loop through the array
                for (int high_score_count = m_scroll_index;
                    high_score_count < m_high_score.Length &&
                    high_score_count < m_scroll_index + MAX_DISPLAY;
                    high_score_count++)
                {
                    // Draw the scores
                    if (m_high_score[high_score_count] != null)
                    {
                        // A negative race index selects a time-based row built from ScoreTime;
                        // otherwise the row shows points.
                        if (m_race_index < 0)
                        {
                            // The rank shown is the array index plus one, so slot 0 appears as
                            // "1." and the last slot as "50.".
                            StringBuilder highscores_builder =
                                new StringBuilder((high_score_count + 1).ToString());
                            highscores_builder.Append(".  ");
                            highscores_builder.Append(// 00:00.000 PlayerName
                              EvDisplayHelper.DisplayTimeSpan(
                                ref m_high_score[high_score_count].ScoreTime));
                            highscores_builder.Append(" ");
                            highscores_builder.Append(m_high_score[high_score_count].Gamer);
                            highscores_builder.Append(" ");

                            string high_score_string = highscores_builder.ToString();
                            m_engine.FontManager.DrawString(
                                ref high_score_string,
                                string_position,
                                DEFAULT_COLOR,
                                EvFontManager.EvFontAlignment.LEFT,
                                1,
                                FONT_SIZE);

                            // Moves down by the measured height of this row, scaled by FONT_SIZE.
                            string_position.Y += m_engine.FontManager.MeasureSecondFontString(high_score_string).Y * FONT_SIZE;
                        }
                        else
                        {
                            // The score is cut to an int and padded to at least three digits: 7
                            // gives "007 pts ", and 1234 gives "1234 pts ".
                            string leftScoreTime = string.Format(
                                "{0:000} pts ",
                                (int)m_high_score[high_score_count].Score);

                            StringBuilder highscores_builder =
                                new StringBuilder((high_score_count + 1).ToString());
                            highscores_builder.Append(".  ");
                            highscores_builder.Append(leftScoreTime);
                            highscores_builder.Append(m_high_score[high_score_count].Gamer);
                            highscores_builder.Append(" ");

                            // The row reads rank, points, then gamer name.
                            string high_score_string = highscores_builder.ToString();

                            m_engine.FontManager.DrawString(
                                ref high_score_string,
                                string_position,
                                DEFAULT_COLOR,
                                EvFontManager.EvFontAlignment.LEFT,
                                1,
                                FONT_SIZE);

                            string_position.Y += m_engine.FontManager.MeasureSecondFontString(high_score_string).Y * FONT_SIZE;
                        }
                    }
                    else
                    {
                        // An empty slot still shows its rank, so index 4 appears as "5. NO
                        // HIGHSCORES YET".
                        StringBuilder highscores_builder =
                          new StringBuilder((high_score_count + 1).ToString());
                        highscores_builder.Append(". ");
                        highscores_builder.Append(DEFAULT_TEXT);
                        // "1. NO HIGHSCORES YET"
                        string high_score_string = highscores_builder.ToString();
                        m_engine.FontManager.DrawString(
                            ref high_score_string,
                            string_position,
                            DEFAULT_COLOR,
                            EvFontManager.EvFontAlignment.LEFT,
                            1,
                            FONT_SIZE);

                        // Empty rows take up vertical space like filled ones, so the rows stay
                        // evenly spaced.
                        string_position.Y += m_engine.FontManager.MeasureSecondFontString(high_score_string).Y * FONT_SIZE;
                    }
                }
            }
        }

        #endregion

        #region Drawing methods

        /// <summary>
        /// Handles the drawing of the game screen, and is also responsible for 
        /// fading in and out when requested
        /// </summary>
        /// <param name="a_game_time">The game time</param>
        public override void Draw(GameTime a_game_time)
        {
            // The repeat timer goes down only here, by the seconds that have passed, so the step
            // methods can fire again only after frames have been drawn.
            m_transition_time -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
            if (!IsExiting)
            {
                // The background is drawn before base drawing, and only while the screen is not
                // exiting.
                m_background_texture.RenderOnScreen(
                    Point.Zero);
            }
            base.Draw(a_game_time);
        }

        #endregion

        #region Scrolling methods

        /// <summary>
        /// Scroll down a highscore
        /// </summary>
        private void TransitionDown()
        {
            // Only a timer that UpdateInput has set back to exactly zero lets a step through; the
            // step then reloads the timer with the current delay.
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_scroll_index++;
                // The index stops at 50 - 10 = 40, so the last page shows ranks 41 to 50.
                if (m_scroll_index > HIGHSCORES_LIST_COUNT - MAX_DISPLAY)
                {
                    m_scroll_index = HIGHSCORES_LIST_COUNT - MAX_DISPLAY;
                }
                // The sound plays only when a step was taken, including one that was held at the
                // limit.
                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Scroll up a highscore
        /// </summary>
        private void TransitionUp()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_scroll_index--;
                // The index stops at 0, so the first page shows ranks 1 to 10.
                if (m_scroll_index < 0)
                {
                    m_scroll_index = 0;
                }
                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Scroll highscore list left
        /// </summary>
        private void TransitionLeft()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_race_index--;
                // Stepping left from index 0 wraps to the last game name.
                if (m_race_index < 0)
                {
                    m_race_index = GAMES_NAMES.Length - 1;
                }

                // The list is fetched again for the new game from whichever source the current
                // mode selects; m_scroll_index is kept as it was.
                if (!m_display_only_local_highscores)
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                else
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, GAMES_NAMES[m_race_index]);

                // The title prefix follows the mode, giving "LOCAL TOP 50: ..." or "ONLINE TOP 50:
                // ...".
                if (m_display_only_local_highscores)
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                else
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];

                Engine.SoundManager.Play2DCue("updown");
            }

        }

        /// <summary>
        /// Show either online or local highscores, for the duration of the sceen
        /// </summary>
        private void LocalOnlineSwitch()
        {
            if (m_transition_time == 0)
            {
                // The mode flips first, so the fetch and the title below use the new mode.
                m_display_only_local_highscores = !m_display_only_local_highscores;
                m_transition_time = m_current_starting_transition_time;
                // Refills the same array from the newly chosen source for the current game.
                if (!m_display_only_local_highscores)
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                else
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, GAMES_NAMES[m_race_index]);

                if (m_display_only_local_highscores)
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                else
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];

                Engine.SoundManager.Play2DCue("updown");
            }

        }
        /// <summary>
        /// Scroll highscore list right
        /// </summary>
        private void TransitionRight()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                m_race_index++;
                // Stepping right past the last game name wraps back to index 0.
                if (m_race_index > GAMES_NAMES.Length - 1)
                {
                    m_race_index = 0;
                }

                if (!m_display_only_local_highscores)
                    m_engine.GetHighScoreComponent().GetHighscores(m_high_score, GAMES_NAMES[m_race_index]);
                else
                    m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, GAMES_NAMES[m_race_index]);

                if (m_display_only_local_highscores)
                    MenuTitle = "LOCAL " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];
                else
                    MenuTitle = "ONLINE " + HIGHSCORES_TEXT + GAMES_NAMES[m_race_index];


                Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Draw the left thumbstick
        /// </summary>
        private void DrawLeftStickButton()
        {
            // color
            Color userInputColor = new Color(EvGameScreen.FONT_COLOR.R,
                                            EvGameScreen.FONT_COLOR.G,
                                            EvGameScreen.FONT_COLOR.B,
                                            TransitionAlpha);

            string text;

            // Draw left stick change tracks
            text = "Track";
            // Both hints use the font colour with the alpha from TransitionAlpha, so they fade in
            // and out with the screen; this one labels the left-right stick action.
            ScreenManager.FontManager.DrawString(m_engine.ScreenManager.GlobalResources.LeftThumbstickLeftRightButton,
                                                 0.3f,
                                                 ref text,
                                                 EvPositionHelper.m_menu_L_stick_left_right_messages_pos,
                                                 userInputColor,
                                                 1,
                                                 0.8f);

            // Draw left stick up and down change of rankings
            text = "Scroll";
            ScreenManager.FontManager.DrawString(base.ScreenManager.GlobalResources.LeftThumbstickUpDownButton,
                                                 0.3f,
                                                 ref text,
                                                 EvPositionHelper.m_menu_L_stick_up_down_messages_pos,
                                                 userInputColor,
                                                 1,
                                                 0.8f);
        }

        #endregion
    }
}
