/*
 * Holds one EvGamePad per player slot in a static array, which the static constructor builds once,
 * and runs game-wide queries and commands over those pads. Update must run every frame so each pad
 * refreshes its state, and the "just pressed" queries then report whether any pad saw that press.
 * Vibration and sensitivity changes are pushed to the pads in turn. The vibration loops start at
 * EvEngine.DefaultPlayerIndex rather than at slot zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Calvovio.EvInput
{
    public class EvGamePadsManager
    {
        public const int MAX_GAME_PAD_COUNT = 4;
        private static EvGamePad[] m_single_game_pads_array;
        private static float m_sensitivity = 1f;

        static EvGamePadsManager()
        {
            m_single_game_pads_array = new EvGamePad[MAX_GAME_PAD_COUNT];
            // Slot i holds the pad for PlayerIndex i, so GetGamePad can index the array by casting
            // the enum.
            for (int player_index = 0; player_index < MAX_GAME_PAD_COUNT; player_index++)
            {
                m_single_game_pads_array[player_index] =new EvGamePad((PlayerIndex)player_index);
            }
        }

        public static bool AnyOnePressAnyTopButtons()
        {
            // Returns at the first pad reporting a top-button press, so which player pressed is
            // not reported.
            foreach (EvGamePad game_pad in m_single_game_pads_array)
            {
                if (game_pad != null && game_pad.AnyTopButtonJustPressed )
                    return true;
            }
            return false;
        }
        public static EvGamePad GetGamePad(PlayerIndex a_player_index)
        {
            return m_single_game_pads_array[(int)a_player_index];
        }
        public static bool RightJustPressed()
        {
            foreach (EvGamePad game_pad in m_single_game_pads_array)
            {
                if (game_pad != null && game_pad.RightJustPressed)
                    return true;
            }
            return false;
        }
        public static void StopAllVibrations()
        {
            // Covers every slot from DefaultPlayerIndex through Four; slots below the default
            // index are left as they are.
            for (PlayerIndex player_index = EvEngine.DefaultPlayerIndex; player_index <= PlayerIndex.Four; player_index += 1)
            {
                m_single_game_pads_array[(int)player_index].SetVibration(0.0f, 0.0f, 0.0f);
            }
        }
        public static void SetVibrationToAllExceptOne(float a_left_motor, float a_right_motor, PlayerIndex a_player_index)
        {
            for (PlayerIndex player_index = EvEngine.DefaultPlayerIndex; player_index <= PlayerIndex.Four; player_index += 1)
            {
                // Skips only the excluded player, and every other pad in range gets the same motor
                // strengths.
                if(player_index != a_player_index)
                    m_single_game_pads_array[(int)player_index].SetVibration(a_left_motor, a_right_motor, 1.0f);
            }
        }
        public static void Update(GameTime a_game_time)
        {
            // While the XNA guide overlay is shown, no pad's Update is called.
            if (!Guide.IsVisible)
            {
                foreach (EvGamePad joystick in m_single_game_pads_array)
                {
                    joystick.Update(a_game_time);
                }
            }
        }

        public static void SetSensitivity(float a_value)
        {
            // The value is kept here and also pushed to each pad in the array.
            m_sensitivity = a_value;
            foreach (EvGamePad joystick in m_single_game_pads_array)
            {
                joystick.Sensitivity = a_value;
            }
        }
    }
}
