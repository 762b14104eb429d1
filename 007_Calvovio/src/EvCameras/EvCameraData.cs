/*
 * Holds a snapshot of a camera's position, target position, yaw, pitch, distance to target and
 * input flag, which EvCameraManager.SetNextCameraState copies into a chosen camera before
 * switching to it. Everything but the target model is fixed at construction. The model is set
 * afterwards through Model and stays null until then.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Calvovio.EvGraphics;

namespace Calvovio.EvCameras
{
    // debug class to save the the state of camera so that it can be loaded from a file
    // and set the camera in the configuration that we want.

    public class EvCameraData
    {
        private Vector3 m_position;
        private Vector3 m_target_position;
        private float m_camera_yaw;
        private float m_camera_pitch;
        private bool m_update_input;
        private float m_distance_to_target;
        /// <summary>
        /// Only the lock, chase and FPS cases read this when the snapshot is applied, and it is not
        /// a constructor argument.
        /// </summary>
        private EvModel m_target_model;


        public Vector3 Position
        {
            get { return (m_position); }
        }

        public Vector3 TargetPosition
        {
            get { return (m_target_position); }
        }

        public float Yaw
        {
            get { return (m_camera_yaw); }
        }

        public float Pitch
        {
            get { return (m_camera_pitch); }
        }

        public float DistanceToTarget
        {
            get { return (m_distance_to_target); }
        }

        public bool InputUpdate
        {
            get { return (m_update_input); }
        }

        public EvModel Model
        {
            get { return (m_target_model); }
            set { m_target_model = value; }
        }



        /// <summary>
        /// Note the argument order: distance comes before the input flag, unlike the field order.
        /// </summary>
        public EvCameraData(Vector3 a_position, Vector3 a_target_position, float a_camera_yaw, float a_camera_pitch, float a_distance_to_target, bool an_update_input_flag)
        {
            m_position = a_position;
            m_target_position = a_target_position;
            m_camera_yaw = a_camera_yaw;
            m_camera_pitch = a_camera_pitch;
            m_update_input = an_update_input_flag;
            m_distance_to_target = a_distance_to_target;
        }
    }
}
