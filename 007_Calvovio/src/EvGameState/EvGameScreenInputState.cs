/*
 * Turns raw gamepad and keyboard state into menu and gameplay actions, mostly for the engine's
 * default player. The class holds no state: every property reads the input managers afresh on each
 * access, so any instance gives the same answers at a given moment. Each direction comes in two
 * forms, one built from the just-pressed queries and a ...Pressed form built from the is-pressed
 * queries. Both forms combine the D-pad, the left stick and the matching arrow key.
 */
using Calvovio.EvInput;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;



namespace Calvovio.EvGameState
{
    public class EvGameScreenInputState
    {
        public bool MenuUp
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).UpJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickUpJustPressed) || EvKeyboard.IsJustPressed(Keys.Up)); }
        }

        public bool MenuUpPressed
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).UpPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickUpPressed) || EvKeyboard.IsPressed(Keys.Up)); }
        }

        public bool MenuDown
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).DownJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickDownJustPressed) || EvKeyboard.IsJustPressed(Keys.Down)); }
        }

        public bool MenuDownPressed
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).DownPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickDownPressed) || EvKeyboard.IsPressed(Keys.Down)); }
        }

        public bool MenuLeft
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickLeftJustPressed) || EvKeyboard.IsJustPressed(Keys.Left)); }
        }

        public bool MenuRight
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickRightJustPressed) || EvKeyboard.IsJustPressed(Keys.Right)); }
        }

        public bool MenuLeftPressed
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickLeftPressed) || EvKeyboard.IsPressed(Keys.Left)); }
        }

        public bool MenuRightPressed
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).RightPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).LeftStickRightPressed) || EvKeyboard.IsPressed(Keys.Right)); }
        }

        /// <summary>
        /// Start, A or Enter on the default player all count as select, and Start is also a
        /// PauseGame input.
        /// </summary>
        public bool MenuSelect
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).AJustPressed) || EvKeyboard.IsJustPressed(Keys.Enter)); }
        }

        /// <summary>
        /// Unlike MenuSelect, this checks only the given player's gamepad and ignores the keyboard.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex a_player_index)
        {
            return ((EvGamePadsManager.GetGamePad(a_player_index).StartJustPressed || EvGamePadsManager.GetGamePad(a_player_index).AJustPressed));
        }

        /// <summary>
        /// Back, B or Escape on the default player all count as cancel.
        /// </summary>
        public bool MenuCancel
        {
            get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BackJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BJustPressed) || EvKeyboard.IsJustPressed(Keys.Escape)); }
        }

        /// <summary>
        /// Checks the given player's gamepad only, with no keyboard fallback.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex a_player_index)
        {
            return ((EvGamePadsManager.GetGamePad(a_player_index).BackJustPressed || EvGamePadsManager.GetGamePad(a_player_index).BJustPressed));
        }

        /// <summary>
        /// True on a left-button release or on a right-button press, so the two buttons react at
        /// opposite edges of a click.
        /// </summary>
        public bool MouseClic
        {
            get { return EvMouse.LeftButtonJustReleased || EvMouse.RightButtonJustPressed; }
        }

        /// <summary>
        /// Start, Back and Escape overlap with MenuSelect and MenuCancel, so one press can satisfy
        /// both pause and a menu action in the same frame.
        /// </summary>
        public bool PauseGame { get { return ((EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StartJustPressed || EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).BackJustPressed) || EvKeyboard.IsJustPressed(Keys.Escape)); } }

        /// <summary>
        /// Space also counts as the gamepad X button.
        /// </summary>
        public bool XButtonJustPressed
        {
            get { return EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).XJustPressed || EvKeyboard.IsJustPressed(Keys.Space); }
        }
        /// <summary>
        /// Either Control key also counts as the gamepad Y button.
        /// </summary>
        public bool YButtonJustPressed
        {
            get { return EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).YJustPressed || EvKeyboard.IsJustPressed(Keys.LeftControl) || EvKeyboard.IsJustPressed(Keys.RightControl); }
        }
    }
}
