// Stand-in for the avatar part of Microsoft.Xna.Framework.GamerServices (Xbox-only XNA namespace,
// not in MonoGame): see README. Renderers draw nothing and are loaded at once; preset animations
// hold the bind pose (identity bone transforms) over a fixed length.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Avatar body type (XNA values).
    /// </summary>
    public enum AvatarBodyType
    {
        Female = 0,
        Male = 1,
    }

    /// <summary>
    /// Avatar bones with XNA's documented values (71 bones, sorted by depth; unlisted values are
    /// bones without a name). HandLeft is not an XNA name: it stands for WristLeft.
    /// </summary>
    public enum AvatarBone
    {
        Root = 0, BackLower = 1, HipLeft = 2, HipRight = 3, BackUpper = 5, KneeLeft = 6, KneeRight = 8,
        AnkleLeft = 11, CollarLeft = 12, Neck = 14, AnkleRight = 15, CollarRight = 16, Head = 19,
        ShoulderLeft = 20, ToeLeft = 21, ShoulderRight = 22, ToeRight = 23, ElbowLeft = 25, ElbowRight = 28,
        WristLeft = 33, WristRight = 36,
        FingerIndexLeft = 37, FingerMiddleLeft = 38, FingerRingLeft = 39, FingerSmallLeft = 40,
        PropLeft = 41, SpecialLeft = 42, FingerThumbLeft = 43,
        FingerIndexRight = 44, FingerMiddleRight = 45, FingerRingRight = 46, FingerSmallRight = 47,
        PropRight = 48, SpecialRight = 49, FingerThumbRight = 50,
        FingerIndex2Left = 51, FingerMiddle2Left = 52, FingerRing2Left = 53, FingerSmall2Left = 54, FingerThumb2Left = 55,
        FingerIndex2Right = 56, FingerMiddle2Right = 57, FingerRing2Right = 58, FingerSmall2Right = 59, FingerThumb2Right = 60,
        FingerIndex3Left = 61, FingerMiddle3Left = 62, FingerRing3Left = 63, FingerSmall3Left = 64, FingerThumb3Left = 65,
        FingerIndex3Right = 66, FingerMiddle3Right = 67, FingerRing3Right = 68, FingerSmall3Right = 69, FingerThumb3Right = 70,
        HandLeft = WristLeft,
    }

    /// <summary>
    /// Built-in animations (XNA values of the members the code names).
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Stand0 = 0, Stand1 = 1, Stand2 = 2, Stand3 = 3, Stand4 = 4, Stand5 = 5, Stand6 = 6, Stand7 = 7,
        Clap = 8, Wave = 9, Celebrate = 10,
        FemaleIdleCheckNails = 11, FemaleAngry = 15, FemaleConfused = 16, FemaleLaugh = 17, FemaleCry = 18,
        FemaleShocked = 19, FemaleYawn = 20,
        MaleIdleLookAround = 21, MaleIdleShiftWeight = 23, MaleIdleCheckHand = 24, MaleAngry = 25,
        MaleConfused = 26, MaleLaugh = 27, MaleCry = 28, MaleSurprised = 29, MaleYawn = 30,
    }

    /// <summary>
    /// A facial expression; the code only makes neutral ones.
    /// </summary>
    public struct AvatarExpression
    {
    }

    /// <summary>
    /// An avatar's look. Every description has the same height.
    /// </summary>
    public class AvatarDescription
    {
        #region Fields
        private const int DESCRIPTION_SIZE = 1021;
        private static readonly Random s_random = new Random();
        private byte[] m_description;
        #endregion

        #region Construction
        /// <summary>
        /// A description from its bytes; the body type is the low bit of the first byte.
        /// </summary>
        public AvatarDescription(byte[] a_description)
        {
            m_description = a_description;
        }

        public static AvatarDescription CreateRandom()
        {
            lock (s_random)
            {
                return Create((AvatarBodyType)s_random.Next(2), s_random);
            }
        }

        public static AvatarDescription CreateRandom(AvatarBodyType a_body_type)
        {
            lock (s_random)
            {
                return Create(a_body_type, s_random);
            }
        }

        /// <summary>
        /// Random bytes, the first one holding the body type.
        /// </summary>
        internal static AvatarDescription Create(AvatarBodyType a_body_type, Random a_random)
        {
            byte[] l_bytes = new byte[DESCRIPTION_SIZE];
            a_random.NextBytes(l_bytes);
            l_bytes[0] = (byte)a_body_type;
            return new AvatarDescription(l_bytes);
        }
        #endregion

        #region Members
        public byte[] Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// True when the description holds bytes.
        /// </summary>
        public bool IsValid
        {
            get { return m_description != null && m_description.Length > 0; }
        }

        public AvatarBodyType BodyType
        {
            get { return IsValid ? (AvatarBodyType)(m_description[0] & 1) : AvatarBodyType.Female; }
        }

        /// <summary>
        /// Height in metres: the engine's middle avatar height for every description.
        /// </summary>
        public float Height
        {
            get { return 1.4989531f; }
        }
        #endregion
    }

    /// <summary>
    /// Draws an avatar: here nothing is drawn, and the avatar is loaded at once.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        #region Fields
        /// <summary>
        /// Number of bones of the avatar skeleton.
        /// </summary>
        public const int BoneCount = 71;

        /// <summary>
        /// Parent of each bone (parents come before children), by AvatarBone value.
        /// </summary>
        private static readonly int[] s_parent_bones =
        {
            -1, 0, 1, 1, 1, 1, 2, 2, 3, 3,                  // 0-9: root, lower back, hips, upper back, knees
            5, 6, 10, 10, 10, 8, 10, 10, 10, 14,            // 10-19: chest, ankles, collars, neck, head
            12, 11, 16, 15, 14, 20, 20, 19, 22, 22,         // 20-29: shoulders, toes, elbows
            19, 19, 19, 25, 25, 28, 28,                     // 30-36: wrists
            33, 33, 33, 33, 33, 33, 33,                     // 37-43: left fingers, prop, special, thumb
            36, 36, 36, 36, 36, 36, 36,                     // 44-50: right fingers, prop, special, thumb
            37, 38, 39, 40, 43, 44, 45, 46, 47, 50,         // 51-60: second joints
            51, 52, 53, 54, 55, 56, 57, 58, 59, 60,         // 61-70: third joints
        };

        private static readonly ReadOnlyCollection<Matrix> s_bind_pose = BuildBindPose();
        private static readonly ReadOnlyCollection<int> s_parent_bones_collection = new ReadOnlyCollection<int>(s_parent_bones);

        private Matrix m_world = Matrix.Identity;
        private Matrix m_view = Matrix.Identity;
        private Matrix m_projection = Matrix.Identity;
        private Vector3 m_ambient_light_color = new Vector3(0.4f, 0.4f, 0.4f);
        private Vector3 m_light_color = new Vector3(0.6f, 0.6f, 0.6f);
        private Vector3 m_light_direction = Vector3.Down;
        private bool m_is_disposed;
        #endregion

        #region Construction
        public AvatarRenderer(AvatarDescription a_description) : this(a_description, true)
        {
        }

        public AvatarRenderer(AvatarDescription a_description, bool a_use_load_effect)
        {
        }

        /// <summary>
        /// A standing figure of about 1.5 m, facing +Z, arms down: each bone's offset from its parent.
        /// </summary>
        private static ReadOnlyCollection<Matrix> BuildBindPose()
        {
            Vector3[] l_offsets = new Vector3[BoneCount];
            l_offsets[(int)AvatarBone.BackLower] = new Vector3(0, 0.80f, 0);
            l_offsets[(int)AvatarBone.HipLeft] = new Vector3(0.09f, -0.05f, 0);
            l_offsets[(int)AvatarBone.HipRight] = new Vector3(-0.09f, -0.05f, 0);
            l_offsets[(int)AvatarBone.BackUpper] = new Vector3(0, 0.15f, 0);
            l_offsets[(int)AvatarBone.KneeLeft] = new Vector3(0, -0.36f, 0);
            l_offsets[(int)AvatarBone.KneeRight] = new Vector3(0, -0.36f, 0);
            l_offsets[10] = new Vector3(0, 0.15f, 0);
            l_offsets[(int)AvatarBone.AnkleLeft] = new Vector3(0, -0.33f, 0);
            l_offsets[(int)AvatarBone.AnkleRight] = new Vector3(0, -0.33f, 0);
            l_offsets[(int)AvatarBone.CollarLeft] = new Vector3(0.03f, 0.10f, 0);
            l_offsets[(int)AvatarBone.CollarRight] = new Vector3(-0.03f, 0.10f, 0);
            l_offsets[(int)AvatarBone.Neck] = new Vector3(0, 0.13f, 0);
            l_offsets[(int)AvatarBone.Head] = new Vector3(0, 0.08f, 0);
            l_offsets[(int)AvatarBone.ShoulderLeft] = new Vector3(0.14f, 0, 0);
            l_offsets[(int)AvatarBone.ShoulderRight] = new Vector3(-0.14f, 0, 0);
            l_offsets[(int)AvatarBone.ToeLeft] = new Vector3(0, -0.06f, 0.10f);
            l_offsets[(int)AvatarBone.ToeRight] = new Vector3(0, -0.06f, 0.10f);
            l_offsets[(int)AvatarBone.ElbowLeft] = new Vector3(0, -0.26f, 0);
            l_offsets[(int)AvatarBone.ElbowRight] = new Vector3(0, -0.26f, 0);
            l_offsets[(int)AvatarBone.WristLeft] = new Vector3(0, -0.24f, 0);
            l_offsets[(int)AvatarBone.WristRight] = new Vector3(0, -0.24f, 0);
            // Hand bones, the same for both hands: index, middle, ring, small, prop, special, thumb.
            Vector3[] l_hand =
            {
                new Vector3(0, -0.08f, 0.02f), new Vector3(0, -0.08f, 0), new Vector3(0, -0.08f, -0.02f),
                new Vector3(0, -0.07f, -0.035f), new Vector3(0, -0.12f, 0), new Vector3(0, -0.06f, 0),
                new Vector3(0, -0.04f, 0.04f),
            };
            for (int i = 0; i < l_hand.Length; i++)
            {
                l_offsets[(int)AvatarBone.FingerIndexLeft + i] = l_hand[i];
                l_offsets[(int)AvatarBone.FingerIndexRight + i] = l_hand[i];
            }
            for (int i = (int)AvatarBone.FingerIndex2Left; i < BoneCount; i++)
            {
                l_offsets[i] = new Vector3(0, -0.025f, 0);
            }

            Matrix[] l_bind_pose = new Matrix[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                l_bind_pose[i] = Matrix.CreateTranslation(l_offsets[i]);
            }
            return new ReadOnlyCollection<Matrix>(l_bind_pose);
        }
        #endregion

        #region Members
        /// <summary>
        /// Always true: there is nothing to load.
        /// </summary>
        public bool IsLoaded
        {
            get { return true; }
        }

        public bool IsDisposed
        {
            get { return m_is_disposed; }
        }

        /// <summary>
        /// Each bone's transform relative to its parent in the rest pose.
        /// </summary>
        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return s_bind_pose; }
        }

        public ReadOnlyCollection<int> ParentBones
        {
            get { return s_parent_bones_collection; }
        }

        public Matrix World
        {
            get { return m_world; }
            set { m_world = value; }
        }

        public Matrix View
        {
            get { return m_view; }
            set { m_view = value; }
        }

        public Matrix Projection
        {
            get { return m_projection; }
            set { m_projection = value; }
        }

        public Vector3 AmbientLightColor
        {
            get { return m_ambient_light_color; }
            set { m_ambient_light_color = value; }
        }

        public Vector3 LightColor
        {
            get { return m_light_color; }
            set { m_light_color = value; }
        }

        public Vector3 LightDirection
        {
            get { return m_light_direction; }
            set { m_light_direction = value; }
        }

        /// <summary>
        /// Draws nothing.
        /// </summary>
        public void Draw(IList<Matrix> a_bones, AvatarExpression a_expression)
        {
        }

        public void Dispose()
        {
            m_is_disposed = true;
        }
        #endregion
    }

    /// <summary>
    /// A built-in animation: every bone stays in the bind pose (identity transforms) over a fixed
    /// length of 5 seconds.
    /// </summary>
    public class AvatarAnimation : IDisposable
    {
        #region Fields
        private static readonly TimeSpan s_length = TimeSpan.FromSeconds(5);
        private static readonly ReadOnlyCollection<Matrix> s_identity_bones = BuildIdentityBones();
        private TimeSpan m_current_position = TimeSpan.Zero;
        #endregion

        #region Construction
        /// <summary>
        /// Every preset is the same still pose.
        /// </summary>
        public AvatarAnimation(AvatarAnimationPreset a_preset)
        {
        }

        private static ReadOnlyCollection<Matrix> BuildIdentityBones()
        {
            Matrix[] l_bones = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < l_bones.Length; i++)
            {
                l_bones[i] = Matrix.Identity;
            }
            return new ReadOnlyCollection<Matrix>(l_bones);
        }
        #endregion

        #region Members
        /// <summary>
        /// 71 identity transforms, relative to the bind pose.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return s_identity_bones; }
        }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        public TimeSpan CurrentPosition
        {
            get { return m_current_position; }
        }

        public TimeSpan Length
        {
            get { return s_length; }
        }

        /// <summary>
        /// Moves the position by the elapsed time (which may be negative); wraps when looping,
        /// else stops at either end.
        /// </summary>
        public void Update(TimeSpan a_elapsed, bool a_loop)
        {
            long l_ticks = m_current_position.Ticks + a_elapsed.Ticks;
            if (a_loop)
            {
                l_ticks %= s_length.Ticks;
                if (l_ticks < 0)
                {
                    l_ticks += s_length.Ticks;
                }
            }
            else
            {
                l_ticks = Math.Max(0, Math.Min(l_ticks, s_length.Ticks));
            }
            m_current_position = new TimeSpan(l_ticks);
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
