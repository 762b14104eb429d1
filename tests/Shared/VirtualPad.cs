using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace AvatarGames.Tests
{
    /// <summary>
    /// An Xbox 360 pad made with SDL's virtual joystick, in the process of the game under test.
    /// Attach it after Game.Initialize (SDL is running then); MonoGame opens it as the next free
    /// pad (PlayerIndex.One on a machine without pads) and GamePad.GetState reads what is set
    /// here from the next frame on.
    /// </summary>
    public sealed class VirtualPad
    {
        #region SDL
        const string Sdl = "libSDL2-2.0.so.0";

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort version;
            public ushort type;
            public ushort naxes;
            public ushort nbuttons;
            public ushort nhats;
            public ushort vendor_id;
            public ushort product_id;
            public ushort padding;
            public uint button_mask;
            public uint axis_mask;
            public IntPtr name;
            public IntPtr userdata;
            public IntPtr Update;
            public IntPtr SetPlayerIndex;
            public IntPtr Rumble;
            public IntPtr RumbleTriggers;
            public IntPtr SetLED;
            public IntPtr SendEffect;
        }

        [DllImport(Sdl)]
        static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc a_desc);

        [DllImport(Sdl)]
        static extern IntPtr SDL_JoystickOpen(int a_device_index);

        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr a_joystick, int a_button, byte a_value);

        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr a_joystick, int a_axis, short a_value);
        #endregion

        #region Fields
        /// <summary>
        /// SDL game-controller button numbers (A = 0 ... DPadRight = 14), by XNA button.
        /// </summary>
        static readonly Buttons[] s_buttons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        IntPtr m_joystick;
        #endregion

        #region Members
        /// <summary>
        /// Plugs in a pad with 6 axes (left X/Y, right X/Y, triggers) and 15 buttons.
        /// </summary>
        public VirtualPad()
        {
            VirtualJoystickDesc l_desc = new VirtualJoystickDesc();
            l_desc.version = 1;
            l_desc.type = 1;
            l_desc.naxes = 6;
            l_desc.nbuttons = (ushort)s_buttons.Length;
            int l_index = SDL_JoystickAttachVirtualEx(ref l_desc);
            if (l_index < 0)
            {
                throw new InvalidOperationException("SDL_JoystickAttachVirtualEx failed");
            }
            m_joystick = SDL_JoystickOpen(l_index);
        }

        /// <summary>
        /// Holds a_button down or lets it go.
        /// </summary>
        public void Set(Buttons a_button, bool a_down)
        {
            SDL_JoystickSetVirtualButton(m_joystick, Array.IndexOf(s_buttons, a_button), (byte)(a_down ? 1 : 0));
        }

        /// <summary>
        /// Sets axis a_axis (0 left X, 1 left Y (down positive), 2 right X, 3 right Y, 4 and 5 the
        /// triggers) to a_value in -32768..32767.
        /// </summary>
        public void SetAxis(int a_axis, short a_value)
        {
            SDL_JoystickSetVirtualAxis(m_joystick, a_axis, a_value);
        }
        #endregion
    }
}
