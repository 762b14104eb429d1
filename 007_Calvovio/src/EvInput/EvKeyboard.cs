using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvInput
{
    /// <summary>
    /// The keyboard, read once a frame through Keyboard.GetState(), with edge detection like
    /// EvGamePad: a key is "just pressed" on the one frame it goes down.
    /// </summary>
    public static class EvKeyboard
    {
        #region Fields

        private static KeyboardState m_current_state;
        private static KeyboardState m_previous_state;

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the last frame's state and reads the new one; the engine calls it once a frame.
        /// </summary>
        public static void Update(GameTime a_game_time)
        {
            m_previous_state = m_current_state;
            m_current_state = Keyboard.GetState();
        }

        /// <summary>
        /// True while the key is held.
        /// </summary>
        public static bool IsPressed(Keys a_key)
        {
            return m_current_state.IsKeyDown(a_key);
        }

        /// <summary>
        /// True only on the frame the key goes down.
        /// </summary>
        public static bool IsJustPressed(Keys a_key)
        {
            return m_current_state.IsKeyDown(a_key) && m_previous_state.IsKeyUp(a_key);
        }

        #endregion
    }
}
