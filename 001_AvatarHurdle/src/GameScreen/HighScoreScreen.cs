/*
 * Shows a scrollable table of up to 50 high scores for one race, either online or local, over a
 * background image. Input moves through the table, cycles between races and toggles the score
 * source; each such action reloads the shared score array and rebuilds the title. A single
 * countdown timer, decremented in Draw and re-armed by each action, limits how often actions fire
 * while a direction is held. Score lines are drawn from Update on every frame that the screen is
 * uncovered and not exiting.
 */
using System;
using System.Linq;
using System.Text;
using Calvovio;
using static Calvovio.EvEngine;
using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using EvSharedStruct;
using Calvovio.EvHighScores;

namespace AvatarHurdle.GameScreen
{
    class HighScoreScreen : EvMenuScreen
    {
        public static readonly string HIGHSCORES_TEXT = "TOP 50: ";
        public static readonly string DEFAULT_TEXT = "NO HIGHSCORES YET" ;
        public static readonly Vector2 HIGHSCORES_POSITION = new Vector2(384, 130);    
        public static readonly Color DEFAULT_COLOR = Color.Ivory;
        /// <summary>
        /// The race index selects an entry here; the same name is the key passed to the highscore
        /// component and the suffix of the menu title.
        /// </summary>
        public static readonly string[] RACES_NAMES = { "100m", "200m", "400m",
                                                           "Long Jump","High Jump",
                                                           "Triple Jump","110m Hurdle",
                                                           "400m Hurdle"};
        private const float MAX_TRANSITION_TIME = 0.27f;
        private const string MAIN_MENU_BACKGROUND_NAME = "BGhighScores";
        public const int HIGHSCORES_LIST_COUNT = 50;
        public const int MAX_DISPLAY = 10;
        public const float FONT_SIZE = 1.0f;
        /// <summary>
        /// Race indices below this value, or at HURLDE_EVENTS_INDEX and above, are shown as times;
        /// indices 3 to 5 are shown as distances in metres.
        /// </summary>
        private const int JUMP_EVENTS_INDEX = 3;
        private const int MIN_RACE_INDEX = 6;
        private const int HURLDE_EVENTS_INDEX = 6;
        /// <summary>
        /// Index of the first visible entry, kept between 0 and HIGHSCORES_LIST_COUNT -
        /// MAX_DISPLAY, which is 40.
        /// </summary>
        private int m_scroll_index = 0 ;
        /// <summary>
        /// Starts at 6 (110m Hurdle); left and right wrap it within 6 and 7 only.
        /// </summary>
        private int m_race_index = HURLDE_EVENTS_INDEX ;
        /// <summary>
        /// Fixed 50-slot buffer handed to the highscore component on every reload; a null slot is
        /// drawn as the placeholder text.
        /// </summary>
        private Highscore[] m_high_score = new Highscore[HIGHSCORES_LIST_COUNT];
        private bool m_display_only_local_highscores = false;
        protected EvTexture m_background_texture = null;
        /// <summary>
        /// Delay armed by the next action; shrinks while a direction is held, so repeated scrolling
        /// speeds up.
        /// </summary>
        private float m_current_starting_transition_time = MAX_TRANSITION_TIME;
        private float m_max_transition_time = MAX_TRANSITION_TIME;
        /// <summary>
        /// Zero means an action may fire; positive means waiting; negative means the wait has run
        /// out and UpdateInput has not yet reset it to zero.
        /// </summary>
        private float m_transition_time = 0.0f;
        public HighScoreScreen(EvEngine a_engine)
            : base("HIGHSCORES", a_engine)
        {
            MenuTitlePositionX = 640;
            MenuTitlePositionY = 130;    
            // The screen starts in online mode, so the title and the first load both use the
            // online source.
            MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            m_engine.GetHighScoreComponent().GetHighscores( m_high_score,RACES_NAMES[m_race_index]);
            m_display_only_local_highscores = false;    
            DrawButtons = false;
        }
        public override void Initialize()
        {
            // Resets the repeat delay to its full length each time the screen is initialized.
            m_current_starting_transition_time = MAX_TRANSITION_TIME;
            // The texture is created here, so Initialize must run before LoadContent loads it.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, ScreenManager);
            base.Initialize() ;
        }
        public override void LoadContent()
        {
            // Creates a content manager only if none exists yet, so an existing one is reused.
            if (m_content == null)
                m_content = new ContentManager(ScreenManager.Game.Services, EvSharedStruct.EvDirectories.ContentDirectory) ;

            m_background_texture.Load(m_content);

            base.LoadContent();
        }
        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            // Once the countdown passes zero, it is snapped back to exactly 0 so the equality
            // checks in the action methods pass again.
            if (m_transition_time < 0)
            {
                m_transition_time = 0;
                if (an_input_state.MenuDownPressed || an_input_state.MenuUpPressed 
                    || an_input_state.MenuLeftPressed || an_input_state.MenuRightPressed)
                {
                    // With a direction still held, each repeat is 10% quicker: 0.27, then 0.243,
                    // then about 0.219 seconds.
                    m_current_starting_transition_time *= 0.9f;
                }
                else
                {
                    m_current_starting_transition_time = m_max_transition_time;
                }
            }
            // Only the first matching input in this chain acts per update, so Left wins over
            // Right, Up, Down, Select and Y.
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
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen) ;
            // Score lines are drawn only while the screen is visible and not exiting, on every
            // update.
            if (a_covered_by_another_screen == false && IsExiting == false)
            {
                Vector2 current_pos = HIGHSCORES_POSITION;
                // Visits at most MAX_DISPLAY entries; with m_scroll_index at 40 it draws slots 40
                // to 49.
                for (int i = m_scroll_index; i < m_high_score.Length
                                            && (i < m_scroll_index + MAX_DISPLAY); ++i)
                {
                    if (m_high_score[i] != null)
                    {
                        // Picks the display format from the race index: time for sprints and
                        // hurdles, metres for the jumps.
                        if (m_race_index < JUMP_EVENTS_INDEX
                            || m_race_index >= HURLDE_EVENTS_INDEX)//Mins
                        {
                            // Rank is shown 1-based, so slot 0 is labelled "1.".
                            var text = new StringBuilder( (i+ 1).ToString());
                            text.Append(".  ");
                            text.Append(EvDisplayHelper.DisplayTimeSpan(ref m_high_score[i].ScoreTime));
                            text.Append(" ");
                            text.Append(m_high_score[i].Gamer);
                            text.Append(" ");
                            var s= text.ToString(); 
                            m_engine.FontManager.DrawString(ref s, current_pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, FONT_SIZE);
                            // Moves the next line down by the measured height of this one, scaled
                            // by FONT_SIZE.
                            current_pos.Y += m_engine.FontManager.MeasureSecondFontString(s).Y * FONT_SIZE;
                        }
                        else //Raw score
                        {
                            // Two decimals with a metre suffix, so a score of 7.5 becomes "7.50m
                            // ".
                            var score = (string.Format("{0:F02}m ", m_high_score[i].Score));
                            var text = new StringBuilder( (i+ 1).ToString());
                            text.Append(".  ");
                            text.Append(score);
                            text.Append(m_high_score[i].Gamer);
                            text.Append(" ");
                            var s= text.ToString();                            
                            m_engine.FontManager.DrawString(ref s, current_pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, FONT_SIZE);
                            current_pos.Y += m_engine.FontManager.MeasureSecondFontString(s).Y * FONT_SIZE;
                        }
                    }
                    else
                    {                        
                        // An empty slot still takes a line, showing its rank followed by the
                        // placeholder text.
                        var ddd = new StringBuilder((i+ 1).ToString());
                        ddd.Append(". ");
                        ddd.Append(DEFAULT_TEXT);
                        var s= ddd.ToString() ; 
                        m_engine.FontManager.DrawString (ref s, current_pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, FONT_SIZE) ;
                        current_pos.Y += m_engine.FontManager.MeasureSecondFontString(s).Y * FONT_SIZE;
                    }
                }
            }
        }
        public override void Draw(GameTime a_game_time)
        {
            // The action countdown runs on draw time, so it advances only while the screen is
            // being drawn.
            m_transition_time -= (float) a_game_time.ElapsedGameTime.TotalSeconds ;            
            if (IsExiting == false)
            {
                m_background_texture.RenderOnScreen(Point.Zero);
            }
            base.Draw(a_game_time);
        }
        private void TransitionDown()
        {
            // Acts only when the timer is exactly zero, i.e. after UpdateInput has cleared an
            // expired countdown.
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                ++m_scroll_index;
                // Clamps so the last page shows slots 40 to 49, never past the 50-entry buffer.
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
                --m_scroll_index;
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
                --m_race_index;
                // Going left from 6 gives 5, which is below the hurdle range, so it wraps to the
                // last race, index 7.
                if (m_race_index < HURLDE_EVENTS_INDEX)
                {
                    m_race_index = RACES_NAMES.Length - 1;
                }
            // Reloads the buffer for the new race from whichever source is currently selected.
            if (m_display_only_local_highscores == false)
            {
                m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
            }
            else
            {
                m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
            }            
            if (m_display_only_local_highscores == true)
            {                
                MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            }
            else
            {
                MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            }
            Engine.SoundManager.Play2DCue("updown");
        }
        }
        private void LocalOnlineSwitch()
        {
            if (m_transition_time == 0)
            {
                // Flips between online and local, then reloads the same race from the new source
                // and retitles the screen.
                m_display_only_local_highscores = !m_display_only_local_highscores;
                m_transition_time = m_current_starting_transition_time;
            if (m_display_only_local_highscores == false)
            {
                m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
            }
            else
            {
                m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
            }
            if (m_display_only_local_highscores == true)
            {
                MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            }
            else
            {
                MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            }
            Engine.SoundManager.Play2DCue("updown");
        }
        }
        private void TransitionRight()
        {
            if (m_transition_time == 0)
            {
                m_transition_time = m_current_starting_transition_time;
                ++m_race_index;
                // Going right from 7 passes the end of RACES_NAMES and wraps back to 6.
                if (m_race_index > RACES_NAMES.Length - 1)
                {
                    m_race_index = HURLDE_EVENTS_INDEX;
                }
            if (m_display_only_local_highscores == false)
            {
                m_engine.GetHighScoreComponent().GetHighscores(m_high_score, RACES_NAMES[m_race_index]);
            }
            else
            {
                m_engine.GetHighScoreComponent().GetLocalHighscores(m_high_score, RACES_NAMES[m_race_index]);
            }
            if (m_display_only_local_highscores == true)
            {
                MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            }
            else
            {
                MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
            }
            Engine.SoundManager.Play2DCue("updown");
        }
        }
        private void DrawLeftStickButton()
        {
            // Uses the screen's transition alpha so the hints fade together with the screen.
            Color button_color = new Color(FONT_COLOR.R, FONT_COLOR.G, FONT_COLOR.B, TransitionAlpha);
            String messages;
            messages = "Track";
            ScreenManager.FontManager.DrawString(m_engine.ScreenManager.GlobalResources.LeftThumbstickLeftRightButton, 0.3f,
                        ref messages, EvPositionHelper.m_menu_L_stick_left_right_messages_pos, button_color, 1, 0.8f);
            messages = "Scroll";
            ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.LeftThumbstickUpDownButton, 0.3f,
                        ref messages, EvPositionHelper.m_menu_L_stick_up_down_messages_pos, button_color, 1, 0.8f);
        }
    }
}
