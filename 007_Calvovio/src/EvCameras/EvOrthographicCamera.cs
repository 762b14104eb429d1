/*
 * Keeps an orthographic camera on an avatar, a target object or a fixed target point at an offset,
 * and rebuilds its view, inverse view, projection and culling frustum on each Update. Initialize
 * gives a starting view from (0, 0, 100) toward the origin with an 800 by 600 volume, and Update
 * replaces that with a 1280 by 720 volume. The default player's gamepad sticks nudge the offset at
 * the end of each Update.
 */
using Microsoft.Xna.Framework;
using Calvovio.EvInput;

namespace Calvovio.EvCameras
{
    class EvOrthographicCamera : EvBaseCamera
    {
        internal override void Initialize(float a_field_of_view, float an_aspect_ratio, float a_near_clip_plane, float a_far_clip_plane, EvCameraManager a_camera_manager)
        {
            // The clip planes and aspect ratio are stored after the base call, and both the
            // projection below and each Update build from the clip planes.
            base.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, a_camera_manager);
            m_near_clip_plane = a_near_clip_plane;
            m_far_clip_plane = a_far_clip_plane;

            m_aspect_ratio = an_aspect_ratio;

            m_view_matrix = Matrix.CreateLookAt(
                new Vector3(0.0f, 0.0f, 100.0f),
                Vector3.Zero,
                Vector3.Up);

            m_inv_view_matrix = Matrix.Invert(m_view_matrix);

            m_projection_matrix = Matrix.CreateOrthographic(
                800,
                600,
                m_near_clip_plane,
                m_far_clip_plane);

        }

        public override void Update(GameTime a_game_timer, PlayerIndex a_player_index)
        {

            // An avatar takes priority over Target, and only this branch writes TargetPosition.
            // With neither set, the camera sits at the stored TargetPosition plus the offset.
            if (AvatarTarget != null)
            {
                m_position = AvatarTarget.Position + CameraOffset;

                TargetPosition = AvatarTarget.Position;
            }
            else
            {
                if (Target == null)
                    m_position = TargetPosition + CameraOffset;
                else
                    m_position = Target.Position + CameraOffset;
                
            }


            m_projection_matrix = Matrix.CreateOrthographic(
                1280,
                720,
                m_near_clip_plane,
                m_far_clip_plane);

            m_view_matrix = Matrix.CreateLookAt(
                m_position,
                m_target_position + TargetShift,
                Vector3.Up);

            m_inv_view_matrix = Matrix.Invert(m_view_matrix);

            Frustrum = new BoundingFrustum(m_view_matrix * m_projection_matrix);

            // The offset changes after the matrices are built, so stick input shows one Update
            // later. A stick value of 1 adds 0.1 per call.
            m_camera_offset.X += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftX * 0.1f;
            m_camera_offset.Y += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickLeftY * 0.1f;
            m_camera_offset.Z += EvGamePadsManager.GetGamePad(EvEngine.DefaultPlayerIndex).StickRightX * 0.1f;
        }



    }
}
