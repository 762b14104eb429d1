using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AvatarRun
{
    /// <summary>
    /// Plays a player's avatar clips (Run, Jump, FallDown, Freefall, Mugshot, Roll, loaded from
    /// Content/Animations/&lt;name&gt;) and blends from one to the next. Run, Freefall and Mugshot
    /// loop; the others hold their last frame, except Roll, which goes back to Run by itself.
    /// </summary>
    public class AvatarAnimationController
    {
        #region Constants
        /// <summary>
        /// Blend time, in milliseconds, from the end of a roll back into the run.
        /// </summary>
        const int RollToRunBlend = 125;

        /// <summary>
        /// Run clip frames per second for each unit of running speed.
        /// </summary>
        const float RunFramesPerSpeed = 4.0f;
        #endregion

        #region Fields
        /// <summary>
        /// Every clip, by kind.
        /// </summary>
        public Dictionary<AvatarAnims, AvatarAnimationEx> Animations = new Dictionary<AvatarAnims, AvatarAnimationEx>();

        /// <summary>
        /// The clip playing now.
        /// </summary>
        public AvatarAnimationEx CurrentAnimation;

        /// <summary>
        /// The clip being blended to, or null when no blend is running.
        /// </summary>
        public AvatarAnimationEx targetAnimation;

        Matrix[] m_boneTransforms = new Matrix[AvatarAnimationReader.BoneCount];
        float m_currentFrame;
        float m_targetFrame;
        float m_blendTime;
        float m_blendDuration;
        #endregion

        #region Constructor
        public AvatarAnimationController(ContentManager a_content, Player a_player, AvatarAnims a_initial)
        {
            foreach (AvatarAnims l_type in Enum.GetValues(typeof(AvatarAnims)))
            {
                if (l_type == AvatarAnims.None)
                {
                    continue;
                }
                // Each player gets its own copy, so the run speed of one runner does not change
                // another's.
                AvatarAnimationEx l_clip = a_content.Load<AvatarAnimationEx>("Animations/" + l_type);
                l_clip = new AvatarAnimationEx(l_clip);
                l_clip.type = l_type;
                Animations.Add(l_type, l_clip);
            }
            CurrentAnimation = Animations[a_initial];
            ComputeBones();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The 71 local bone transforms for AvatarRenderer.Draw.
        /// </summary>
        public IList<Matrix> BoneTransforms
        {
            get { return m_boneTransforms; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts a_clip from its first frame. With a_blendMilliseconds above 0 the pose blends from
        /// the current clip over that time; asking again for the clip already playing or being
        /// blended to changes nothing.
        /// </summary>
        public void Play(AvatarAnimationEx a_clip, int a_blendMilliseconds)
        {
            if (a_blendMilliseconds <= 0)
            {
                CurrentAnimation = a_clip;
                targetAnimation = null;
                m_currentFrame = 0;
                ComputeBones();
                return;
            }
            if (a_clip == targetAnimation || (targetAnimation == null && a_clip == CurrentAnimation))
            {
                return;
            }
            if (targetAnimation != null)
            {
                CurrentAnimation = targetAnimation;
                m_currentFrame = m_targetFrame;
            }
            targetAnimation = a_clip;
            m_targetFrame = 0;
            m_blendTime = 0;
            m_blendDuration = a_blendMilliseconds / 1000.0f;
        }

        /// <summary>
        /// Sets the run clip's rate from the running speed (a positive number).
        /// </summary>
        public void setRunSpeed(float a_speed)
        {
            Animations[AvatarAnims.Run].FramesPerSecond = a_speed * RunFramesPerSpeed;
        }

        /// <summary>
        /// Advances the clips and the blend, then rebuilds BoneTransforms.
        /// </summary>
        public void Update(TimeSpan a_elapsed)
        {
            float l_seconds = (float)a_elapsed.TotalSeconds;
            m_currentFrame = Advance(CurrentAnimation, m_currentFrame, l_seconds);
            if (targetAnimation != null)
            {
                m_targetFrame = Advance(targetAnimation, m_targetFrame, l_seconds);
                m_blendTime += l_seconds;
                if (m_blendTime >= m_blendDuration)
                {
                    CurrentAnimation = targetAnimation;
                    m_currentFrame = m_targetFrame;
                    targetAnimation = null;
                }
            }
            if (targetAnimation == null && CurrentAnimation.type == AvatarAnims.Roll && m_currentFrame >= CurrentAnimation.Duration - 1)
            {
                Play(Animations[AvatarAnims.Run], RollToRunBlend);
            }
            ComputeBones();
        }

        /// <summary>
        /// Moves a clip's frame position on; looping clips wrap, the others stop at the last frame.
        /// </summary>
        float Advance(AvatarAnimationEx a_clip, float a_frame, float a_seconds)
        {
            int l_duration = Math.Max(a_clip.Duration, 1);
            a_frame += a_seconds * a_clip.FramesPerSecond;
            if (a_clip.type == AvatarAnims.Run || a_clip.type == AvatarAnims.Freefall || a_clip.type == AvatarAnims.Mugshot)
            {
                return a_frame % l_duration;
            }
            return Math.Min(a_frame, l_duration - 1);
        }

        /// <summary>
        /// Builds each bone's matrix from the current frame, blended toward the target clip.
        /// </summary>
        void ComputeBones()
        {
            float l_weight = 0;
            if (targetAnimation != null && m_blendDuration > 0)
            {
                l_weight = Math.Min(m_blendTime / m_blendDuration, 1.0f);
            }
            for (int i = 0; i < m_boneTransforms.Length; i++)
            {
                Vector3 l_translation;
                Quaternion l_rotation;
                CurrentAnimation.GetBone(i, (int)m_currentFrame, out l_translation, out l_rotation);
                if (l_weight > 0)
                {
                    Vector3 l_targetTranslation;
                    Quaternion l_targetRotation;
                    targetAnimation.GetBone(i, (int)m_targetFrame, out l_targetTranslation, out l_targetRotation);
                    l_translation = Vector3.Lerp(l_translation, l_targetTranslation, l_weight);
                    l_rotation = Quaternion.Slerp(l_rotation, l_targetRotation, l_weight);
                }
                m_boneTransforms[i] = Matrix.CreateFromQuaternion(l_rotation) * Matrix.CreateTranslation(l_translation);
            }
        }
        #endregion
    }
}
