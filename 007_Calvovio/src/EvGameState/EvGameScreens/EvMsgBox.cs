/*
 * Shows a popup screen that draws a message over a textured background, with a select hint and,
 * for the OK_Cancel type, a back hint. Select or cancel input raises the matching event when it
 * has subscribers, and the screen then exits. Each Update measures the message with the second
 * screen font and centres it on a fixed 1280x720 area. It then builds the padded background
 * rectangle that Draw uses for the box, the text and the button row, all faded by TransitionAlpha.
 * Initialize must create the background texture before LoadContent loads it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calvovio.EvInput;
using Calvovio.EvGraphics;

namespace Calvovio.EvGameState.EvGameScreens
{
    public class EvMsgBox : EvGameScreen
    {
        /// <summary>
        /// OK draws only the centred select hint; OK_Cancel draws select on the left and back on
        /// the right.
        /// </summary>
        public enum EvMsgBoxType { OK_Cancel, OK };

        /// <summary>
        /// Padding in pixels between the text and the edges of the background rectangle.
        /// </summary>
        private const int HORIZONTAL_PAD = 32;
        private const int VERTICAL_PAD = 16;

        /// <summary>
        /// Texture filename.
        /// </summary>
        private const string TEXTURE_NAME = "gradient";

        /// <summary>
        /// Sprite size.
        /// </summary>
        private const float SPRITE_SIZE = 0.5f;

        /// <summary>
        /// Message Box Type
        /// </summary>
        private EvMsgBoxType m_msg_box_type = EvMsgBoxType.OK_Cancel;

        /// <summary>
        /// Rectangle of the message box.
        /// </summary>
        private Rectangle m_background_rectangle;
        private String m_message;
        private Calvovio.EvGraphics.EvTexture m_message_box_background;
        private Vector2 m_text_position;

        private Rectangle m_select_clickable_rect, m_cancel_clickable_rect;

        /// <summary>
        /// Raised before the screen exits; each raise is guarded by a null check, so having no
        /// subscribers is allowed.
        /// </summary>
        public event EventHandler<EventArgs> m_accepted_event;
        public event EventHandler<EventArgs> m_canceled_event;

        /// <summary>
        /// Write-only; when it is never set, the box keeps the OK_Cancel layout.
        /// </summary>
        public EvMsgBoxType MsgBoxType
        {
            set { m_msg_box_type = value; }
        }

        /// <summary>
        /// Uses the default-message layout, which reserves room for the button row.
        /// </summary>
        public EvMsgBox(string a_message)
            : this(a_message, true)
        {
             
        }



        bool m_use_default_message = true;
        /// <summary>
        /// The flag is kept for Update, where it adds two line spacings of height so the button row
        /// fits inside the box.
        /// </summary>
        public EvMsgBox(string a_message, bool an_use_default_message)
        {


            if (an_use_default_message == true)
            {
                m_message = a_message;
            }
            else
            {
                m_message = a_message;
            }
            m_use_default_message = an_use_default_message;
            // Fades in over one second and vanishes at once on exit.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
        }


        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus,
                                                   bool a_covered_by_another_screen)
        {
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            Vector2 text_size = ScreenManager.Engine.GlobalResourceManager.ScreensSecondFont.MeasureString(m_message);
            Vector2 ok_cancel = ScreenManager.Engine.GlobalResourceManager.ScreensSecondFont.MeasureString(m_message);


            if (m_use_default_message == true)
            {
                // Two extra lines of height make room for the hints that Draw places near the
                // bottom of the box.
                text_size.Y += ScreenManager.Engine.GlobalResourceManager.ScreensSecondFont.LineSpacing * 2.0f;
            }
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width,
                                   ScreenManager.GraphicsDevice.Viewport.Height);

            // Centring uses a fixed 1280x720 area, not the viewport size. For example, text
            // measuring 400x60 is placed at (440,330), giving a rectangle at (408,314) that is 464
            // wide and 76 high. Only one VERTICAL_PAD is added to the height, so the box's bottom
            // edge meets the bottom of the measured text.
            m_text_position = new Vector2(1280,720) / 2 - text_size /2;
            // The background includes a border somewhat larger than the text itself.
            m_background_rectangle = new Rectangle((int)m_text_position.X - HORIZONTAL_PAD,
                                        (int)m_text_position.Y - VERTICAL_PAD,
                                        (int)(text_size.X) + (2 * HORIZONTAL_PAD),
                                        (int)(text_size.Y) + VERTICAL_PAD);
        }

        /// <summary>
        /// Select is checked first, so when both inputs arrive in the same frame, accept wins and
        /// cancel is not raised.
        /// </summary>
        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            if (an_input_state.MenuSelect)
            {
                if (m_accepted_event != null)
                {
                    m_accepted_event(this, EventArgs.Empty);
                }
                ExitScreen();
            }
            else if (an_input_state.MenuCancel)
            {
                if (m_canceled_event != null)
                {
                    m_canceled_event(this, EventArgs.Empty);    
                }
                ExitScreen();
            }
        }

        public override void Initialize()
        {
            // LoadContent calls Load on this object, so it has to exist before LoadContent runs.
            m_message_box_background = new Calvovio.EvGraphics.EvTexture(TEXTURE_NAME, ScreenManager);
            base.Initialize();
        }

        /// <summary>
        /// @brief Draws the message box.
        /// </summary>
        public override void Draw(GameTime a_game_time)
        {
            // White tinted with TransitionAlpha, so the box and the text fade together while the
            // screen transitions.
            Color rectangle_color = new Color((byte)255, (byte)255, (byte)255,
                                              TransitionAlpha);
            m_message_box_background.RenderOnScreen(m_background_rectangle, rectangle_color,SpriteBlendMode.AlphaBlend);
            ScreenManager.Engine.FontManager.DrawString(m_message, m_text_position, rectangle_color,
                                    Calvovio.EvGraphics.EvFontManager.EvFontAlignment.TopLeft,
                                    1,1.0f);

            // The button row starts at the text's left edge and one pad above the bottom of the
            // box; DrawNavigationButtons then lifts it by another line spacing.
            Vector2 buttons_pos = new Vector2(m_text_position.X,
                m_background_rectangle.Y + m_background_rectangle.Height - VERTICAL_PAD);
            DrawNavigationButtons(buttons_pos);
        }

        private void DrawNavigationButtons(Vector2 a_buttons_pos)
        {
            a_buttons_pos.Y -= ScreenManager.Engine.GlobalResourceManager.ScreensSecondFont.LineSpacing;

            // Width of each hint: its label plus half of its button icon, the same 0.5 scale the
            // icons are drawn at.
            float select_x = ScreenManager.Engine.GlobalResourceManager.ScreensSecondFont.MeasureString(Resource.Select).X +
                             ScreenManager.Engine.GlobalResourceManager.AButton.Width * 0.5f;
            float cancel_x = ScreenManager.Engine.GlobalResourceManager.ScreensSecondFont.MeasureString(Resource.Back).X +
                             ScreenManager.Engine.GlobalResourceManager.BButton.Width * 0.5f;

            Color font_color = new Color(FONT_COLOR.R,
                                         FONT_COLOR.G,
                                         FONT_COLOR.B,
                                         TransitionAlpha);

            if (m_msg_box_type == EvMsgBoxType.OK)
            {
                // Centres the select hint in the box. For example, a box at X 408 with width 464
                // and select_x 100 puts the hint at X 590.
                a_buttons_pos.X = m_background_rectangle.X + (m_background_rectangle.Width - select_x) / 2.0f;
            }

            // Shows the gamepad A icon when the default player's pad is connected, and the Enter
            // key icon otherwise.
            if (EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).Connected == true)
            {
                ScreenManager.Engine.FontManager.DrawString(ScreenManager.Engine.GlobalResourceManager.AButton,
                                                              0.5f, Resource.Select, a_buttons_pos,
                                                              font_color, 1, 1.0f);
            }
            else
            {
                ScreenManager.Engine.FontManager.DrawString(ScreenManager.Engine.GlobalResourceManager.EnterKey,
                                                              0.5f, Resource.Select, a_buttons_pos,
                                                              font_color, 1, 1.0f);
            }

            if (m_msg_box_type == EvMsgBoxType.OK_Cancel)
            {
                // Right-aligns the back hint two pads in from the right edge; with the box above
                // and cancel_x 80, it lands at X 728.
                a_buttons_pos.X = m_background_rectangle.X + m_background_rectangle.Width - cancel_x - HORIZONTAL_PAD * 2.0f;
                ScreenManager.Engine.FontManager.DrawString(ScreenManager.Engine.GlobalResourceManager.BButton,
                                                            0.5f, Resource.Back, a_buttons_pos,
                                                            font_color, 1, 1.0f);
            }
        }

        /// <summary>
        /// @brief Loads the graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            m_message_box_background.Load(content);
        }

        /// <summary>
        /// Mouse version of UpdateInput: a left-button release inside the select rectangle accepts,
        /// and one inside the cancel rectangle cancels. Both then exit the screen.
        /// </summary>
        private void UpdateMouseInputOnButtons()
        {
            if (m_select_clickable_rect.Contains(EvMouse.MousePos) &&
                EvMouse.LeftButtonJustReleased)
            {
                if (m_accepted_event != null)
                {
                    m_accepted_event(this, EventArgs.Empty);
                }
                ExitScreen();
            }
            else if (m_cancel_clickable_rect.Contains(EvMouse.MousePos) &&
                     EvMouse.LeftButtonJustReleased)
            {
                if ( m_canceled_event != null)
                {
                     m_canceled_event(this, EventArgs.Empty);    
                }
                ExitScreen();
            }
        } 


        

        
    }
}
