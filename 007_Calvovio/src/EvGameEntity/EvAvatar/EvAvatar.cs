/*
 * Places, animates and draws one avatar, either random, built from description bytes, loaded from
 * a content file, or taken from a signed-in gamer's profile, and lets an editor pick, move,
 * rotate, duplicate and delete it. Yaw, pitch and roll in radians plus a height-derived scale are
 * the source of the world matrix, which Update rebuilds each frame before pushing it and the
 * engine's lights to the renderer, advancing the animation player and refreshing bone matrices for
 * carried objects. Renderer, animation player and bone list exist only after LoadContent. Drawing
 * goes through Draw(GameTime, int) and DrawPlanarShadows, which project the posed avatar flat onto
 * a floor plane.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

using Calvovio.EvHelpers;
using Calvovio.EvGraphics;
using EvSharedStruct;
using System.IO;

namespace Calvovio.EvGameEntity.EvAvatar
{
    /// <summary>
    /// Used both as a game component updated each frame and as an editor item that can be selected,
    /// moved, rotated, duplicated and removed.
    /// </summary>
    public class EvAvatar : DrawableGameComponent, IEvEditable, IEvDrawableComponent
    {
        /// <summary>
        /// Target height every avatar is scaled to: the scale is this divided by the description's
        /// height, so a description of height 1.8 gets a scale of about 0.833 and is drawn about
        /// 1.499 tall.
        /// </summary>
        private const float MIDDLE_AVATAR_HEIGHT = 1.4989531f;

        /// <summary>
        /// Planar shadow states: stencil reset to 0 and only pixels still at 0 pass, each
        /// incrementing it, with depth testing and writing off; a small depth bias.
        /// </summary>
        private static readonly DepthStencilState s_shadow_depth_stencil_state = new DepthStencilState
        {
            StencilEnable = true,
            ReferenceStencil = 0,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Increment,
            DepthBufferEnable = false,
            DepthBufferWriteEnable = false,
        };
        /// <summary>
        /// Culls counter-clockwise faces, matching the flipped plane of the shadow pass, and pulls
        /// the shadow slightly toward the camera with a negative depth bias.
        /// </summary>
        private static readonly RasterizerState s_shadow_rasterizer_state = new RasterizerState
        {
            CullMode = CullMode.CullCounterClockwiseFace,
            DepthBias = -0.0001f,
        };

        /// <summary>
        /// Engine that creates and removes avatars and supplies lights, cameras and the view and
        /// projection matrices.
        /// </summary>
        private EvEngine m_engine;

        private AvatarDescription m_avatar_description;
        private EvTexture m_avatar_picture;

        /// <summary>
        /// Rebuilt whenever the description changes; null until LoadContent or a random or gamer
        /// avatar is chosen.
        /// </summary>
        private AvatarRenderer m_avatar_render;
        /// <summary>
        /// Model-space sphere centred on the origin whose radius is half the description's height;
        /// callers transform it by the world matrix before testing.
        /// </summary>
        private BoundingSphere m_bounding_sphere;

        /// <summary>
        /// Rotation in radians; Yaw, Pitch and Roll expose it in degrees and Rotate adds raw mouse
        /// movement to it.
        /// </summary>
        private float m_yaw;
        private float m_pitch;
        private float m_roll;
        
        /// <summary>
        /// Animation keys passed unchanged to every animation player this avatar creates, including
        /// the ones built for duplicates.
        /// </summary>
        private int[] m_animations_names_array;
        private EvAvatarAnimationPlayer m_animation_player;

        private string m_description_file_name;

        /// <summary>
        /// World matrix per bone, written by the animation player each Update and read by bone
        /// queries and carried objects; it holds 71 entries after LoadContent.
        /// </summary>
        private List<Matrix> m_bones_world_space;

        /// <summary>
        /// Height of the avatar above the floor, subtracted from its Y to place the shadow plane.
        /// </summary>
        private float m_offset_above_floor;

        /// <summary>
        /// When set, Update gives the renderer black ambient and directional light and a zero light
        /// direction instead of the engine's lights.
        /// </summary>
        private bool m_render_black = false;

        public BoundingSphere BoundingSphere
        {
            get { return m_bounding_sphere; }
        }

        /// <summary>
        /// Setting it keeps the matrix as given and extracts angles and an averaged scale, but the
        /// next UpdateWorldMatrix rebuilds it from those angles and a height-derived scale, so
        /// shear or uneven scale does not last.
        /// </summary>
        public Matrix World
        {
            get { return m_world; }
            set
            {
                m_world = value;
                Quaternion quat;
                Vector3 translation, scale;

                // Euler X, Y and Z map to pitch, yaw and roll, the same order
                // CreateFromYawPitchRoll rebuilds them in.
                m_world.Decompose(out scale, out quat, out translation);
                Vector3 euler = EvMathHelper.QuaternionToEuler(quat);

                m_yaw = euler.Y;
                m_pitch = euler.X;
                m_roll = euler.Z;

                // Averages the three axis scales, so (1, 1, 1.3) gives 1.1; this value holds only
                // until UpdateWorldMatrix recomputes it from the height.
                m_scale = (scale.X + scale.Y + scale.Z) / 3;
            }
        }

        /// <summary>
        /// Changes only the translation; rotation and scale are kept by UpdateWorldMatrix, which
        /// reads the translation back before rebuilding.
        /// </summary>
        public Vector3 Position
        {
            get { return m_world.Translation; }
            set 
            { 
                m_world.Translation = value;
            }
        }

        public int CurrentAnimationKeyFrame
        {
            get { return m_animation_player.CurrentKeyFrame; }
        }

        public TimeSpan CurrentAnimationLength
        {
            get { return m_animation_player.Length; }
        }

        public int CurrentAnimationKeysCount
        {
            get { return m_animation_player.CurrentAnimationKeysCount; }
        }

        public string CurrentAnimationName
        {
            get { return m_animation_player.Name; }
        }

        public float CurrentAnimationSpeedFactor
        {
            get { return m_animation_player.CurrentAnimationSpeedFactor; }
            set { m_animation_player.CurrentAnimationSpeedFactor = value; }
        }

        public TimeSpan CurrentAnimationTime
        {
            get { return m_animation_player.CurrentTime; }
        }

        public byte[] Description
        {
            get { return m_avatar_description.Description; }
        }

        /// <summary>
        /// Picks this avatar when the cursor ray hits its world-space bounding sphere, returning
        /// the hit distance along the ray; a miss returns null with a null distance.
        /// </summary>
        public IEvEditable SelectItem(Ray cursor_ray, out float? intersection_point)
        {
            // Transforming moves the sphere to the avatar's position and scales its radius, so a
            // height of 1.8 gives a world radius of about 0.9 × 0.833 ≈ 0.75.
            BoundingSphere temp = m_bounding_sphere.Transform(m_world);
            intersection_point = temp.Intersects(cursor_ray);
            if (intersection_point != null)
            {
                return this;
            }
            else
            {
                return null;
            }

        }

        public EvSharedEnum.EvEditorAxe SelectAxeOfSelectedItem(Ray cursor_ray, ref Matrix a_camera_matrix, float a_scale)
        {
            return EvMiscEditorHelpers.SelectAxeOfSelectedItem(cursor_ray, this, a_scale);
        }

        /// <summary>
        /// Asks the engine to remove the given item rather than this avatar and returns that item.
        /// </summary>
        public IEvEditable DeleteSelectedTrackPoint(IEvEditable an_item_to_delete)
        {
            m_engine.RemoveAvatar(an_item_to_delete);
            return an_item_to_delete;
        }

        /// <summary>
        /// Moves along one world axis by mouse movement times the engine's editor speed; any other
        /// axis value leaves the move vector at zero and the position unchanged.
        /// </summary>
        public void Move(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            Vector3 move = Vector3.Zero;
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.EvAxeX:
                    {
                        move = Vector3.UnitX;
                    } break;
                case EvSharedEnum.EvEditorAxe.EvAxeY:
                    {
                        move = Vector3.UnitY;
                    } break;
                case EvSharedEnum.EvEditorAxe.EvAxeZ:
                    {
                        move = Vector3.UnitZ;
                    } break;
            }
            this.Position += move * mouse_move * EvEngine.MoveObjectInEditorSpeed;
        }


        [Conditional("DEBUG")]
        private static void DebugMsgBoxCantDelete(string a_msg)
        {

        }

        /// <summary>
        /// Creates a copy standing where the cursor ray meets the ground plane y = 0, with this
        /// avatar's angles; a ray parallel to or pointing away from the plane gives null and
        /// creates nothing.
        /// </summary>
        public IEvEditable Duplicate(Ray cursor_ray)
        {
            Vector3 position = new Vector3();
            Plane plane = new Plane(Vector3.Up, 0f);
            float? temp = cursor_ray.Intersects(plane);
            if (temp != null)
            {
                // For a ray starting at (0, 10, 0) pointing straight down, the hit distance is 10
                // and the copy is placed at (0, 0, 0).
                position = cursor_ray.Position + temp.Value * cursor_ray.Direction;
                EvAvatar new_avatar = m_engine.CreateAvatar(true, m_animations_names_array);
                new_avatar.Position = position;
                // The angles pass through the degree properties, so each assignment also rebuilds
                // the copy's world matrix.
                new_avatar.Yaw = this.Yaw;
                new_avatar.Pitch = this.Pitch;
                new_avatar.Roll = this.Roll;
                return new_avatar;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Degrees outside, radians inside; assigning any of the three rebuilds the world matrix at
        /// once instead of waiting for Update.
        /// </summary>
        public float Yaw
        {
            get { return MathHelper.ToDegrees(m_yaw); }
            set 
            { 
                m_yaw = MathHelper.ToRadians(value);
                UpdateWorldMatrix();
            }
        }
        public EvTexture Picture { get { return m_avatar_picture; } }
        
        public float Pitch
        {
            get { return MathHelper.ToDegrees(m_pitch); }
            set 
            { 
                m_pitch = MathHelper.ToRadians(value);
                UpdateWorldMatrix();
            }
        }

        public float Roll
        {
            get { return MathHelper.ToDegrees(m_roll); }
            set 
            { 
                m_roll = MathHelper.ToRadians(value);
                UpdateWorldMatrix();
            }
        }

        /// <summary>
        /// Adds mouse movement directly to the radian angle without rebuilding the world matrix;
        /// the change shows after the next Update calls UpdateWorldMatrix.
        /// </summary>
        public void Rotate(EvSharedEnum.EvEditorAxe an_axe, float mouse_move)
        {
            switch (an_axe)
            {
                case EvSharedEnum.EvEditorAxe.EvAxeX:
                    {
                        m_pitch += mouse_move;
                    } break;
                case EvSharedEnum.EvEditorAxe.EvAxeY:
                    {
                        m_yaw += mouse_move;
                    } break;
                case EvSharedEnum.EvEditorAxe.EvAxeZ:
                    {
                        m_roll += mouse_move;
                    } break;
            }
        }

        public float Height { get { return m_avatar_description.Height; } }
        public string Name { get { return "XBOXAvatar"; } }
        internal AvatarRenderer AvatarRenderer { get { return m_avatar_render; } }

        public string DescriptionFileName
        {
            get { return m_description_file_name; }
            set { m_description_file_name = value; }
        }

        /// <summary>
        /// Starts as identity, so the first decomposition sees zero translation and no rotation.
        /// </summary>
        Matrix m_world = Matrix.Identity;
        public Vector3 RootBonePosition
        {
            get
            {
                return m_animation_player.RootBonePosition;
            }
        }

        float m_scale = 1;
        public float Scale { get { return m_scale; } }

        /// <summary>
        /// Models attached to bones; at most one entry per model, and each follows its bone during
        /// Update.
        /// </summary>
        List<EvAvatarCarriedObject> m_carried_objects = new List<EvAvatarCarriedObject>();
        /// <summary>
        /// Each constructor only fixes the description, bounding sphere and scale; the renderer,
        /// animation player and bone list are built later by LoadContent.
        /// </summary>
        internal EvAvatar(EvEngine a_engine, int[] a_animation_names_array) : base(a_engine.Game)
        {
            m_engine = a_engine;

            m_avatar_description = AvatarDescription.CreateRandom();
            CalculateBoundingSphere();

            m_animations_names_array = a_animation_names_array;

            ScaleToMiddleAvatar();
        }

        internal EvAvatar(EvEngine a_engine, byte[] a_description, int[] a_animation_names_array) : base(a_engine.Game)
        {
            m_engine = a_engine;

            m_avatar_description = new AvatarDescription(a_description);
            CalculateBoundingSphere();

            m_animations_names_array = a_animation_names_array;

            ScaleToMiddleAvatar();
        }

        /// <summary>
        /// Backslashes in the file name are turned into forward slashes before it is combined with
        /// the avatar content directory and loaded as raw description bytes.
        /// </summary>
        internal EvAvatar(EvEngine a_engine, string a_description_file_name, int[] a_animation_names_array) : base(a_engine.Game)
        {
            m_description_file_name = a_description_file_name;
            m_engine = a_engine;
            byte[] desc = a_engine.Game.Content.Load<byte[]>(Path.Combine(EvDirectories.ContentAvatarDirectory, a_description_file_name.Replace('\\', '/')));
            m_avatar_description = new AvatarDescription(desc);

            CalculateBoundingSphere();

            m_animations_names_array = a_animation_names_array;

            ScaleToMiddleAvatar();
        }

        /// <summary>
        /// Uses the avatar of the signed-in gamer at the given index; if several entries match, the
        /// last one wins, and without a valid match a random description is used.
        /// </summary>
        internal EvAvatar(EvEngine a_engine, PlayerIndex a_player_index, int[] a_animation_names_array) : base(a_engine.Game)
        {
            m_engine = a_engine;
            if(SignedInGamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if (gamer != null && gamer.PlayerIndex == a_player_index)
                    {
                        m_avatar_description = gamer.Avatar;
                        m_avatar_picture = new EvTexture(gamer.GetProfile().GamerPicture, m_engine.ScreenManager);
                    }
                }
            }
            // Also covers no signed-in gamers; the picture then stays null.
            if (m_avatar_description == null || m_avatar_description.IsValid == false)
            {
                m_avatar_description = AvatarDescription.CreateRandom();
            }

            ScaleToMiddleAvatar();
            CalculateBoundingSphere();

            m_animations_names_array = a_animation_names_array;
        }

        /// <summary>
        /// The sphere stays at the origin; only its radius depends on the description, so it must
        /// be recomputed whenever the description changes.
        /// </summary>
        private void CalculateBoundingSphere()
        {
            m_bounding_sphere = new BoundingSphere();
            m_bounding_sphere.Radius = m_avatar_description.Height / 2;
        }

        /// <summary>
        /// Moves the whole avatar back by the root bone's current offset turned into world space,
        /// so the pose appears where the root bone was.
        /// </summary>
        public void CopyRootBonePosition()
        {
            Vector3 root_bone_position = new Vector3(RootBonePosition.X, RootBonePosition.Y, RootBonePosition.Z);
            Vector3 root_bone_position_world;
            // TransformNormal applies rotation and scale but ignores translation, which fits an
            // offset rather than a point.
            Vector3.TransformNormal(ref root_bone_position, ref m_world, out root_bone_position_world);
            this.Position -= root_bone_position_world;
        }

        [Conditional("DEBUG")]
        public void DebugDrawBones()
        {
        }

        /// <summary>
        /// The plain override always throws; drawing must go through Draw(GameTime, int), which
        /// needs the split-screen index to pick a camera.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            throw new System.NotSupportedException();
        }

        [Conditional("EV_EDITOR")]
        private void EditorDebugDraw()
        {
            BoundingSphere sphere = BoundingSphere.Transform(World);
        }

        [Conditional("DEBUG")]
        private void DumpToDebugOutput(string a_file_name)
        {
            foreach (byte b in m_avatar_description.Description)
            {
            }
        }

        /// <summary>
        /// Replaces the description with the gamer avatar at that index and rebuilds the renderer
        /// and animation player; when no gamer is signed in or none at that index has a valid
        /// avatar, a random one is chosen instead.
        /// </summary>
        public void GamerAvatar(PlayerIndex a_player_index)
        {
            // Cleared first so a stale description is not taken as a match when no gamer at the
            // index is found.
            m_avatar_description = null;
            if(SignedInGamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if (gamer != null && gamer.PlayerIndex == a_player_index)
                    {
                        m_avatar_description = gamer.Avatar;
                        m_avatar_picture = new EvTexture(gamer.GetProfile().GamerPicture, m_engine.ScreenManager);
                    }
                }
                if (m_avatar_description != null && m_avatar_description.IsValid)
                {
                    if (m_avatar_render != null)
                    {
                        m_avatar_render.Dispose();
                    }
                    m_avatar_render = new AvatarRenderer(m_avatar_description, true);
                    if (m_animation_player != null)
                    {
                        m_animation_player.Dispose();
                    }
                    m_animation_player = new EvAvatarAnimationPlayer(m_avatar_description, m_animations_names_array);
                    ScaleToMiddleAvatar();
                }
                else
                {
                    NextRandomAvatar();
                }
            }
            else
            {
                NextRandomAvatar();
            }
        }

        /// <summary>
        /// Keeps rotation and translation from the current matrix and replaces only its scale with
        /// the height-derived one.
        /// </summary>
        public void ScaleToMiddleAvatar()
        {
            m_scale = MIDDLE_AVATAR_HEIGHT / m_avatar_description.Height;
            Quaternion quaternion;
            Vector3 translation;
            Vector3 scale;
            m_world.Decompose(out scale, out quaternion, out translation);
            m_world = Matrix.CreateScale(m_scale) * Matrix.CreateFromQuaternion(quaternion) * Matrix.CreateTranslation(translation);
        }

        public EvAvatarCarriedObject GetCarriedObject(EvModel a_model)
        {
            foreach (EvAvatarCarriedObject ac in m_carried_objects)
            {
                if (ac.Model == a_model)
                {
                    return ac;
                }
            }
            return null;
        }

        /// <summary>
        /// Both bone queries index the list by the bone's integer value, so they work only after
        /// LoadContent and for values below 71.
        /// </summary>
        public Vector3 GetBonePosition(AvatarBone a_bone)
        {
            return m_bones_world_space[(int)a_bone].Translation;
        }

        public Matrix GetBoneWorldMatrix(AvatarBone a_bone)
        {
            return m_bones_world_space[(int)a_bone];
        }

        public override void Initialize()
        {
            base.Initialize();
            // An avatar disposed by a world reset and added to the world again (the next event of
            // a championship) loads its renderer and animations again.
            if (m_animation_player == null)
            {
                LoadContent();
            }
        }

        /// <summary>
        /// Builds the renderer and animation player from the current description and fills the bone
        /// list with 71 identity matrices so bone queries work before the first Update.
        /// </summary>
        protected override void LoadContent()
        {
            m_avatar_render = new AvatarRenderer(m_avatar_description, true);
            m_animation_player = new EvAvatarAnimationPlayer(m_avatar_description, m_animations_names_array);
            m_bones_world_space = new List<Matrix>(71);
            for (int i = 0; i < 71; i++)
            {
                m_bones_world_space.Add(Matrix.Identity);
            }
            base.LoadContent();
        }

        public void PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset a_preset_animation, bool a_loop_animation, float a_blending_time)
        {
            m_animation_player.PlayAnimation(a_preset_animation, a_loop_animation, a_blending_time);
        }

        public void PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset a_preset_animation, bool a_loop_animation, float a_blending_time, float a_speed_factor)
        {
            m_animation_player.PlayAnimation(a_preset_animation, a_loop_animation, a_blending_time, a_speed_factor);
        }

        public void PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset a_preset_animation, bool a_loop_animation)
        {
            m_animation_player.PlayAnimation(a_preset_animation, a_loop_animation);
        }

        public void PlayAnimation(int a_animation_name, bool a_loop_animation)
        { 
            m_animation_player.PlayAnimation(a_animation_name, a_loop_animation);
        }

        /// <summary>
        /// Starts the given animation without forcing a restart of one already playing.
        /// </summary>
        public void PlayAnimation(int a_animation_name, bool a_loop_animation, float a_time)
        {
           m_animation_player.PlayAnimation(a_animation_name, a_loop_animation, a_time, false);
        }

        /// <summary>
        /// Plays an animation loaded by name (EvEngine.LoadAnimation(string, ContentManager)).
        /// </summary>
        public void PlayAnimation(string a_animation_name, bool a_loop_animation)
        {
            PlayAnimation(EvAvatarAnimationsDictionary.GetAnimationKey(a_animation_name), a_loop_animation);
        }

        /// <summary>
        /// Blends, over a_time seconds, into an animation loaded by name.
        /// </summary>
        public void PlayAnimation(string a_animation_name, bool a_loop_animation, float a_time)
        {
            PlayAnimation(EvAvatarAnimationsDictionary.GetAnimationKey(a_animation_name), a_loop_animation, a_time);
        }

        public void PlayAnimation(int a_animation_name, bool a_loop_animation, float a_time, bool a_force_replay)
        {
            m_animation_player.PlayAnimation(a_animation_name, a_loop_animation, a_time, a_force_replay);
        }

        /// <summary>
        /// Picks a random preset between two standing presets of the enum; a non-zero factor f
        /// blends over 0.1 and picks a speed between 1 − f and 1 + f, so 0.2 gives 0.8 to 1.2,
        /// while zero plays the preset with its default speed.
        /// </summary>
        public void PlayRandomStandAnimation(bool a_loop_animation, float a_speed_random_factor)
        {
            int anim_prest = EvRandom.GetRandomInt((int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Man_Standing_Hip_Sway_Left, (int)EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Woman_Standing_Weight_Shift_Left_Up);
            if (a_speed_random_factor != 0.0f)
            {
                m_animation_player.PlayAnimation((EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset)anim_prest, a_loop_animation, 0.1f,  EvRandom.GetRandomFloat(1.0f - a_speed_random_factor, 1.0f + a_speed_random_factor));
            }
            else
            {
                m_animation_player.PlayAnimation((EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset)anim_prest, a_loop_animation);
            }
        }

        public void PlayRandomStandAnimation(bool a_loop_animation)
        {
            PlayRandomStandAnimation(a_loop_animation, 0.0f);
        }


        /// <summary>
        /// Drops the animation player and every carried object; the renderer is released only in
        /// Dispose or when the description changes.
        /// </summary>
        protected override void UnloadContent()
        {
            if (m_animation_player != null)
            {
                m_animation_player.Dispose();
                m_animation_player = null;
            }
            m_carried_objects.Clear();
            base.UnloadContent();
        }

        /// <summary>
        /// Order matters: the world matrix is rebuilt first, then given to the renderer, then the
        /// animation advances and writes bone matrices, and only then do carried objects read those
        /// bones.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateWorldMatrix();
            if (m_avatar_render != null)
            {
                m_avatar_render.World = m_world;
                if (!m_render_black)
                {
                    m_avatar_render.AmbientLightColor = m_engine.AvatarAmbientColor;
                    m_avatar_render.LightColor = m_engine.DirectionalColor;
                    m_avatar_render.LightDirection = m_engine.LightDirection;
                }
                else
                {
                    m_avatar_render.AmbientLightColor = Color.Black.ToVector3();
                    m_avatar_render.LightColor = Color.Black.ToVector3();
                    m_avatar_render.LightDirection = Color.Black.ToVector3();
                }
              
                // Runs only with a renderer, since bone world matrices are computed from it.
                m_animation_player.Update(gameTime);
                m_animation_player.BonesToWorldSpace(m_avatar_render, m_bones_world_space);
            }
            // Carried objects update even without a renderer, reading the bone matrices from the
            // last completed update.
            foreach (EvAvatarCarriedObject ac in m_carried_objects)
            {
                ac.Update(m_bones_world_space);
            }
            base.Update(gameTime);
        }


        /// <summary>
        /// Rebuilds the world matrix as scale, then yaw-pitch-roll rotation, then the kept
        /// translation, so position survives every rebuild.
        /// </summary>
        private void UpdateWorldMatrix()
        {
            Vector3 position = m_world.Translation;
            m_scale = MIDDLE_AVATAR_HEIGHT / m_avatar_description.Height;
            Matrix temp_scale_matrix;
            Matrix.CreateScale(m_scale, out temp_scale_matrix);
            Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll, out m_world);
            // Scale first, rotation second, as XNA row vectors apply the left matrix before the
            // right.
            Matrix.Multiply(ref temp_scale_matrix, ref m_world, out m_world);
            m_world.Translation = position;
        }

        /// <summary>
        /// Skips drawing when the avatar is hidden, has no renderer, or its world sphere lies
        /// entirely outside the frustum of that split-screen camera.
        /// </summary>
        public void Draw(GameTime a_game_time, int a_split_screen_index)
        {

            if (m_avatar_render != null && Visible == true)
            {
                BoundingSphere transformed_sphere;
                Matrix current_world_matrix = World;
                BoundingSphere.Transform(ref current_world_matrix, out transformed_sphere);
                if (m_engine.GetCameraManager(a_split_screen_index).Frustrum.Contains(transformed_sphere) != ContainmentType.Disjoint)
                {


                    m_avatar_render.View = EvEngine.GetViewMatrix(a_split_screen_index);
                    m_avatar_render.Projection = EvEngine.ProjectionMatrix;
                    m_animation_player.Draw(a_game_time, this);
                }
            }
            base.Draw(a_game_time);
        }

        /// <summary>
        /// Draws the avatar again flattened onto a floor plane in black; meant to be called after
        /// Update so the renderer holds this frame's world matrix and light direction.
        /// </summary>
        internal void DrawPlanarShadows(GameTime a_game_time, int a_split_screen_index)
        {

            if (m_avatar_render != null && Visible == true)
            {
                BoundingSphere transformed_sphere;
                Matrix current_world_matrix = World;
                BoundingSphere.Transform(ref current_world_matrix, out transformed_sphere);
                GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise; //We need to invert the cull mode because the plan is rendered upside down.


                // Clears only the stencil, to 0, before each avatar so pixels marked by an earlier
                // shadow pass again and every pixel of this shadow is written at most once.
                GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

                GraphicsDevice.DepthStencilState = s_shadow_depth_stencil_state;


                // Saved so the normal lighting can be put back once the shadow is drawn.
                Vector3 light_color = m_avatar_render.AmbientLightColor;
                Vector3 no_light_color = m_avatar_render.LightColor;
                // Strongly negative light colours make the lit result clamp to black whatever the
                // light.
                m_avatar_render.AmbientLightColor = m_avatar_render.LightColor = -100 * Vector3.One;


                // Depth testing and writing are off in the shadow's depth-stencil state so the flat
                // shadow is not hidden by the floor it lies on. Both are switched back on at the end.
                RasterizerState depth_bias = GraphicsDevice.RasterizerState;
                GraphicsDevice.RasterizerState = s_shadow_rasterizer_state;



                Matrix current_world = m_avatar_render.World;
                // The plane is horizontal at the avatar's height minus its jump altitude: an
                // avatar at Y = 2 with altitude 1.5 casts onto y = 0.5.
                Plane shadow_plan = new Plane(Vector3.Up, -(current_world.Translation.Y - m_offset_above_floor));
                // CreateShadow flattens geometry onto the plane along the direction toward the
                // light, and the extra translation lifts the result 0.02 along the plane normal.
                Matrix shadow_matrix = Matrix.CreateShadow(Vector3.Normalize(-m_avatar_render.LightDirection), shadow_plan) * Matrix.CreateTranslation(shadow_plan.Normal / 50);
                m_avatar_render.View = EvEngine.GetViewMatrix(a_split_screen_index);
                m_avatar_render.Projection = EvEngine.ProjectionMatrix;
                m_avatar_render.World = current_world * shadow_matrix;
                m_animation_player.Draw(a_game_time, this);


                // Puts back the unflattened world matrix so later draws and bone reads see the
                // real pose.
                m_avatar_render.World = current_world_matrix;
                m_avatar_render.AmbientLightColor = light_color;
                m_avatar_render.LightColor = no_light_color;
                GraphicsDevice.RasterizerState = depth_bias;

                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        /// <summary>
        /// Replaces the description with a random one and rebuilds everything derived from it; the
        /// new animation player starts with no animation state and the gamer picture is cleared.
        /// </summary>
        public void NextRandomAvatar()
        {
            m_avatar_description = AvatarDescription.CreateRandom();
            CalculateBoundingSphere();

            if (m_avatar_render != null)
            {
                m_avatar_render.Dispose();
            }
            m_avatar_render = new AvatarRenderer(m_avatar_description, true);
            if (m_animation_player != null)
            {
                m_animation_player.Dispose();
            }
            m_animation_player = new EvAvatarAnimationPlayer(m_avatar_description, m_animations_names_array);
            m_avatar_picture = null;
            ScaleToMiddleAvatar();
        }

        /// <summary>
        /// Attaches a model to a bone with an offset unless that model is already carried, in which
        /// case its bone and offset stay as they were.
        /// </summary>
        public void SetCarriedObject(EvModel a_model, Matrix an_offset, AvatarBone a_bone_id)
        {
            // The lookup compares against this static field through the shared predicate, so it
            // must be set right before Find.
            EvAvatarCarriedObject.s_predicate_model_to_test = a_model;
            EvAvatarCarriedObject carried = m_carried_objects.Find(EvAvatarCarriedObject.HaveSameModel);
            if (carried == null)
            {
                EvAvatarCarriedObject new_carried = new EvAvatarCarriedObject(a_model, a_bone_id, an_offset);
                m_carried_objects.Add(new_carried);
            }
        }

        /// <summary>
        /// Removes the first entry for the model; breaking right after Remove ends the loop before
        /// the changed list is enumerated again.
        /// </summary>
        public void UnsetCarriedObject(EvModel a_model)
        {
            foreach (EvAvatarCarriedObject ac in m_carried_objects)
            {
                if (ac.Model == a_model)
                {
                    m_carried_objects.Remove(ac);
                    break;
                }
            }
        }

        public void SetCurrentAnimationCallback(EvSharedStruct.EvAnimationEventName a_name, EvAvatarAnimation.AnimationCallBack a_call_back)
        {
            m_animation_player.SetCurrentAnimationCallback(a_name, a_call_back);
        }

        /// <summary>
        /// Sets (or, with null, clears) the callback of the current animation's end.
        /// </summary>
        public void SetCurrentAnimationCallback(EvAvatarAnimation.AnimationCallBack a_call_back)
        {
            SetCurrentAnimationCallback(EvSharedStruct.EvAnimationEventName.ON_END_ANIMATION_EVENT, a_call_back);
        }

        /// <summary>
        /// Sets (or, with null, clears) the callback of the next animation's end.
        /// </summary>
        public void SetNextAnimationCallback(EvAvatarAnimation.AnimationCallBack a_call_back)
        {
            SetNextAnimationCallback(EvSharedStruct.EvAnimationEventName.ON_END_ANIMATION_EVENT, a_call_back);
        }

        public void SetNextAnimationCallback(EvSharedStruct.EvAnimationEventName a_name, EvAvatarAnimation.AnimationCallBack a_call_back)
        {
            m_animation_player.SetNextAnimationCallback(a_name, a_call_back);
        }

        /// <summary>
        /// Only the planar shadow reads this; it lowers the shadow plane by the given amount below
        /// the avatar's current height.
        /// </summary>
        public void SetJumpAltitude(float an_altitude)
        {
            m_offset_above_floor = an_altitude;
        }

        /// <summary>
        /// A renderer already disposed elsewhere is left as it is, and the reference is kept.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_avatar_render != null)
            {
                if (m_avatar_render.IsDisposed == false)
                {
                    m_avatar_render.Dispose();
                    m_avatar_render = null;
                }
            }
            if (m_animation_player != null)
            {
                m_animation_player.Dispose();
                m_animation_player = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Takes effect at the next Update, which chooses between black and engine lighting.
        /// </summary>
        public void RenderBlack(bool p)
        {
            m_render_black = p;
        }

        public void ResetCounters()
        {
        }

        /// <summary>
        /// Speed is set after the call so it applies to the animation just started rather than the
        /// one being replaced.
        /// </summary>
        internal void PlayAnimation(int a_animation_name, bool a_loop, float a_blend_time, float a_speed_factor)
        {
            PlayAnimation(a_animation_name, a_loop, a_blend_time);
            m_animation_player.CurrentAnimationSpeedFactor = a_speed_factor;      
        }

        public void RemoveCurrentAnimationCallback(EvSharedStruct.EvAnimationEventName a_event_name)
        {
            m_animation_player.RemoveAnimationCB(a_event_name);
        }

        /// <summary>
        /// Fills the caller's array with bone world transforms at the named event of the current
        /// animation, using the renderer.
        /// </summary>
        public void GetWorldTransformsAtEvent(EvSharedStruct.EvAnimationEventName a_event_name, ref Matrix[] a_bone_world_transform)
        {
            m_animation_player.GetBonesWorldTransformsAtEvent(m_avatar_render, a_event_name,  ref a_bone_world_transform);
        }

        /// <summary>
        /// Same rebuild as NextRandomAvatar, limited to male bodies; the female variant below
        /// differs only in body type.
        /// </summary>
        public void NextRandomMaleAvatar()
        {
            m_avatar_description = AvatarDescription.CreateRandom(AvatarBodyType.Male);
            CalculateBoundingSphere();

            if (m_avatar_render != null)
            {
                m_avatar_render.Dispose();
            }
            m_avatar_render = new AvatarRenderer(m_avatar_description, true);
            if (m_animation_player != null)
            {
                m_animation_player.Dispose();
            }
            m_animation_player = new EvAvatarAnimationPlayer(m_avatar_description, m_animations_names_array);
            m_avatar_picture = null;
            ScaleToMiddleAvatar();
        }

        public void NextRandomFemaleAvatar()
        {
            m_avatar_description = AvatarDescription.CreateRandom(AvatarBodyType.Female);
            CalculateBoundingSphere();

            if (m_avatar_render != null)
            {
                m_avatar_render.Dispose();
            }
            m_avatar_render = new AvatarRenderer(m_avatar_description, true);
            if (m_animation_player != null)
            {
                m_animation_player.Dispose();
            }
            m_animation_player = new EvAvatarAnimationPlayer(m_avatar_description, m_animations_names_array);
            m_avatar_picture = null;
            ScaleToMiddleAvatar();
        }

        public AvatarBodyType GetGender()
        {
            return m_avatar_description.BodyType;
        }
    }
}
