/*
 * A camera that follows a model. The model's World matrix carries CameraOffset to the camera
 * position and TargetShift to the look point, and the model's Up becomes the camera's up vector.
 * Update skips input and the position filters and builds the view directly from those points.
 */
#region #using directives
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Calvovio.EvCameras
{
    /// <summary>
    /// $SI$
    /// </summary>
    class EvFPSCamera : EvBaseCamera
    {
        private Vector3 m_desired_position;

        public override float Pitch
        {
            get
            {
                // The angle between the view's forward and world forward, as acos of a dot of unit
                // vectors. It is in radians in [0, π], and Yaw returns the same value.
                return (float)(Math.Acos(Vector3.Dot(m_view_matrix.Forward, Vector3.Forward)));
            }
            set
            {
                base.Pitch = value;
            }
        }

        public override void Update(GameTime a_game_timer, PlayerIndex a_player_index)
        {
            UpdateInternals(a_game_timer);

            m_view_matrix = Matrix.CreateLookAt(m_position, m_target_position, m_up_vector);
            m_inv_view_matrix = Matrix.Invert(m_view_matrix);
            // A new frustum is built from this camera's own view and the engine's projection.
            Frustrum = new BoundingFrustum(m_view_matrix * EvEngine.ProjectionMatrix);
        }

        public override void UpdateInternals(GameTime a_game_time)
        {
            float time = (float)a_game_time.ElapsedGameTime.TotalSeconds;

            if (Target != null)
            {
                // this ensures that the target is updated if it moves.
                Matrix targetMatrix = Matrix.CreateTranslation(TargetShift);
                // TargetShift is applied in the model's local space, so the look point turns with
                // the model.
                targetMatrix *= Target.World;
                m_target_position = targetMatrix.Translation;
            }

            UpdatePositions();

            // Small Behavior
            Vector3 distanceToMove = m_desired_position - m_position;
            distanceToMove = Vector3.Zero;

            if (IsMoving != false)
            {
                if (distanceToMove.Length() < 0.01f)
                {
                    IsMoving = false;
                    m_position = m_desired_position;
                }
                else
                {
                    m_position += distanceToMove * time * 10;
                }
            }
            else
            {
                m_position = m_desired_position;
            }

            if (Target != null)
            {
                // Using the model's Up makes the camera roll with the model.
                m_up_vector = Target.World.Up;
                m_old_position = Target.Position;
            }
            else
            {
                m_up_vector = Vector3.Up;
            }

            base.UpdateInternals(a_game_time);
        }

        private void UpdatePositions()
        {
            if (Target != null)
            {
                Matrix cameraMatrix = Matrix.CreateTranslation(CameraOffset);
                cameraMatrix *= Target.World;
                // The offset is in model space. With no rotation, an offset of (0, 6, 15) on a
                // model at (10, 0, 0) puts the camera at (10, 6, 15).
                m_desired_position = cameraMatrix.Translation;
            }
            else
            {
                Matrix cameraMatrix = Matrix.CreateTranslation(m_target_position);
                // With no model, the offset is added to the target point, with no rotation.
                m_desired_position = Vector3.Transform(CameraOffset, cameraMatrix);
            }
        }

        public override float Yaw
        {
            get
            {
                return (float)(Math.Acos(Vector3.Dot(m_view_matrix.Forward, Vector3.Forward)));
            }
            set
            {
                base.Yaw = value;
            }
        }

        private Vector3 m_old_position = new Vector3(0, 0, 0);
    }
}
