using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calvovio.EvHelpers;
using Calvovio.EvInput;
using Calvovio.EvGraphics;
using Calvovio.EvGameState.EvGameScreens;

namespace Calvovio.EvGameState
{
    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which
    /// can respond to input. 
    /// </summary>
    public abstract class EvGameScreen
    {
        #region Fields

        TimeSpan m_transition_on_time = TimeSpan.Zero;
        TimeSpan m_transition_off_time = TimeSpan.Zero;
        /// <summary>
        /// Position 1 means fully transitioned off and 0 fully on, so a new screen starts invisible
        /// and fades in.
        /// </summary>
        float m_transition_position = 1;

        #endregion

        #region Constants

        protected static readonly Color FONT_COLOR = Color.WhiteSmoke;
        protected const float BUTTON_SIZE = 0.5f;
        #endregion

        protected EvEngine m_engine;
        bool m_is_exiting = false;
        bool m_other_screen_has_focus;
        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        bool m_is_a_popup_screen = false;

        EvScreenManager m_screen_manager;
        protected ContentManager m_content;


        EvScreenState m_screen_state = EvScreenState.TransitionOn;

        public EvEngine Engine
        {
            get { return m_engine; }
            set { m_engine = value; }
        }

        /// <summary>
        /// Whether or not no other screen has the focus.
        /// </summary>
        protected bool HasFocus
        {
            // True whenever Update was last told that no other screen has the focus.
            get { return !m_other_screen_has_focus; }
        }


        internal ContentManager Content
        {
            get { return m_content; }
        }

        public bool IsActive
        {
            get
            {
                // TransitionOn counts as active, so a screen takes input while it is still fading
                // in.
                return !m_other_screen_has_focus &&
                       (m_screen_state == EvScreenState.TransitionOn ||
                        m_screen_state == EvScreenState.Active);
            }
        }

        public bool IsExiting
        {
            get { return m_is_exiting; }
            protected internal set { m_is_exiting = value; }
        }

        public bool IsPopup
        {
            get { return m_is_a_popup_screen; }
            set { m_is_a_popup_screen = value; }
        }

        public EvScreenManager ScreenManager
        {
            get { return m_screen_manager; }
            internal set { m_screen_manager = value; }
        }

        public EvScreenState ScreenState
        {
            get { return m_screen_state; }
            set { m_screen_state = value; }

        }

