using Microsoft.Xna.Framework;

namespace AvatarRun
{
    /// <summary>
    /// An avatar clip read by AvatarAnimationReader: for each of the 71 avatar bones a frame
    /// holds a translation and a rotation per animation frame. The controller sets which clip it
    /// is and its playback rate.
    /// </summary>
    public class AvatarAnimationEx
    {
        #region SFrame class
        /// <summary>
        /// One bone's track: translation[i] and rotation[i] for frame i.
        /// </summary>
        public class SFrame
        {
            public Vector3[] translation;
            public Quaternion[] rotation;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Which clip this is.
        /// </summary>
        public AvatarAnims type = AvatarAnims.None;

        /// <summary>
        /// Playback rate; setRunSpeed changes it for the run clip.
        /// </summary>
        public float FramesPerSecond = 30.0f;

        SFrame[] m_frames;
        int m_duration;
        #endregion

        #region Constructor
        public AvatarAnimationEx(SFrame[] a_frames, int a_duration)
        {
            m_frames = a_frames;
            m_duration = a_duration;
        }

        /// <summary>
        /// A copy sharing a_source's frames, with a rate and kind of its own.
        /// </summary>
        public AvatarAnimationEx(AvatarAnimationEx a_source)
            : this(a_source.m_frames, a_source.m_duration)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Number of frames.
        /// </summary>
        public int Duration
        {
            get { return m_duration; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The local transform of a_bone at a_frame; identity where the clip holds no data.
        /// </summary>
        public void GetBone(int a_bone, int a_frame, out Vector3 a_translation, out Quaternion a_rotation)
        {
            SFrame l_frame = m_frames[a_bone];
            if (l_frame == null || m_duration <= 0)
            {
                a_translation = Vector3.Zero;
                a_rotation = Quaternion.Identity;
                return;
            }
            a_translation = l_frame.translation[a_frame];
            a_rotation = l_frame.rotation[a_frame];
        }
        #endregion
    }
}
