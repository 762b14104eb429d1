/*
 * Shared screen positions for menu button and stick hints and for prompt text, held as static
 * read-only vectors, plus a scale constant for the continue prompt.
 */
using Microsoft.Xna.Framework;

namespace Calvovio.EvHelpers
{
    public static class EvPositionHelper
    {
        public const float PRESS_A_TO_CONTINUE_SCALE = 0.5f;

        /// <summary>
        /// Menu buttons and sticks messages positions.
        /// </summary>
        public static readonly Vector2 m_menu_B_button_messages_pos = new Vector2(440f, 605f);
        /// <summary>
        /// A and B hints share the row at y 605; the two L-stick hints share x 96 and sit 50 apart.
        /// </summary>
        public static readonly Vector2 m_menu_A_button_messages_pos = new Vector2(760f, 605f);
        public static readonly Vector2 m_menu_L_stick_left_right_messages_pos = new Vector2(96f, 555f);
        public static readonly Vector2 m_menu_L_stick_up_down_messages_pos = new Vector2(96f, 605f);

        public static readonly Vector2 PRESS_A_TO_CONTINUE_POS = new Vector2(540f, 500f);
        public static readonly Vector2 PRESS_X_TO_SEND_MSG_POS = new Vector2(377f, 427f);
    }
}
