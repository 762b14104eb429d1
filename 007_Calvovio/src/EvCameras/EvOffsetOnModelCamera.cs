#region input using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;



using Calvovio.EvGraphics; 

using Calvovio.EvHelpers; 



#endregion input using

namespace Calvovio.EvCameras
{
    #region Camera_Class
    class EvOffsetOnModelCamera : EvBaseCamera
    {
        #region ăInitialisation

        /// <summary>
        /// The class is not abstract like the class below anymore, so this function must be overridden here
        /// </summary>
        /// <param name="a_field_of_view"></param>
        /// <param name="an_aspect_ratio"></param>
        /// <param name="a_near_clip_plane"></param>
        /// <param name="a_far_clip_plane"></param>
        /// <param name="a_camera_manager"></param>
        internal override void Initialize(float a_field_of_view, float an_aspect_ratio, float a_near_clip_plane, float a_far_clip_plane, EvCameraManager a_camera_manager)
        {
            // In this funciton, the projection matrix is updated. It saves a few ms to not do it every update of the camera.
            base.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, a_camera_manager);
        }

        #endregion ăInitialisation

        #region ăMises_ŕ_jour
        /// <summary>
        /// Picks the follow point by precedence: the avatar first, then the fixed TargetPosition
        /// when there is no Target, then Target. The camera sits at that point plus CameraOffset.
        /// </summary>
        public override void Update(GameTime a_game_timer, PlayerIndex a_player_index)
        {
            if (AvatarTarget != null)
            {
                m_position = AvatarTarget.Position + CameraOffset;
                // Only the avatar branch updates the look-at point; the other two branches keep
                // looking at the last stored target position.
                TargetPosition = AvatarTarget.Position;
            }
            else if (FixedPosition)
            {
            }
            else if (base.Target == null)
            {
                m_position = TargetPosition + CameraOffset;
            }
            else
            {
                m_position = base.Target.Position + CameraOffset;
            }
            // The look-at point is pushed by TargetShift, so the camera can look past or beside
            // the followed position.
            m_view_matrix = Matrix.CreateLookAt(m_position, m_target_position + TargetShift, Vector3.Up);
            // The inverse view is recomputed in the same step so that it always matches
            // m_view_matrix.
            m_inv_view_matrix = Matrix.Invert(m_view_matrix);

            // The frustum uses view times projection and goes stale if either matrix changes
            // without running this again.
            Frustrum.Matrix = m_view_matrix * m_projection_matrix;
        }
        #endregion ăMises_ŕ_jour
    }
    #endregion Camera_Class
}