        public byte TransitionAlpha
        {
            // Position 0 gives 255 (opaque) and 1 gives 0. For example, 0.5 gives 255 - 127.5,
            // which truncates to 127.
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public TimeSpan TransitionOnTime
        {
            get { return m_transition_on_time; }
            protected set { m_transition_on_time = value; }
        }

        public TimeSpan TransitionOffTime
        {
            get { return m_transition_off_time; }
            protected set { m_transition_off_time = value; }
        }

        public float TransitionPosition
        {
            get { return m_transition_position; }
            protected set { m_transition_position = value; }
        }


        // Draw the navigation help. An ESC key (PC) or a B on a 360 controller to go back,
        // and an Enter key or an A button to select.
        protected virtual void DrawNavigationButtons(bool draw_all)
        {
            // The hints take the screen's transition alpha so they fade together with it.
            Color transparent_font_color = new Color(FONT_COLOR.R, FONT_COLOR.G, FONT_COLOR.B, TransitionAlpha);
            // A connected pad for the default player selects pad button images; otherwise keyboard
            // key images are drawn. With draw_all false, only the Select hint is drawn.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected)
            {
                if (draw_all) ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.BButton, BUTTON_SIZE, Resource.Back, 
                    EvPositionHelper.m_menu_B_button_messages_pos, transparent_font_color, 1, 1f);
                ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.AButton, BUTTON_SIZE, Resource.Select,
                    EvPositionHelper.m_menu_A_button_messages_pos, transparent_font_color, 1, 1f);
            }
            else
            {
                if (draw_all) ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.EscKey, BUTTON_SIZE, Resource.Back, 
                    EvPositionHelper.m_menu_B_button_messages_pos, transparent_font_color, 1, 1f);
                ScreenManager.FontManager.DrawString(ScreenManager.GlobalResources.EnterKey, BUTTON_SIZE, Resource.Select,
                    EvPositionHelper.m_menu_A_button_messages_pos, transparent_font_color, 1, 1f);
            }
        }

        // Initializes the screen before its content is loaded.
        public virtual void Initialize() { }


        /// <summary>
        /// Tells the screen to go away. Unlike ScreenManager.RemoveScreen, which
        /// instantly kills the screen, this method respects the transition timings
        /// and will give the screen a chance to gradually transition off.
        /// </summary>
        public void ExitScreen()
        {
            // With no off transition there is nothing to animate, so the screen is removed at once
            // instead of waiting for Update to do it.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                // If the screen has a zero transition time, remove it immediately.
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                IsExiting = true;
            }
        }


        /// <summary>
        /// Load graphics content for the specific screen.
        /// </summary>
        public virtual void LoadContent() {}


        /// <summary>
        /// Unload graphics content for the specific screen.
        /// </summary>
        public virtual void UnloadContent() {}


        // Allows the screen the chance to update itself.
        public virtual void Update(GameTime a_game_time,
            bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            // Stored before the transition logic so IsActive and HasFocus reflect this frame.
            m_other_screen_has_focus = an_other_screen_has_focus;

            if (IsExiting)
            {
                // If the screen is going away to die, it should transition off.
                ScreenState = EvScreenState.TransitionOff;

                // A direction of 1 moves the position toward 1 (off). False means the transition
                // has ended, and only then is the screen removed.
                if (!UpdateTransition(a_game_time, TransitionOffTime, 1))
                {
                    // When the transition finishes, remove the screen.
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (a_covered_by_another_screen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(a_game_time, TransitionOffTime, 1))
                {
                    // Still busy transitioning.
                    ScreenState = EvScreenState.TransitionOff;
                }
                else
                {
                    // Transition finished.
                    ScreenState = EvScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(a_game_time, TransitionOnTime, -1))
                {
                    // Still busy transitioning.
                    m_screen_state = EvScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished.
                    m_screen_state = EvScreenState.Active;
                }
            }
        }

        public virtual void UpdateInput(EvGameScreenInputState an_input_state) { }

        // Call method to draw the specific screen
        public virtual void Draw(GameTime a_game_time) { }

        #region Utility Methods

        /// <summary>
        /// Updates the screen transition position.
        /// </summary>
        bool UpdateTransition(GameTime a_game_time, TimeSpan a_current_transition_time, int a_direction)
        {
            float transition_delta;

            // A zero duration jumps the whole range in one update, finishing the transition at
            // once.
            if (a_current_transition_time == TimeSpan.Zero)
            {
                transition_delta = 1;
            }
            else
            {
                // Fraction of the transition covered this frame. For example, 16.7 ms elapsed over
                // a 500 ms transition gives about 0.033, so it takes about 30 updates.
                transition_delta = (float)(a_game_time.ElapsedGameTime.TotalMilliseconds / a_current_transition_time.TotalMilliseconds);
            }

            // Update the transition position.
            TransitionPosition += transition_delta * a_direction;

            // Did we reach the end of the transition?
            if (TransitionPosition <= 0 || TransitionPosition >= 1)
            {
                // The clamp keeps an overshoot such as 1.02 or -0.02 out of TransitionPosition,
                // which keeps TransitionAlpha within 0 to 255.
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            // Otherwise we are still busy transitioning.
            return true;
        }
        #endregion

        static public bool CanPlayerBuyGame(PlayerIndex player)
        {
            // The entry is null when no gamer is signed in at that index, which is treated as
            // unable to buy.
            SignedInGamer gamer = Gamer.SignedInGamers[player];

            if (gamer == null)
                return false;

            return gamer.Privileges.AllowPurchaseContent;
        }

        public void OnBuyGame(object a_sender, EventArgs an_event_args)
        {
            try
            {
                // Only acts in trial mode and when the Guide is not already showing.
                if (Guide.IsTrialMode == true && Guide.IsVisible == false)
                {
                    if (CanPlayerBuyGame(EvEngine.DefaultPlayerIndex))
                    {
                        // A refused purchase can surface as GamerPrivilegeException, handled below
                        // with the same message as the no-privilege branch.
                        Guide.ShowMarketplace(EvEngine.DefaultPlayerIndex);
                    }
                    else
                    {
                        EvMsgBox msgBox = new EvMsgBox(Resource.NeedValidProfileToBuy);
                        msgBox.MsgBoxType = EvMsgBox.EvMsgBoxType.OK;
                        ScreenManager.AddScreen(msgBox);
                    }
                }
            }
            catch (GamerPrivilegeException)
            {
                EvMsgBox text_screen = new EvMsgBox(Resource.NeedValidProfileToBuy);
                text_screen.MsgBoxType = EvMsgBox.EvMsgBoxType.OK;
                ScreenManager.AddScreen(text_screen);
            }
        }
        public void OnQuitGame(object a_sender, EventArgs an_event_args)
        {
            ScreenManager.Game.Exit();
        }
        public virtual void OnQuitGameConfirmationMsg(object a_sender, EventArgs an_event_args)
        {
            EvMsgBox text_screen = new EvMsgBox("Quit game and return to games library?");
            // The game exits only if the player accepts the message box.
            text_screen.m_accepted_event += OnQuitGame;
            ScreenManager.AddScreen(text_screen);
        }

        /// <summary>
        /// Calls to this method are compiled only into builds that define DEBUG. In other builds
        /// every call is removed.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void QuitDemoIfTimeOut(GameTime a_game_time)
        {
            if (this.IsActive)
            {
                // add demo screen at the 3 minute mark
                if (Guide.IsTrialMode == true)
                {
                    // Minutes is only the minutes component of the total game time, not the total
                    // number of minutes.
                    if (a_game_time.TotalGameTime.Minutes >= 3
                        && Guide.IsVisible == false)
                    {
                        EvUpsaleScreen splashScreen = new EvUpsaleScreen();
                        this.ScreenManager.AddScreen(splashScreen);
                    }
                }
            }
        }
    }
}
