/*
 * Free-flying camera driven by the gamepad: each frame it moves the position along its own front,
 * right and up vectors and turns yaw and pitch from the right stick. It then rebuilds those
 * vectors from the angles. Movement scales with frame time and EvEngine.CameraDebugSpeed, so speed
 * is per millisecond rather than per frame.
 */
#region using clause
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Calvovio.EvInput;
using Calvovio.EvDebug;
using EvSharedStruct;
using Calvovio.EvHelpers;

#endregion


namespace Calvovio.EvCameras
{
    internal class EvFreeCamera : EvBaseCamera
    {
        /// <summary>
        /// Front vector for camera.
        /// </summary>
        private Vector3 m_front_vector;

        /// <summary>
        /// Right vector for camera.
        /// </summary>
        private Vector3 m_right_vector;

        protected override void UpdateCameraAccordingToInput(GameTime a_game_timer,PlayerIndex a_player_index)
        {

            // Equivalent to: skip input only when Camera.Debug and Camera.FreezeDebug are both on.
            if (((EvDebugOptions.GetOption("Camera.Debug") == true)
                            && (EvDebugOptions.GetOption("Camera.FreezeDebug") == false))
                    || (EvDebugOptions.GetOption("Camera.Debug") == false))
            {
                EvGamePad gamepad = EvGamePadsManager.GetGamePad(a_player_index);
                //Move vectors
                m_position += m_front_vector * gamepad.StickLeftY * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * EvEngine.CameraDebugSpeed;
                // Subtracting means a positive left-stick X moves along the negative right vector.
                m_position -= m_right_vector * gamepad.StickLeftX * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * EvEngine.CameraDebugSpeed;

                if (gamepad.UpPressed == true)
                {
                    // Vertical movement uses CameraDebugSpeed twice and a factor of 100, so it
                    // scales with the square of that speed, unlike the stick movement.
                    m_position += m_up_vector * EvEngine.CameraDebugSpeed * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * EvEngine.CameraDebugSpeed * 100f;
                }
                if (gamepad.DownPressed == true)
                {
                    m_position -= m_up_vector * EvEngine.CameraDebugSpeed * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * EvEngine.CameraDebugSpeed * 100f;
                }


                float cameraRotationYaw = 0;
                // Rotation per millisecond is 0.025 * 100 = 2.5 times CameraDebugSpeed per unit of
                // stick; a full right-stick X over a 16 ms frame subtracts 40 * CameraDebugSpeed
                // from the yaw.
                cameraRotationYaw -= gamepad.StickRightX * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.025f * EvEngine.CameraDebugSpeed * 100f;

                float cameraRotationPitch = 0;
                cameraRotationPitch -= gamepad.StickRightY * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.025f * EvEngine.CameraDebugSpeed * 100f;

                Yaw += cameraRotationYaw;
                Pitch += cameraRotationPitch;

                // Update the bases to match our transformations
                UpdateInternals(a_game_timer);
            }
            
        }
        #region Methods
        /// <summary>
        /// Update the bases vectors
        /// </summary>
        public override void UpdateInternals(GameTime a_game_time)
        {
            //Create the rotate matrix for camera
            Matrix rotatedMatrix = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, 0);
            // From the rotated matrix we create our vectors (Front, up, right)

            m_front_vector = rotatedMatrix.Forward;
            m_up_vector = rotatedMatrix.Up;
            m_right_vector = rotatedMatrix.Right;

            // The target sits one unit ahead of the position along the front vector, so it only
            // fixes the view direction, not a distance.
            m_target_position = m_position + m_front_vector;
        }
        #endregion
    }
}
