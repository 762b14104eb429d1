/*
 * Keeps a set of bounding spheres pinned to an avatar's bones so hits can be tested with cheap
 * sphere checks. Initialize stores the avatar and fixes each sphere's radius with its center at
 * the origin. Update then runs per frame: it moves each center to a local offset transformed by
 * its bone's world matrix and rebuilds one global sphere that encloses most of them. Right-side
 * spheres reuse the left-side offsets and radii, except the right fist, which has its own X offset
 * mirroring the left fist's. Because this is a struct, it must be updated through the stored
 * field, since calling Update on a copy leaves the original unchanged.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio.EvGameEntity.EvAvatar;
using System.Diagnostics;

#endregion

namespace AvatarKungFu.Games.GameObjects
{
    /// <summary>
    /// Collision skin made of bone spheres => sphere tests are faster !
    /// </summary>
    public struct AvatarCollisionSkin
    {
        /// <summary>
        /// Offsets are in each bone's local space and are moved by the bone's full world matrix.
        /// For example, the head sphere sits 0.15 along the head bone's local Y axis.
        /// </summary>
        private static readonly Vector3 HEAD_OFFSET = new Vector3(0.0f, 0.15f, 0.0f);
        private static readonly Vector3 BACK_UPPER_OFFSET = new Vector3(0.0f, 0.1f, 0.0f);
        private static readonly Vector3 BACK_LOWER_OFFSET = new Vector3(0.0f, -0.05f, 0.0f);
        private static readonly Vector3 ELBOW_LEFT_OFFSET = new Vector3(0.0f, 0.0f, 0.0f);
        private static readonly Vector3 FIST_LEFT_OFFSET = new Vector3(-0.05f, 0.075f, 0.025f);
        private static readonly Vector3 FIST_RIGHT_OFFSET = new Vector3(0.05f, 0.075f, 0.025f);
        private static readonly Vector3 HIP_LEFT_OFFSET = new Vector3(0.0f, -0.15f, 0.0f);
        private static readonly Vector3 KNEE_LEFT_OFFSET = new Vector3(0.0f, -0.05f, 0.0f);
        private static readonly Vector3 ANKLE_LEFT_OFFSET = new Vector3(0.0f, 0.0f, 0.025f);
        /// <summary>
        /// Radii are set once in Initialize and Update only moves centers, so the bone matrices
        /// never scale them.
        /// </summary>
        private const float HEAD_RADIUS = 0.21f;
        private const float BACK_UPPER_RADIUS = 0.135f;
        private const float BACK_LOWER_RADIUS = 0.150f;
        private const float ELBOW_LEFT_RADIUS = 0.070f;
        private const float HIP_LEFT_RADIUS = 0.100f;
        private const float KNEE_LEFT_RADIUS = 0.100f;
        public const float ANKLE_LEFT_RADIUS = 0.130f;
        public const float FIST_LEFT_RADIUS = 0.075f;
        public const float BAT_RADIUS = 0.05f;

        /// <summary>
        /// Must be set by Initialize before Update, which reads every bone matrix from it; if it is
        /// left null, Update throws a NullReferenceException.
        /// </summary>
        public EvAvatar m_avatar;
        public BoundingSphere m_ankle_left;
        public BoundingSphere m_ankle_right;
        public BoundingSphere m_back_lower_sphere;
        public BoundingSphere m_back_upper_sphere;
        public BoundingSphere m_elbow_left;
        public BoundingSphere m_elbow_right;
        public BoundingSphere m_fist_left;
        public BoundingSphere m_fist_right;
        /// <summary>
        /// Coarse sphere rebuilt in each Update from the body spheres; it has a zero center and
        /// radius until the first Update.
        /// </summary>
        public BoundingSphere m_global_sphere;
        public BoundingSphere m_head_sphere;
        public BoundingSphere m_hip_left;
        public BoundingSphere m_hip_right;
        public BoundingSphere m_knee_left;
        public BoundingSphere m_knee_right;

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds where DEBUG is not
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugDraw(GameTime a_game_time)
        {
        }

        public void Initialize(EvAvatar a_avatar)
        {
            m_avatar = a_avatar;
            // Centers start at the origin and only take bone positions after the first Update.
            m_head_sphere = new BoundingSphere(Vector3.Zero, HEAD_RADIUS);
            m_back_upper_sphere = new BoundingSphere(Vector3.Zero, BACK_UPPER_RADIUS);
            m_back_lower_sphere = new BoundingSphere(Vector3.Zero, BACK_LOWER_RADIUS);
            m_elbow_left = new BoundingSphere(Vector3.Zero, ELBOW_LEFT_RADIUS);
            // Right-side spheres take the left-side radius constants, so both sides are sized
            // alike.
            m_elbow_right = new BoundingSphere(Vector3.Zero, ELBOW_LEFT_RADIUS);
            m_fist_left = new BoundingSphere(Vector3.Zero, FIST_LEFT_RADIUS);
            m_fist_right = new BoundingSphere(Vector3.Zero, FIST_LEFT_RADIUS);
            m_hip_left = new BoundingSphere(Vector3.Zero, HIP_LEFT_RADIUS);
            m_hip_right = new BoundingSphere(Vector3.Zero, HIP_LEFT_RADIUS);
            m_knee_left = new BoundingSphere(Vector3.Zero, KNEE_LEFT_RADIUS);
            m_knee_right = new BoundingSphere(Vector3.Zero, KNEE_LEFT_RADIUS);
            m_ankle_left = new BoundingSphere(Vector3.Zero, ANKLE_LEFT_RADIUS);
            m_ankle_right = new BoundingSphere(Vector3.Zero, ANKLE_LEFT_RADIUS);
            m_global_sphere = new BoundingSphere();
        }

        public void Update(GameTime a_game_time)
        {
            // Head
            Matrix l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.Head);
            // Vector3.Transform applies the bone's rotation, scale and translation to the offset,
            // so the sphere follows the bone as the animation plays.
            m_head_sphere.Center = Vector3.Transform(HEAD_OFFSET, l_bone_matrix);

            // Back lower
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.BackLower);
            m_back_lower_sphere.Center = Vector3.Transform(BACK_LOWER_OFFSET, l_bone_matrix);

            // Back upper
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.BackUpper);
            m_back_upper_sphere.Center = Vector3.Transform(BACK_UPPER_OFFSET, l_bone_matrix);

            // Elbow left
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.ElbowLeft);
            m_elbow_left.Center = Vector3.Transform(ELBOW_LEFT_OFFSET, l_bone_matrix);

            // Elbow right
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.ElbowRight);
            m_elbow_right.Center = Vector3.Transform(ELBOW_LEFT_OFFSET, l_bone_matrix);

            // Fist left
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.SpecialLeft);
            // The fists hang off SpecialLeft and SpecialRight, with mirrored X offsets of -0.05
            // and +0.05.
            m_fist_left.Center = Vector3.Transform(FIST_LEFT_OFFSET, l_bone_matrix);

            // Fist right
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.SpecialRight);
            m_fist_right.Center = Vector3.Transform(FIST_RIGHT_OFFSET, l_bone_matrix);

            // Hip left
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.HipLeft);
            m_hip_left.Center = Vector3.Transform(HIP_LEFT_OFFSET, l_bone_matrix);

            // Hip right
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.HipRight);
            m_hip_right.Center = Vector3.Transform(HIP_LEFT_OFFSET, l_bone_matrix);

            // Knee left
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.KneeLeft);
            m_knee_left.Center = Vector3.Transform(KNEE_LEFT_OFFSET, l_bone_matrix);

            // Knee right
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.KneeRight);
            m_knee_right.Center = Vector3.Transform(KNEE_LEFT_OFFSET, l_bone_matrix);

            // Calculate position of the left foot
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.AnkleLeft);
            m_ankle_left.Center = Vector3.Transform(ANKLE_LEFT_OFFSET, l_bone_matrix);

            // Calculate position of the right foot
            l_bone_matrix = m_avatar.GetBoneWorldMatrix(AvatarBone.AnkleRight);
            m_ankle_right.Center = Vector3.Transform(ANKLE_LEFT_OFFSET, l_bone_matrix);

            // Seeding with the head instead of the zero-sized default keeps the origin from being
            // pulled into the merged sphere.
            m_global_sphere = m_head_sphere;

            // Each CreateMerged grows the sphere to the smallest one holding both inputs. The
            // right elbow and both fists are never merged in, so they can extend beyond
            // m_global_sphere.
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_back_upper_sphere, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_back_lower_sphere, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_elbow_left, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_hip_left, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_hip_right, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_knee_left, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_knee_right, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_ankle_left, out m_global_sphere);
            BoundingSphere.CreateMerged(ref m_global_sphere, ref m_ankle_right, out m_global_sphere);

        }
    }
}
