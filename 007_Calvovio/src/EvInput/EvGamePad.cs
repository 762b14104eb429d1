/*
 * Wraps one XNA game pad slot and turns polled GamePadState snapshots into analog readings and
 * into pressed, just-pressed and just-released flags for the game to query. Update must run once
 * per frame: it moves the current snapshot into the previous one and polls a new one. Every
 * just-pressed and just-released property compares those two snapshots, so skipping or doubling
 * Update loses or repeats edges. Update also counts down a vibration timer started by SetVibration
 * and stops the motors when it runs out. Stick axes become digital directions once they pass a
 * shared threshold, and a sensitivity factor scales only the raw stick readings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvInput
{
    /// <summary>
    /// This class is used for abstracting input information.
    /// </summary>
    public class EvGamePad
    {
        // Members
        private GamePadState m_current_game_pad_state = new GamePadState();
        /// <summary>
        /// Snapshot from the previous Update, which the edge properties compare with the current
        /// one. Both snapshots start as default states, which read as disconnected with every
        /// button released. A button already held when the first Update runs therefore shows as
        /// just pressed on that frame.
        /// </summary>
        private GamePadState m_old_game_pad_state = new GamePadState();
        /// <summary>
        /// Slot passed to every GamePad call this class makes: polling, starting vibration and
        /// stopping it.
        /// </summary>
        protected PlayerIndex m_player_index;

        /// <summary>
        /// Seconds of timed vibration left. Zero means no countdown is running, and Update then
        /// leaves the motors alone.
        /// </summary>
        private float m_vibration_duration;

        /// <summary>
        /// Axis magnitude at which a stick counts as pushed in a direction, shared by every
        /// stick-direction property. A reading of exactly 0.3 or -0.3 already counts, because the
        /// checks use &gt;= and &lt;=.
        /// </summary>
        private float MAX_STICK = 0.3f;
        /// <summary>
        /// Multiplier used only by StickLeftX/Y and StickRightX/Y. Trigger values and the
        /// stick-direction flags read the raw axes.
        /// </summary>
        private float m_game_pad_sensitivity = 1.0f;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EvGamePad(PlayerIndex a_player_index)
        {
            m_player_index = a_player_index;
        }

        /// <summary>
        /// Set the sensitivity of the game pad.
        /// </summary>
        /// <param name="value">The sensitivity.</param>
        public float Sensitivity 
        {
            // Write-only and not clamped. A sensitivity of 2 turns a half push of 0.5 into 1.0,
            // and a negative value inverts the reported stick axes.
            set { m_game_pad_sensitivity = value; }
        }

        /// <summary>
        /// Called once per frame by the owner of this pad. Every property reads the snapshots taken
        /// here, so their values only change when Update runs.
        /// </summary>
        internal void Update(GameTime a_game_time)
        {
            // The copy must happen before polling. Swapping the two lines would make the old and
            // current snapshots identical, and every just-pressed or just-released property would
            // stay false.
            m_old_game_pad_state = m_current_game_pad_state;
            m_current_game_pad_state = GamePad.GetState(m_player_index);

            // The countdown only runs while the timer is positive. After a SetVibration call with
            // a length of zero or less, the motors keep the strength set there until another
            // SetVibration call changes it.
            if (m_vibration_duration > 0)
            {
                // Subtracts real frame time, so the duration is in seconds. A 0.5 second rumble at
                // 60 updates per second lasts about 30 updates.
                m_vibration_duration -= (float)a_game_time.ElapsedGameTime.TotalSeconds;
                if (m_vibration_duration <= 0.0f)
                {
                    // Clamps the overshoot, for example 0.01 minus 0.0167 gives -0.0067. Zero
                    // keeps the countdown check false until a new SetVibration call, so the stop
                    // call is not repeated every frame.
                    m_vibration_duration = 0.0f;
                    GamePad.SetVibration(m_player_index, 0.0f, 0.0f);
                }
            }
        }

        /// <summary>
        /// Starts the motors right away rather than on the next Update, and sets the countdown in
        /// seconds. A new call replaces any time left from an earlier one. For example, (0.5f,
        /// 1.0f, 0.25f) runs both motors until about a quarter second of Updates has passed.
        /// </summary>
        public void SetVibration(float a_left_motor, float a_right_motor, float a_length)
        {
            GamePad.SetVibration(m_player_index, a_left_motor, a_right_motor);
            m_vibration_duration = a_length;
        }

        /// <summary>
        /// Returns 0 when the pad reports disconnected. Otherwise it returns the raw axis times the
        /// sensitivity, so 0.4 with sensitivity 1.5 gives 0.6. The three stick properties below
        /// follow the same pattern.
        /// </summary>
        public float StickLeftX
        {
            get
            {
                float value = 0;

                if (m_current_game_pad_state.IsConnected)
                    value = m_current_game_pad_state.ThumbSticks.Left.X;

                return value * m_game_pad_sensitivity;
            }
        }
        public float StickLeftY
        {
            get
            {
                float value = 0;

                if (m_current_game_pad_state.IsConnected)
                    value = m_current_game_pad_state.ThumbSticks.Left.Y;

                return value * m_game_pad_sensitivity;
            }
        }
        public float StickRightX
        {
            get
            {
                float value = 0;

                if (m_current_game_pad_state.IsConnected)
                    value = m_current_game_pad_state.ThumbSticks.Right.X;

                return value * m_game_pad_sensitivity;
            }
        }
        public float StickRightY
        {
            get
            {
                float value = 0;

                if (m_current_game_pad_state.IsConnected)
                    value = m_current_game_pad_state.ThumbSticks.Right.Y;

                return value * m_game_pad_sensitivity;
            }
        }
        /// <summary>
        /// Held-state properties like this one read only the current snapshot. They stay true on
        /// every frame the button is down, unlike the JustPressed variants.
        /// </summary>
        public bool StartPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.Start == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool APressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.A == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool BPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.B == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool XPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.X == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool YPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.Y == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool LeftPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Left == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool RightPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Right == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Any reading above zero counts, with no dead zone, so even slight trigger travel reports
        /// pressed. AnyButtonTouched instead requires more than 0.1.
        /// </summary>
        public bool RightTriggerPressed
        {
            get
            {
                if (m_current_game_pad_state.Triggers.Right > 0)
                    return true;
                return false;
            }
        }
        public bool LeftTriggerPressed
        {
            get
            {
                if (m_current_game_pad_state.Triggers.Left > 0)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Raw trigger travel, not scaled by the sensitivity.
        /// </summary>
        public float LeftTriggerValue
        {
            get 
            { 
                return m_current_game_pad_state.Triggers.Left; 
            }
        }
        public float RightTriggerValue
        {
            get
            {
                return m_current_game_pad_state.Triggers.Right;
            }
        }
        public bool LeftShoulderPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.LeftShoulder == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool RightShoulderPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.RightShoulder == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// True only on the one Update where the d-pad left button goes from released to pressed.
        /// On later frames it stays false while the button is held.
        /// </summary>
        public bool LeftJustPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Left == ButtonState.Pressed && m_old_game_pad_state.DPad.Left == ButtonState.Released)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// The mirror of LeftJustPressed: true only on the Update where the button goes from
        /// pressed in the previous snapshot to released now.
        /// </summary>
        public bool LeftJustReleased
        {
            get
            {
                if (m_current_game_pad_state.DPad.Left == ButtonState.Released && m_old_game_pad_state.DPad.Left == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Detects the left stick crossing the threshold leftward. An X of -0.35 now with -0.2
        /// before gives true. The next frame, with -0.35 in both snapshots, gives false, so a held
        /// stick moves a menu only once.
        /// </summary>
        public bool LeftStickLeftJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.X <= -MAX_STICK && m_old_game_pad_state.ThumbSticks.Left.X > -MAX_STICK)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Uses the raw axis, so changing the sensitivity does not change when this flag turns on.
        /// </summary>
        public bool LeftStickLeftPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.X <= -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickLeftPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.X <= -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickLeftJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.X <= -MAX_STICK && m_old_game_pad_state.ThumbSticks.Right.X > -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightJustPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Right == ButtonState.Pressed && m_old_game_pad_state.DPad.Right == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool RightJustReleased
        {
            get
            {
                if (m_current_game_pad_state.DPad.Right == ButtonState.Released && m_old_game_pad_state.DPad.Right == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Rightward counterpart of LeftStickLeftJustPressed. The previous X must be below 0.3 and
        /// the current X at or above it.
        /// </summary>
        public bool LeftStickRightJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.X >= MAX_STICK && m_old_game_pad_state.ThumbSticks.Left.X < MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool LeftStickRightPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.X >= MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickRightJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.X >= MAX_STICK && m_old_game_pad_state.ThumbSticks.Right.X < MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickRightPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.X >= MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool UpJustPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Up == ButtonState.Pressed && m_old_game_pad_state.DPad.Up == ButtonState.Released)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Up is positive Y in these snapshots, so an upward push must reach +0.3. The down
        /// properties instead test for -0.3 or lower.
        /// </summary>
        public bool LeftStickUpJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.Y >= MAX_STICK && m_old_game_pad_state.ThumbSticks.Left.Y < MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool LeftStickUpPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.Y >= MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickUpJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.Y >= MAX_STICK && m_old_game_pad_state.ThumbSticks.Right.Y < MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickUpPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.Y >= MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickDownJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.Y <= -MAX_STICK && m_old_game_pad_state.ThumbSticks.Right.Y > -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool RightStickDownPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Right.Y <= -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool DownJustPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Down == ButtonState.Pressed && m_old_game_pad_state.DPad.Down == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool DownJustReleased
        {
            get
            {
                if (m_current_game_pad_state.DPad.Down == ButtonState.Released && m_old_game_pad_state.DPad.Down == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// A Y of -0.3 now with -0.1 before gives true. Staying at -0.5 on the next frame gives
        /// false.
        /// </summary>
        public bool LeftStickDownJustPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.Y <= -MAX_STICK && m_old_game_pad_state.ThumbSticks.Left.Y > -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool LeftStickDownPressed
        {
            get
            {
                if (m_current_game_pad_state.ThumbSticks.Left.Y <= -MAX_STICK)
                    return true;
                return false;
            }
        }
        public bool UpPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Up == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool DownPressed
        {
            get
            {
                if (m_current_game_pad_state.DPad.Down == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Same released-to-pressed edge as the d-pad variants, applied to the Start button.
        /// </summary>
        public bool StartJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.Start == ButtonState.Pressed && m_old_game_pad_state.Buttons.Start == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool AJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.A == ButtonState.Pressed && m_old_game_pad_state.Buttons.A == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool BJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.B == ButtonState.Pressed && m_old_game_pad_state.Buttons.B == ButtonState.Released)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Fires on the frame B is let go, which suits actions that should complete on release
        /// rather than on press.
        /// </summary>
        public bool BJustReleased
        {
            get
            {
                if (m_current_game_pad_state.Buttons.B == ButtonState.Released && m_old_game_pad_state.Buttons.B == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool XJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.X == ButtonState.Pressed && m_old_game_pad_state.Buttons.X == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool YJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.Y == ButtonState.Pressed && m_old_game_pad_state.Buttons.Y == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool YJustReleased
        {
            get
            {
                if (m_current_game_pad_state.Buttons.Y == ButtonState.Released && m_old_game_pad_state.Buttons.Y == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
       
       
        /// <summary>
        /// Back is read only here. AnyButtonPressed and AnyButtonTouched do not include it.
        /// </summary>
        public bool BackJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.Back == ButtonState.Pressed && m_old_game_pad_state.Buttons.Back == ButtonState.Released)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Requires the previous trigger reading to be exactly 0. A rise from 0 to 0.05 fires, but
        /// a trigger resting at 0.02 between pulls never fires again until it returns fully to
        /// zero.
        /// </summary>
        public bool RightTriggerJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Triggers.Right > 0 && m_old_game_pad_state.Triggers.Right == 0)
                    return true;
                return false;
            }
        }
        public bool LeftTriggerJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Triggers.Left > 0 && m_old_game_pad_state.Triggers.Left == 0)
                    return true;
                return false;
            }
        }
        public bool LeftShoulderJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.LeftShoulder == ButtonState.Pressed && m_old_game_pad_state.Buttons.LeftShoulder == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool RightShoulderJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.RightShoulder == ButtonState.Pressed && m_old_game_pad_state.Buttons.RightShoulder == ButtonState.Released)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Refers to clicking the left stick in as a button, not to tilting it. Tilts are covered
        /// by the LeftStickLeft, Right, Up and Down properties.
        /// </summary>
        public bool LeftStickJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.LeftStick == ButtonState.Pressed && m_old_game_pad_state.Buttons.LeftStick == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool LeftStickJustReleased
        {
            get
            {
                if (m_current_game_pad_state.Buttons.LeftStick == ButtonState.Released && m_old_game_pad_state.Buttons.LeftStick == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool LeftStickPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.LeftStick == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        public bool RightStickJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.RightStick == ButtonState.Pressed && m_old_game_pad_state.Buttons.RightStick == ButtonState.Released)
                    return true;
                return false;
            }
        }
        public bool RightStickPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.RightStick == ButtonState.Pressed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Connection state as of the last Update. It is false before the first Update because the
        /// snapshot starts as a default state.
        /// </summary>
        public bool Connected
        {
            get { return m_current_game_pad_state.IsConnected; }
        }

        /// <summary>
        /// Checks the face buttons, d-pad, shoulders and stick clicks. It leaves out Start, Back,
        /// the triggers and the stick axes, so tilting a stick or pulling a trigger alone gives
        /// false.
        /// </summary>
        public bool AnyButtonPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.A == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.B == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.Y == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.X == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Down == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Up == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Left == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Right == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.LeftShoulder == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.RightShoulder == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.LeftStick == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.RightStick == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Covers the same buttons as AnyButtonPressed, plus trigger travel and stick tilt beyond
        /// 0.1 either way. Trigger 0.05 and stick X 0.08 give false, while stick X -0.12 gives
        /// true. Start and Back are still left out.
        /// </summary>
        public bool AnyButtonTouched
        {
            get
            {
                if (m_current_game_pad_state.Buttons.A == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.B == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.Y == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.X == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Down == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Up == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Left == ButtonState.Pressed ||
                    m_current_game_pad_state.DPad.Right == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.LeftShoulder == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.RightShoulder == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.LeftStick == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.RightStick == ButtonState.Pressed ||
                    m_current_game_pad_state.Triggers.Left > 0.1f ||
                    m_current_game_pad_state.Triggers.Right > 0.1f ||
                    m_current_game_pad_state.ThumbSticks.Left.X > 0.1f ||
                    m_current_game_pad_state.ThumbSticks.Left.X < -0.1f ||
                    m_current_game_pad_state.ThumbSticks.Left.Y > 0.1f ||
                    m_current_game_pad_state.ThumbSticks.Left.Y < -0.1f ||
                    m_current_game_pad_state.ThumbSticks.Right.X > 0.1f ||
                    m_current_game_pad_state.ThumbSticks.Right.X < -0.1f ||
                    m_current_game_pad_state.ThumbSticks.Right.Y > 0.1f ||
                    m_current_game_pad_state.ThumbSticks.Right.Y < -0.1f)
                {
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Reports whether any of the four face buttons A, B, X or Y is held in the current
        /// snapshot.
        /// </summary>
        internal bool AnyTopButtonPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.A == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.B == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.Y == ButtonState.Pressed ||
                    m_current_game_pad_state.Buttons.X == ButtonState.Pressed)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each line is a separate per-button edge test.
        /// Holding A while pressing Y this frame gives true through Y, while holding A alone since
        /// the previous frame gives false.
        /// </summary>
        public bool AnyTopButtonJustPressed
        {
            get
            {
                if (m_current_game_pad_state.Buttons.A == ButtonState.Pressed && m_old_game_pad_state.Buttons.A == ButtonState.Released ||
                    m_current_game_pad_state.Buttons.B == ButtonState.Pressed && m_old_game_pad_state.Buttons.B == ButtonState.Released ||
                    m_current_game_pad_state.Buttons.Y == ButtonState.Pressed && m_old_game_pad_state.Buttons.Y == ButtonState.Released ||
                    m_current_game_pad_state.Buttons.X == ButtonState.Pressed && m_old_game_pad_state.Buttons.X == ButtonState.Released)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
