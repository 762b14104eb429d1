/*
 * Shows a scrollable top-50 list for one jump event at a time, fetched from either the online or
 * the local high-score store. UpdateInput reads the menu directions, select and Y. It routes them
 * to methods that scroll, change event or toggle the source. The event and source methods refetch
 * into the shared m_high_score array and rebuild the title. Update draws up to ten rows starting
 * at the scroll index, and Draw counts down the repeat timer that gates every transition.
 * Initialize has to run before LoadContent, which loads the background texture that Initialize
 * creates.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using Calvovio;
using Calvovio.EvInput;
using Calvovio.EvGraphics;
using Calvovio.EvGameState;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvGameState.EvGameScreens.EvMenuScreens;
using Calvovio.EvSound;
using Calvovio.EvHighScores;
using Calvovio.EvHelpers;
using EvSharedStruct;


namespace AvatarJump.GameScreen
{
    class HighScoreScreen : EvMenuScreen
    {

           #region Constantes
        /// <summary>
        /// Temps de transition lors du mouvement du sélecteur sur les menus.
        /// </summary>
        private const float MAX_TRANSITION_TIME = 270.0f / 1000.0f;

        /// <summary>
        /// Title prefix; the LOCAL or ONLINE tag goes before it and the event name after it.
        /// </summary>
        public static readonly string HIGHSCORES_TEXT = "TOP 50: ";
        public static readonly string DEFAULT_TEXT = "NO HIGHSCORES YET";
        public static readonly Vector2 HIGHSCORES_POSITION = new Vector2(384f, 130f);
        public static readonly Color DEFAULT_COLOR = Color.Ivory;
        /// <summary>
        /// Event names indexed 0 to 5. The name at the current race index selects the high-score
        /// table and ends the title, e.g. index 3 gives "ONLINE TOP 50: Long Jump".
        /// </summary>
        public static readonly string[] RACES_NAMES = new string[] {   "100m",   //0
                                                                        "200m",   //1 
                                                                        "400m",   //2
                                                                         "Long Jump", //3 
                                                                          "High Jump", //4
                                                                           "Triple Jump"   //5
                                                                    };

        /// <summary>
        /// Size of the fetched list. With MAX_DISPLAY rows visible, the scroll index is capped at
        /// 40, so the last page shows entries 41 to 50.
        /// </summary>
        public const int HIGHSCORES_LIST_COUNT = 50;
        public const int MAX_DISPLAY = 10;

        public const float FONT_SIZE = 1f;
        #endregion


        #region Fields

        //les différents types de jump
        private int m_race_index = 3;
        /// <summary>
        /// First list entry shown. TransitionUp and TransitionDown keep it between 0 and 40.
        /// Changing event or source does not reset it.
        /// </summary>
        private int m_scroll_index;

        //Si on affiche uniquement les highscores online ou local
        private bool m_display_only_local_highscores;
        
        //temps de transition entre chaque affichage d'une liste de HighScores
        private float m_transition_time;
        //le temps du current transition 
        private float m_current_starting_transition_time = HighScoreScreen.MAX_TRANSITION_TIME;
        /// <summary>
        /// The current starting transition time is the lockout given to the next transition.
        /// Holding a direction shortens it by 10% per repeat, and releasing restores this maximum
        /// of 0.27 s.
        /// </summary>
        private float m_max_transition_time = HighScoreScreen.MAX_TRANSITION_TIME;

        private const string MAIN_MENU_BACKGROUND_NAME = "BGhighScores";

        //la liste des highscores a afficher
        private Highscore[] m_high_score = new Highscore[HIGHSCORES_LIST_COUNT];

        protected EvTexture m_background_texture;

        private const int JUMP_EVENTS_INDEX  = 3;
        /// <summary>
        /// Left and right cycle only through indexes 3 to 5, the jump events, whose scores are
        /// shown as distances.
        /// </summary>
        private const int MIN_RACE_INDEX = 3;

        #endregion

        #region cstr
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="a_engine"></param>
        public HighScoreScreen(EvEngine a_engine)
            :base("HIGHSCORES", a_engine)
        {
            // Title anchor in screen pixels.
            this.MenuTitlePositionX = 640; 
            this.MenuTitlePositionY = 130;
            this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                     

            // Fills the list with online Long Jump scores, matching the ONLINE default set below.
            m_engine.GetHighScoreComponent().GetHighscores(this.m_high_score, RACES_NAMES[m_race_index]);

            //par default on affiche les highscores online
            m_display_only_local_highscores = false;

            //on affiche pas les boutons.
            this.DrawButtons = false;

           
        }
     
        #endregion



        #region Methods
        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            m_current_starting_transition_time = HighScoreScreen.MAX_TRANSITION_TIME;
            // The texture is only created here. LoadContent loads it, so Initialize has to come
            // first.
            m_background_texture = new EvTexture(MAIN_MENU_BACKGROUND_NAME, this.ScreenManager);


            base.Initialize();
        }
        public override void LoadContent()
        {
           

            if (m_content == null)
            {

                // Built on the first load only.
                m_content = new ContentManager(this.ScreenManager.Game.Services, EvDirectories.ContentDirectory);
            }

            m_background_texture.Load(m_content);


            base.LoadContent();
        }

        #region Update

        /// <summary>
        /// Met a jour les infos transmises par les controles
        /// </summary>
        /// <param name="an_input_state"></param>
        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {

            // Draw subtracts elapsed seconds from the timer. Once the timer drops below zero it is
            // pinned to exactly zero, the only value the transition methods accept. If a direction
            // is still held at that moment, the next lockout shrinks by 10%: 0.27 s, then 0.243 s,
            // then 0.2187 s. Otherwise it goes back to 0.27 s.
            if (m_transition_time < 0f)
            {
                m_transition_time = 0f;

                if (an_input_state.MenuDownPressed
                    || an_input_state.MenuUpPressed
                    || an_input_state.MenuLeftPressed
                    || an_input_state.MenuRightPressed)
                {
                    this.m_current_starting_transition_time *= 0.9f;

                }
                else
                {
                    this.m_current_starting_transition_time = this.m_max_transition_time;
                }

            }

            // One action per call, in this priority: left, right, up, down, select, Y. Select
            // closes the screen and Y toggles local and online lists.
            if (an_input_state.MenuLeftPressed)
            {
                TransitionLeft();


            }
            else if (an_input_state.MenuRightPressed)
            {
                TransitionRight(); ;


            }
            else if (an_input_state.MenuUpPressed)
            {
                TransitionUp();


            }
            else if (an_input_state.MenuDownPressed)
            {
                TransitionDown();

            }
            else if(an_input_state.MenuSelect)
            {
                this.ExitScreen();
            }
            else if(an_input_state.YButtonJustPressed)
            {
                LocalOnlineSwitch();
            }


            base.UpdateInput(an_input_state);


        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="a_game_time"></param>
        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {

            
            // Rows are drawn here in Update, only while the screen is uncovered and not exiting.
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            if (!a_covered_by_another_screen && !this.IsExiting)
            {
                //on dessine.

                Vector2 pos = HIGHSCORES_POSITION;
                // Row numbers start at the scroll index plus one, so scroll 40 labels its rows 41
                // to 50.
                int count = m_scroll_index + 1;
                // Stops at the end of the array or after MAX_DISPLAY rows, whichever comes first.
                for (int i = m_scroll_index; i < m_high_score.Length && i < m_scroll_index + MAX_DISPLAY; i++)
                {
                    if (m_high_score[i] != null)
                    {
                        if (m_race_index < HighScoreScreen.JUMP_EVENTS_INDEX)
                        {
                            StringBuilder timepossition = new StringBuilder(count.ToString());

                            timepossition.Append(".  ");
                            timepossition.Append(EvDisplayHelper.DisplayTimeSpan(ref this.m_high_score[i].ScoreTime));
                            timepossition.Append(" ");
                            timepossition.Append(this.m_high_score[i].Gamer);
                            timepossition.Append(" ");
                            string str_timepossition = timepossition.ToString();
                            this.m_engine.FontManager.DrawString(ref str_timepossition, pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, HighScoreScreen.FONT_SIZE);
                            pos.Y += this.m_engine.FontManager.MeasureSecondFontString(str_timepossition).Y * HighScoreScreen.FONT_SIZE;
                        }
                        else
                        {
                            // Jump scores print with two decimals. A score of 7.5 shows as "7.50m
                            // ", so the third row reads "3.  7.50m " followed by the gamer name.
                            string str_distance = string.Format("{0:F02}m ", this.m_high_score[i].Score);

                            StringBuilder playerinfo = new StringBuilder((count).ToString());
                            playerinfo.Append(".  ");
                            playerinfo.Append(str_distance);
                            playerinfo.Append(this.m_high_score[i].Gamer);
                            playerinfo.Append(" ");
                            string str_playerinfo = playerinfo.ToString();
                            this.m_engine.FontManager.DrawString(ref str_playerinfo, pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, HighScoreScreen.FONT_SIZE);
                            // Each row moves the pen down by its measured text height times
                            // FONT_SIZE, so the row spacing follows the font.
                            pos.Y += this.m_engine.FontManager.MeasureSecondFontString(str_playerinfo).Y * HighScoreScreen.FONT_SIZE;
                        }
                    }
                    else
                    {
                        // An empty slot still takes a row, showing its number and DEFAULT_TEXT.
                        StringBuilder timepossition = new StringBuilder(count.ToString());
                        timepossition.Append(". ");
                        timepossition.Append(HighScoreScreen.DEFAULT_TEXT);
                        string str_timepossition = timepossition.ToString();
                        this.m_engine.FontManager.DrawString(ref str_timepossition, pos, DEFAULT_COLOR, EvFontManager.EvFontAlignment.Left, 1, HighScoreScreen.FONT_SIZE);
                        pos.Y += this.m_engine.FontManager.MeasureSecondFontString(str_timepossition).Y * HighScoreScreen.FONT_SIZE;
                    }
                    count++;
                }


            }

        }
        #endregion Update

        /// <summary>
        /// The countdown runs on every Draw, before the exiting check.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            //on décompte le temps au cas ou ya eu une transition entre deux position 
            m_transition_time -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
           
            //Si c'est un exit screen alors on affiche rien.
            if (!this.IsExiting)
            {

                // The background is skipped while the screen exits.
                this.m_background_texture.RenderOnScreen(Point.Zero);

            }
            //on rend l'écran.
            base.Draw(a_game_time);
        }




        /// <summary>
        /// Transition vers le bas
        /// </summary>
        private void TransitionDown()
        {

            // Acts only when the timer has been pinned to zero, then starts a new lockout. The
            // first press acts at once because the timer starts at zero.
            if (m_transition_time == 0f)
            {
                m_transition_time = m_current_starting_transition_time;
                m_scroll_index++;
                // Capped at 40 so ten rows never run past the 50 entries.
                if (m_scroll_index > 40)
                {
                    m_scroll_index = 40;
                }
                this.Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Transition vers le haut
        /// </summary>
        private void TransitionUp()
        {
            if (m_transition_time == 0f)
            {
                m_transition_time = m_current_starting_transition_time;
                m_scroll_index--;
                if (m_scroll_index < 0)
                {
                    // Floor at the top of the list.
                    m_scroll_index = 0;
                }
                this.Engine.SoundManager.Play2DCue("updown");
            }
        }

        /// <summary>
        /// Transition à gauche
        /// </summary>
        private void TransitionLeft()
        {
            if (m_transition_time == 0f)
            {
                m_transition_time = m_current_starting_transition_time;
                m_race_index--;
                // Wraps below the jump range: from 3 (Long Jump) it goes to 5 (Triple Jump).
                if (m_race_index < MIN_RACE_INDEX)
                {
                    m_race_index = RACES_NAMES.Length -1;
                }
                
                // Refetches the new event from whichever source is selected. The title is then
                // rebuilt with the matching LOCAL or ONLINE prefix.
                if (!this.m_display_only_local_highscores)
                {
                    this.m_engine.GetHighScoreComponent().GetHighscores(this.m_high_score, RACES_NAMES[m_race_index]);
                }
                else
                {
                    this.m_engine.GetHighScoreComponent().GetLocalHighscores(this.m_high_score, RACES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    this.MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                else
                {
                    this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                

                this.Engine.SoundManager.Play2DCue("updown");
            }
 
        }

        /// <summary>
        /// Affichage Local ou Online
        /// </summary>
        private void LocalOnlineSwitch()
        {

                if (m_transition_time == 0f)
                {
                    // Flips the source first, so the refetch and the title below both use the new
                    // choice for the same event.
                    m_display_only_local_highscores = !m_display_only_local_highscores;

                    m_transition_time = m_current_starting_transition_time;
                        
                    //on va chercher localement ou online selon le preference du controlleur.
                    if (!this.m_display_only_local_highscores)
                    {
                        this.m_engine.GetHighScoreComponent().GetHighscores(this.m_high_score, RACES_NAMES[m_race_index]);
                    }
                    else
                    {
                        this.m_engine.GetHighScoreComponent().GetLocalHighscores(this.m_high_score, RACES_NAMES[m_race_index]);
                    }

                    if (m_display_only_local_highscores)
                    {
                        this.MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                    }
                    else
                    {
                        this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                    }

                    this.Engine.SoundManager.Play2DCue("updown");
                }
        
        }

        /// <summary>
        /// Transition vers la droite
        /// </summary>
        private void TransitionRight()
        {

            
            if (m_transition_time == 0f)
            {
                m_transition_time = m_current_starting_transition_time;
                m_race_index++;
                // From 5 (Triple Jump) it wraps back to 3 (Long Jump).
                if (m_race_index > RACES_NAMES.Length -1)
                {
                    m_race_index = MIN_RACE_INDEX;
                }
                

                if (!this.m_display_only_local_highscores)
                {
                    this.m_engine.GetHighScoreComponent().GetHighscores(this.m_high_score, RACES_NAMES[m_race_index]);
                }
                else
                {
                    this.m_engine.GetHighScoreComponent().GetLocalHighscores(this.m_high_score, RACES_NAMES[m_race_index]);
                }

                if (m_display_only_local_highscores)
                {
                    this.MenuTitle = "LOCAL " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }
                else
                {
                    this.MenuTitle = "ONLINE " + HIGHSCORES_TEXT + RACES_NAMES[m_race_index];
                }

                // Same cue as every other accepted transition, played only when the move went
                // through.
                this.Engine.SoundManager.Play2DCue("updown");
            }
        }
    
        /// <summary>
        /// dessine le boutton du left stick
        /// </summary>
        private void DrawLeftStickButton()
        {
            Color fontColor = new Color(FONT_COLOR.R, FONT_COLOR.G, FONT_COLOR.B, this.TransitionAlpha);

            String message = "Track";
            this.ScreenManager.FontManager.DrawString(this.m_engine.ScreenManager.GlobalResources.LeftThumbstickLeftRightButton, 
                                            0.3f, 
                                            ref message, 
                                            EvPositionHelper.m_menu_L_stick_left_right_messages_pos, 
                                            fontColor, 
                                            1, 
                                            0.8f);


            message = "Scroll";
            this.ScreenManager.FontManager.DrawString(this.ScreenManager.GlobalResources.LeftThumbstickUpDownButton, 
                                            0.3f, 
                                            ref message, 
                                            EvPositionHelper.m_menu_L_stick_up_down_messages_pos, 
                                            fontColor, 
                                            1, 
                                            0.8f);

        }
        #endregion Methods
    }
}
