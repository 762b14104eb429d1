/*
 * An orbit camera. It clamps the distance, puts the camera on a sphere around a target from pitch
 * and yaw, and follows an avatar or model if one is set. Sticks change yaw, pitch and distance,
 * and a debug mode can also move TargetShift.
 */
#region #using directives

using System;
using System.Diagnostics;
using Calvovio.EvGameEntity;
using Calvovio.EvGraphics;
using Calvovio.EvInput;
using Microsoft.Xna.Framework;

#endregion

namespace Calvovio.EvCameras
{
    /// <summary>
    /// $SI$
    /// </summary>
    class EvLockCamera : EvBaseCamera
    {
        private EvModel m_target_model;

        internal override void Initialize(float a_field_of_view, float an_aspect_ratio, float a_near_clip_plane, float a_far_clip_plane, EvCameraManager a_camera_manager)
        {
            base.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, a_camera_manager);
        }

        /// <summary>
        /// Hides the base Target and writes m_target_model, which UpdateInternals reads. Assigning
        /// Target through an EvBaseCamera reference sets the base field instead.
        /// </summary>
        public EvModel Target
        {
            set { m_target_model = value; }
        }

        /******************************************************/
        /******************************************************/
        public override void UpdateInternals(GameTime a_game_time)
        {
            // Keeps the radius in [m_min_distance, m_max_distance], which defaults to [1, 100000].
            if (m_distance_to_target < m_min_distance)
            {
                m_distance_to_target = m_min_distance;
            }
            else if (m_distance_to_target > m_max_distance)
            {
                m_distance_to_target = m_max_distance;
            }

            // Spherical coordinates around the target. For a distance of 10, pitch 0 and yaw 0 the
            // offset is (0, 0, 10). A positive pitch gives sin(-pitch) < 0, which puts the camera
            // below the target.
            m_position.X = (float)(m_distance_to_target * Math.Cos(-m_pitch) * Math.Sin(m_yaw));
            m_position.Z = (float)(m_distance_to_target * Math.Cos(-m_pitch) * Math.Cos(m_yaw));
            m_position.Y = (float)(m_distance_to_target * Math.Sin(-m_pitch));

            // The avatar wins over the model. With neither set, the last m_target_position is
            // kept.
            if (AvatarTarget != null)
            {
                m_target_position = AvatarTarget.Position;
            }
            else if (m_target_model != null)
            {
                m_target_position = m_target_model.Position;
            }

            m_position += TargetShift;
            m_position += m_target_position;

            base.UpdateInternals(a_game_time);
        }

        protected override void UpdateCameraAccordingToInput(GameTime a_game_timer, PlayerIndex a_player_index)
        {
            EvGamePad gamePad = EvGamePadsManager.GetGamePad(a_player_index);

            //Distance Control
            DistanceToTarget = DistanceToTarget - gamePad.StickRightY * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.1f;

            //LeftStick X control
            float moveDeltaX = 0;
            moveDeltaX += gamePad.StickLeftX * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.1f;

            // LeftStick Y control
            float moveDeltaY = 0;
            moveDeltaY += gamePad.StickLeftY * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.1f;

            // Yaw and Pitch take degrees, so the full left stick turns about 1.67 degrees per 16.7
            // ms frame.
            Yaw += moveDeltaX;

            // The camera manager's inversion flag flips the sign of the vertical stick.
            if (CameraManager.m_axis_inverted == false)
            {
                Pitch += moveDeltaY;
            }
            else
            {
                Pitch -= moveDeltaY;
            }

            base.UpdateCameraAccordingToInput(a_game_timer, a_player_index);
        }

        protected override void UpdateTuneDebug(GameTime a_game_timer)
        {
            // The Camera System with Debug facilities. Usefull for demonstration, too.
            if (Calvovio.EvDebug.EvDebugOptions.GetOption("Camera.TuneCamera"))
            {
                // Camera Free Move, this is for debug porpouses.
                if (EvGamePadsManager.GetGamePad(PlayerIndex.One).APressed == false)
                {
                    // With A released, the sticks orbit the camera as in normal play. With A held,
                    // they move TargetShift instead.
                    UpdateCameraAccordingToInput(a_game_timer, PlayerIndex.One);
                }
                else
                {
                    // Increase decrease target
                    Vector3 targetShift = TargetShift;

                    targetShift.X += EvGamePadsManager.GetGamePad(PlayerIndex.One).StickLeftX * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.1f;

                    targetShift.Y += EvGamePadsManager.GetGamePad(PlayerIndex.One).StickLeftY * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.1f;

                    // The right stick's Y axis moves the shift along Z.
                    targetShift.Z += EvGamePadsManager.GetGamePad(PlayerIndex.One).StickRightY * (float)a_game_timer.ElapsedGameTime.TotalMilliseconds * 0.1f;

                    TargetShift = targetShift;
                }

                String strings = ToString();

                // Prints yaw, pitch, distance and shift every frame while the tuning option is on.
                Calvovio.EvDebug.EvDebugText.Print(strings, Microsoft.Xna.Framework.Color.Bisque);
            }
        }
    }
}
