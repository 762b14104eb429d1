/*
 * Owns one camera per base camera kind plus a separate debug free camera. It forwards nearly every
 * property, the per-frame update and shake requests to whichever camera m_current_camera_index
 * selects. Initialize builds the list; until it has run the list is empty, and any accessor that
 * indexes it throws. SetNextCameraState switches the current index, optionally after copying an
 * EvCameraData snapshot into the target camera, then begins and updates the new camera at once.
 * The debug camera never becomes current; it only supplies Projection when the Camera.Debug option
 * is on, and DebugView.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calvovio.EvDebug;
using System.Collections.Generic;
using System.Diagnostics;
using Calvovio.EvGraphics;
using Calvovio.EvGameEntity.EvAvatar;


namespace Calvovio.EvCameras
{
    public class EvCameraManager : DrawableGameComponent
    {
        public enum CameraType
        {
            /// <summary>
            /// Values 0 to 5 double as indices into m_camera_list, so Initialize must add the
            /// cameras in exactly this order. Every alias below maps to 1 or 5, so for example
            /// GetCamera(CameraType.PODIUM) returns the offset-on-model camera at index 5.
            /// </summary>
            FREE_CAMERA = 0,
            LOCK_CAMERA = 1,
            CAMERA_MODE_CHASE,
            CAMERA_MODE_FPS,
            CAMERA_ORTHO,
            CAMERA_OFFSET_ON_MODEL_0,

            // Names the games use. The cameras they set up with a target, a target position, a
            // target shift and a camera offset are the offset-on-model camera; the orbit is the
            // lock camera (yaw, pitch and distance around its target).
            FLY = CAMERA_OFFSET_ON_MODEL_0,
            RUN_CLOSE_CAMERA = CAMERA_OFFSET_ON_MODEL_0,
            LONG_JUMP_CAM = CAMERA_OFFSET_ON_MODEL_0,
            STOP_LOOK_AT = CAMERA_OFFSET_ON_MODEL_0,
            CAMERA_LOOK_AT = CAMERA_OFFSET_ON_MODEL_0,
            STATIC_CAMERA = CAMERA_OFFSET_ON_MODEL_0,
            PODIUM = CAMERA_OFFSET_ON_MODEL_0,
            LIFT_OFF = CAMERA_OFFSET_ON_MODEL_0,
            FACE = CAMERA_OFFSET_ON_MODEL_0,
            FOCUS = CAMERA_OFFSET_ON_MODEL_0,
            FreeFocus = CAMERA_OFFSET_ON_MODEL_0,
            DEFAULT = CAMERA_OFFSET_ON_MODEL_0,
            AVATAR_NEW_POSITION = CAMERA_OFFSET_ON_MODEL_0,
            CAMERA_AVATAR = CAMERA_OFFSET_ON_MODEL_0,
            HUD_PhotoShootYawPitch = CAMERA_OFFSET_ON_MODEL_0,
            CAMERA_ORBIT = LOCK_CAMERA,
        }

        private const float DEFAULT_CAM_DIST_TO_TARGET = 1000.0f;
        /// <summary>
        /// Field of view in degrees; Initialize converts it, so 60 becomes about 1.047 radians.
        /// </summary>
        private const float DEFAULT_POV = 60.0f;

        /// <summary>
        /// Kept outside m_camera_list so no CameraType selects it; UpdateResolution reinitializes
        /// it along with the listed cameras.
        /// </summary>
        private EvFreeCamera m_camera_debug;

        private PlayerIndex m_current_player_index = EvEngine.DefaultPlayerIndex;
        /// <summary>
        /// Index into m_camera_list; it starts at 0, the free camera, until SetNextCameraState
        /// changes it.
        /// </summary>
        private int m_current_camera_index;

        /// <summary>
        /// Passed to the current camera's UpdateCameraShake on every Update.
        /// </summary>
        public bool m_vibrations_on = false;
        public bool m_axis_inverted = false;
        /// <summary>
        /// Used when Initialize builds the cameras and replaced by UpdateResolution; the
        /// AspectRatio property reads the current camera instead of this field.
        /// </summary>
        private float m_aspect_ratio;

        private List<EvBaseCamera> m_camera_list = new List<EvBaseCamera>();



        /// <summary>
        /// The aspect ratio is only stored here; the cameras are created in Initialize.
        /// </summary>
        public EvCameraManager(EvEngine an_engine, float a_aspect_ratio)
            : base(an_engine.Game)
        {
            m_aspect_ratio = a_aspect_ratio;
        }

        public void AddCamera(EvBaseCamera a_camera)
        {
            m_camera_list.Add(a_camera);
        }

        protected override void Dispose(bool disposing)
        {
            if (m_camera_list != null)
                m_camera_list.Clear();
        }

        /// <summary>
        /// After Initialize the list holds six cameras, so valid indices are 0 to 5; any other
        /// index throws from the list.
        /// </summary>
        public EvBaseCamera GetCamera(int index)
        {
            return m_camera_list[index];
        }
        /// <summary>
        /// The enum value is cast directly, so every alias resolves to its base camera's slot.
        /// </summary>
        public EvBaseCamera GetCamera(CameraType index)
        {
            // by contract, index is cast to int

            return m_camera_list[(int)index];
        }

        /// <summary>
        /// Clearing first lets Initialize run again without duplicating cameras, and keeps the list
        /// order equal to the CameraType values 0 to 5.
        /// </summary>
        public override void Initialize()
        {
            // istanciate camera
            m_camera_list.Clear();

            // Set the camera to a default value.
            float field_of_view = MathHelper.ToRadians(DEFAULT_POV);
            // This is the constructor's value, or the last one passed to UpdateResolution.
            float aspect_ratio = m_aspect_ratio;
            float near_clip_plane = 0.1f;
            // These clip planes apply to every camera until UpdateResolution replaces them.
            float far_clip_plane = 100.0f;


            EvFreeCamera free_camera = new EvFreeCamera();
            free_camera.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            AddCamera(free_camera);

            EvLockCamera lock_camera = new EvLockCamera();
            lock_camera.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            // The lock camera and the debug camera start with input updates on; the others keep
            // whatever their own class sets.
            lock_camera.UpdateInput = true;
            AddCamera(lock_camera);


            EvChaseCamera chase_camera = new EvChaseCamera();
            chase_camera.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            AddCamera(chase_camera);

            EvFPSCamera fps_camera = new EvFPSCamera();
            fps_camera.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            AddCamera(fps_camera);

            EvOrthographicCamera ortho_camera = new EvOrthographicCamera();
            ortho_camera.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            AddCamera(ortho_camera);

            EvOffsetOnModelCamera offset_on_model_0_camera = new EvOffsetOnModelCamera();
            offset_on_model_0_camera.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            AddCamera(offset_on_model_0_camera);


            // debug camera
            m_camera_debug = new EvFreeCamera();
            m_camera_debug.Initialize(field_of_view, aspect_ratio, near_clip_plane, far_clip_plane, this);
            m_camera_debug.UpdateInput = true;

            base.Initialize(); // always at the end because update is virtual;
        }


        public float AspectRatio
        {
            get { return (m_camera_list[m_current_camera_index].AspectRatio); }
        }

        public EvAvatar AvatarTarget
        {
            get { return (m_camera_list[m_current_camera_index].AvatarTarget); }
            // Assigning an avatar clears FixedPosition, undoing the pinning that applying snapshot
            // data to the offset-on-model camera sets.
            set { m_camera_list[m_current_camera_index].AvatarTarget = value; m_camera_list[m_current_camera_index].FixedPosition = false; }
        }

        public Vector3 Forward
        {
            get { return (m_camera_list[m_current_camera_index].Forward); }
        }

        public BoundingFrustum Frustrum
        {
            get { return (m_camera_list[m_current_camera_index].Frustrum); }
        }

        public Matrix InverseView
        {
            get { return (m_camera_list[m_current_camera_index].InverseView); }
        }

        public float Pitch
        {
            get { return (m_camera_list[m_current_camera_index].Pitch); }
            set { m_camera_list[m_current_camera_index].Pitch = value; }
        }

        public PlayerIndex CurrentPlayerIndex
        {
            get { return m_current_player_index; }
            set { m_current_player_index = value; }
        }

        public Vector3 Position
        {
            get { return (m_camera_list[m_current_camera_index].Position); }
            set
            {
                // The camera is then updated at once with a fresh GameTime, whose elapsed time is
                // zero. It uses the default player index rather than m_current_player_index.
                m_camera_list[m_current_camera_index].Position = value;
                // Update parameters that managed by Update().
                m_camera_list[m_current_camera_index].Update(new GameTime(), EvEngine.DefaultPlayerIndex);
            }
        }

        public Vector3 CameraOffset
        {
            get { return (m_camera_list[m_current_camera_index].CameraOffset); }
            // Like AvatarTarget, setting an offset clears FixedPosition, so a camera pinned by
            // SetNextCameraState with snapshot data stops being pinned.
            set { m_camera_list[m_current_camera_index].CameraOffset = value; m_camera_list[m_current_camera_index].FixedPosition = false; }
        }

        public float Stiffness
        {
            // Write-only, and it goes to the current camera only, so a later camera switch does
            // not carry it over.
            set
            {
                m_camera_list[m_current_camera_index].Stiffness = value;
            }

        }

        public void SmoothMove(Vector3 a_position)
        {
            m_camera_list[m_current_camera_index].SmoothMove(a_position);
        }

        public Vector3 TargetShift
        {
            get { return (m_camera_list[m_current_camera_index].TargetShift); }
            set { m_camera_list[m_current_camera_index].TargetShift = value; }
        }

        public Matrix Projection
        {
            get
            {
                // Only the projection follows the debug option; View still returns the current
                // camera's matrix, and the debug view is read separately through DebugView.
                if (EvDebugOptions.GetOption("Camera.Debug"))
                    return (m_camera_debug.ProjectionMatrix);
                else
                    return (m_camera_list[m_current_camera_index].ProjectionMatrix);
            }
        }

        public EvModel Target
        {
            get { return (m_camera_list[m_current_camera_index].Target); }
            set { m_camera_list[m_current_camera_index].Target = value; }
        }



        public override void Update(GameTime a_game_timer)
        {
            // Only the current camera is updated and shaken here; the other cameras are not
            // touched.
            m_camera_list[m_current_camera_index].Update(a_game_timer, m_current_player_index);
            m_camera_list[m_current_camera_index].UpdateCameraShake(a_game_timer, m_vibrations_on);
        }

        public void UpdateResolution(float a_field_of_view, float an_aspect_ratio, float a_near_clip_plane, float a_far_clip_plane)
        {
            // Every camera is reinitialized through its CameraType index, which relies on
            // Initialize having filled all six slots.
            m_aspect_ratio = an_aspect_ratio;

            EvBaseCamera camera = m_camera_list[(int)CameraType.FREE_CAMERA];
            camera.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);

            camera = m_camera_list[(int)CameraType.LOCK_CAMERA];
            camera.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);

            camera = m_camera_list[(int)CameraType.CAMERA_MODE_CHASE];
            camera.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);

            camera = m_camera_list[(int)CameraType.CAMERA_MODE_FPS];
            camera.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);

            camera = m_camera_list[(int)CameraType.CAMERA_ORTHO];
            camera.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);

            camera = m_camera_list[(int)CameraType.CAMERA_OFFSET_ON_MODEL_0];
            camera.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);

            m_camera_debug.Initialize(a_field_of_view, an_aspect_ratio, a_near_clip_plane, a_far_clip_plane, this);
        }

        // Set the next state. Next state is loaded with default values. Call UpdateInput() of the current state to update it
        // if needed.
        public void SetNextCameraState(CameraType a_camera_type, GameTime a_game_timer)
        {
            // Initialize must have run, since the index is used on the list right away. BeginState
            // comes first, so the new camera has been begun and then updated once with this
            // frame's time and the current player index before anything reads it.
            m_current_camera_index = (int)a_camera_type;
            m_camera_list[m_current_camera_index].BeginState();
            m_camera_list[m_current_camera_index].Update(a_game_timer, m_current_player_index);
        }

        // Set the next state. Set the next state. force Update of the input in the next state. Call UpdateInput() of the current state to update it
        // if needed.
        public void SetNextCameraState(CameraType a_camera_type, GameTime a_game_timer, bool an_update_input)
        {
            SetNextCameraState(a_camera_type, a_game_timer);
            // The flag is set after the switch's own BeginState and Update, so it takes effect
            // from the next Update call.
            m_camera_list[m_current_camera_index].UpdateInput = an_update_input;
        }


        // Set the next state. Set up the next state to a before set condition. force Update of the input in the next state. Call UpdateInput() of the current state to update it
        // if needed.
        public void SetNextCameraState(CameraType a_camera_type, GameTime a_game_timer, EvCameraData a_camera_data)
        {
            // The snapshot is written into the target camera before the switch, which then calls
            // BeginState and Update on it; the current index does not change until that final
            // call.
            EvBaseCamera camera = GetCamera((int)a_camera_type);
            camera.Position = a_camera_data.Position;
            camera.TargetPosition = a_camera_data.TargetPosition;
            camera.Pitch = a_camera_data.Pitch;
            camera.Yaw = a_camera_data.Yaw;
            camera.DistanceToTarget = a_camera_data.DistanceToTarget;

            camera.UpdateInput = a_camera_data.InputUpdate;

            // special set up depends on the type of camera.
            switch (a_camera_type)
            {
                case CameraType.FREE_CAMERA:
                    {
                        EvFreeCamera free_cam = (EvFreeCamera)camera;
                        break;
                    }

                case CameraType.LOCK_CAMERA:
                    {
                        // Lock, chase and FPS cameras take the snapshot's model as target; the
                        // orthographic camera has no case and gets only the common values above.
                        EvLockCamera free_cam = (EvLockCamera)camera;
                        free_cam.Target = a_camera_data.Model;
                        break;
                    }

                case CameraType.CAMERA_MODE_CHASE:
                    {
                        EvChaseCamera free_cam = (camera as EvChaseCamera);
                        free_cam.Target = a_camera_data.Model;
                        break;
                    }

                case CameraType.CAMERA_OFFSET_ON_MODEL_0:
                    {
                        // A camera given by its position and target stays where it is put
                        // (bowling follows the ball by moving it).
                        camera.AvatarTarget = null;
                        // The offset camera instead drops its avatar and is pinned; setting
                        // AvatarTarget or CameraOffset through the manager later unpins it.
                        camera.FixedPosition = true;
                        break;
                    }

                case CameraType.CAMERA_MODE_FPS:
                    {
                        EvFPSCamera free_cam = (camera as EvFPSCamera);
                        free_cam.Target = a_camera_data.Model;
                        break;
                    }
            }

            SetNextCameraState(a_camera_type, a_game_timer);

        }



        public void StartCameraShake(float a_total_duration, float an_amplitude,
                                        float a_pulsation, float a_deadening, byte a_shake_axis_combination)
        {
            // The shake is started on the current camera only, so a shake started before a camera
            // switch stays with the old camera, which Update then no longer shakes.
            m_camera_list[m_current_camera_index].StartCameraShake(a_total_duration, an_amplitude, a_pulsation, a_deadening, a_shake_axis_combination);
        }

        public Vector3 TargetPosition
        {
            get { return (m_camera_list[m_current_camera_index].TargetPosition); }
            set { m_camera_list[m_current_camera_index].TargetPosition = value; }
        }
        public Vector3 Up
        {
            get { return (m_camera_list[m_current_camera_index].Up); }
            set { m_camera_list[m_current_camera_index].Up = value; }
        }
        public bool UpdateInput
        {
            set
            {
                // Only the debug camera's input flag changes here; the listed cameras get theirs
                // through SetNextCameraState or snapshot data.
                m_camera_debug.UpdateInput = value;
            }
        }

        public Matrix View
        {
            get { return (m_camera_list[m_current_camera_index].ViewMatrix); }
            set { m_camera_list[m_current_camera_index].ViewMatrix = value; }
        }

        public Matrix DebugView
        {
            get { return (m_camera_debug.ViewMatrix); }
            set { m_camera_debug.ViewMatrix = value; }
        }

        public float Yaw
        {
            get
            {
                return (m_camera_list[m_current_camera_index].Yaw);
            }

            set { m_camera_list[m_current_camera_index].Yaw = value; }
        }

        #region debug
        internal void SetTopView()
        {
        }

        internal void SetRightView()
        {
        }

        internal void SetFrontView()
        {
        }
        #endregion
    }
}
