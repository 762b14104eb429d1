using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using EvSharedStruct;

namespace Calvovio.EvGameEntity.EvAvatar
{

    /// <summary>
    /// Provides helper methods which update and draw a Storage avatar.
    /// </summary>
    public class EvAvatarAnimationPlayer : IDisposable
    {
        /// <summary>
        /// Gender neutral preset animation
        /// </summary>
        public enum EvAvatarGenderNeutralAnimationPreset
        {
            Celebrate,
            Clap,
            Angry,
            Confused,
            Cry,
            CheckHand,
            LookAround,
            ShiftWeight,
            Laugh,
            Surpise,
            Yawn,
            Stand0,
            Stand1,
            Stand2,
            Stand3,
            Stand4,
            Stand5,
            Stand6,
            Stand7,
            Wave,

            // Names the engine and the games give the presets above.
            Man_Standing_Hip_Sway_Left = Stand0,
            Woman_Standing_Weight_Shift_Left_Up = Stand7,
            IDLE = Stand0,
            INTERMEDIATE_IDLE = Stand1,
            IDLING = Stand2,
            SingleIdle = Stand3,
            SingleStand = Stand4,
            STAND_READY = Stand5,
            VICTORY1 = Celebrate,
            SingleVictory = Celebrate,
            Dance_Example = Celebrate,
            NeutralEmote_Success01 = Celebrate,
            VICTORY2 = Clap,
            INTERMEDIATE_CLAP = Clap,
            Yahoo = Clap,
            VICTORY3 = Wave,
            Wave1 = Wave,
            Hello = Wave,
            VICTORY5 = Laugh,
            AVATAR_EMOTION_20_LAUGH = Laugh,
            NeutralEmote_Happy01_02 = Laugh,
            KO = Cry,
            DISAPPOINTED = Cry,
            Defeated = Cry,
            HARDFAN_KO = Angry,
            Fighter_taunt_2 = Angry,
            NeutralEmote_Angry01_02 = Angry,
            FREE_THROW_ACQUIRE = Confused,
            NeutralEmote_Denying01 = Confused,

            // Custom animations the fight game plays by key ((int) of these values).
            Idle = 40,
            Walk,
            Crouch,
            HeroPunch,
            HeroKick,
            HeroCrouchedPunch,
            HeroCrouchedKick,
            HeroJumpUpward,
            HeroJumpLevelOff,
            HeroJumpPunch,
            HeroJumpKick,
            HeroHitUp,
            HeroHitDown,
            HeroHitCrouched,
            HeroKO,
            HeroKOHighPunch,
            HeroKOHighKick,
            HeroKOCrouchPunch,
            HeroKOCrouchKick
        }


        private TimeSpan m_blend_current_time;
        /// <summary>
        /// Default blend of 250 ms; every blending PlayAnimation overload replaces it with its own
        /// duration.
        /// </summary>
        private TimeSpan m_blend_total_time = new TimeSpan (0,0,0,0,250);

        /// <summary>
        /// Working pose for drawing; it is filled from the current animation, or from the blend of
        /// current and target, on each Update.
        /// </summary>
        Matrix[] m_avatar_bones = new Matrix[AvatarRenderer.BoneCount];

        /// <summary>
        /// prefetched animations for optimisation
        /// </summary>
        private Dictionary<int,EvAvatarAnimation> m_animation_dictionary;
        /// <summary>
        /// last played animation
        /// </summary>
        private EvAvatarAnimation m_current_animation;

        /// <summary>
        /// animation that will be played next. 
        /// Those two are used to lerp and animations to prevent snapping from being noticeable
        /// </summary>
        private EvAvatarAnimation m_target_animation;

        // if animation is looping back at beginning or not
        private bool m_is_looping;

        private AvatarDescription m_description;

        /// <summary>
        /// 
        /// <param name="a_description">Actors avatar descrition</param>
        /// <param name="animations_names_array">animation names required by this actor (for prefetching and prepocessing</param>
        internal EvAvatarAnimationPlayer(AvatarDescription a_description, int[] animations_names_array)
        {
            // The first entry of animations_names_array is played straight away, so the array must
            // hold at least one name found in the dictionary.
            m_is_looping = true;
            m_description = a_description;
            // --- generate animation dictionary ---
            m_animation_dictionary = new Dictionary<int,EvAvatarAnimation>();
            // Passes the dictionary as an out argument, so the instance created on the line above
            // is replaced.
            EvAvatarAnimationsDictionary.BuildDictionary(animations_names_array, out m_animation_dictionary);
            // --- starting by an to prevent a crash and display a t posed model ---
            // An avatar made before any animation is loaded (a player selection) stands in a preset.
            if (animations_names_array != null && animations_names_array.Length > 0 && m_animation_dictionary.ContainsKey(animations_names_array[0]))
                PlayAnimation(animations_names_array[0], true);
            else
                PlayAnimation(EvAvatarGenderNeutralAnimationPreset.Stand0, true);
        }

        /// <summary>
        /// we can obtain information about currently running animation through this property
        /// </summary>
        public EvAvatarAnimation CurrentAnimation { get { return m_current_animation; } }

        /// <summary>
        /// While a blend is running the target's speed is reported, because the target becomes the
        /// current animation once the blend ends.
        /// </summary>
        public float CurrentAnimationSpeedFactor
        {
            // idea behind this method is that we set speed at the first animation triggered, then this animation speed can be modified by the same value even while blending
            get
            {
                if (m_target_animation == null)
                {
                    return m_current_animation.SpeedFactor;
                }
                else
                {
                    return m_target_animation.SpeedFactor;
                }
            }
            set
            {
                // Both animations get the same speed so the two poses stay in step during the
                // blend.
                m_current_animation.SpeedFactor = value;
                if (m_target_animation != null)
                {
                    m_target_animation.SpeedFactor = value;
                }
            }
        }

        public int CurrentKeyFrame { get { return m_current_animation.CurrentKeyFrame; } }
        public TimeSpan CurrentTime { get { return m_current_animation.CurrentTime; } }
        public TimeSpan Length { get { return m_current_animation.Length; } }
        public int CurrentAnimationKeysCount { get { return m_current_animation.KeysCount; } }
        public string Name { get { return m_current_animation.Name; } }
        internal Vector3 RootBonePosition { get { return m_avatar_bones[0].Translation; } }
        /// <summary>
        /// Returns the same translation as RootBonePosition.
        /// </summary>
        internal Vector3 RootBoneRotation { get { return m_avatar_bones[0].Translation; } }
        // --- animation callbacks ----

        /// <summary>
        /// Similar to the delegate {@link SceneModule} must point to
        /// </summary>
        public delegate void AnimationCallBack();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="a_avatar_animation_preset"> animation you wish to play</param>
        /// <param name="a_loop_animation"> true to loop the animation</param> 
        public void PlayAnimation(EvAvatarGenderNeutralAnimationPreset a_avatar_animation_preset, bool a_loop_animation)
        {
            // Switches at once with no blend and drops any pending target, so the next Update
            // copies this pose straight in.
            m_current_animation = new EvAvatarAnimation(GetBuiltInPresetFromGenderNeutralPreset(a_avatar_animation_preset));
            if (m_target_animation != null)
            {
                m_target_animation.Dispose();
                m_target_animation = null;
            }
            m_is_looping = a_loop_animation;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="a_avatar_animation_preset">animation enumeration you wish to play</param>
        /// <param name="a_loop_animation">true to loop the animation</param>
        /// <param name="a_blend_time">time to lerp between actual animation position and the ne</param>
        public void PlayAnimation(EvAvatarGenderNeutralAnimationPreset a_avatar_animation_preset, bool a_loop_animation, float a_blend_time)
        {
            var l_next_preset = GetBuiltInPresetFromGenderNeutralPreset(a_avatar_animation_preset);
            EvAvatarAnimation l_animation = new EvAvatarAnimation(l_next_preset);
            // Asking again for the animation that is already current or already pending does
            // nothing, so the blend does not restart.
            if (m_current_animation.Equals(l_animation) || (m_target_animation != null && m_target_animation.Equals(l_animation)))
            {
                l_animation.Dispose();
                return;
            }
            m_target_animation = l_animation;
            // A blend time of 0 makes the ratio in Update a division by zero; a float result of
            // infinity or NaN then decides whether the swap happens at once.
            m_blend_total_time = TimeSpan.FromSeconds(a_blend_time);
            m_blend_current_time = new TimeSpan(0);
            m_is_looping = a_loop_animation;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="a_avatar_animation_preset">animation enumeration you wish to play</param>
        /// <param name="a_loop_animation">true to loop the animation</param>
        /// <param name="a_blend_time">time to lerp between actual animation position and the ne</param>
        /// <param name="a_speed_factor">do not pass 0 or an exception will be throwned at AvatarAnimation.KeyFrameFromTime</param>
        internal void PlayAnimation(EvAvatarGenderNeutralAnimationPreset a_preset_animation, bool a_loop_animation, float a_blending_time, float a_speed_factor)
        {
            PlayAnimation(a_preset_animation, a_loop_animation, a_blending_time);
            // The blending overload can return early without setting a target; m_target_animation
            // may then be null, or may be an older pending target.
            m_target_animation.SpeedFactor = a_speed_factor;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="an_animation_name">animation enumeration you wish to play</param>
        /// <param name="a_loop_animation">true to loop the animation</param>
        /// <param name="a_blend_time">time to lerp between actual animation position and the ne</param>
        /// <param name="a_force_replay">true will force replay even if animation is the same as the current</param>
        public void PlayAnimation(int an_animation_name, bool a_loop_animation, float a_blend_time, bool a_force_replay)
        {
            // uses graphe so animation do reset
            EvAvatarAnimation l_animation;
            AddLoadedAnimation(an_animation_name);

            // Gets the specified animation and initializes it.
            m_animation_dictionary.TryGetValue(an_animation_name, out l_animation);
            // Dictionary entries are shared instances, so Equals may mean the very same object;
            // force replay skips only the check against the current animation.
            if (((!a_force_replay) && m_current_animation.Equals(l_animation)) || (m_target_animation != null && m_target_animation.Equals(l_animation)))
            {
                l_animation = null;
                return;
            }
            
            
            // If the name is not in the dictionary, TryGetValue leaves l_animation null and this
            // call throws.
            l_animation.Reset(an_animation_name);
            m_target_animation = l_animation;
            m_blend_total_time = TimeSpan.FromSeconds(a_blend_time);
            m_blend_current_time = new TimeSpan(0);
            m_is_looping = a_loop_animation;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="a_animation_name">animation enumeration you wish to play</param>
        /// <param name="a_loop_animation">true to loop the animation</param>
        public void PlayAnimation(int an_animation_name, bool a_loop_animation)
        {
            // get animation from dictionary
            AddLoadedAnimation(an_animation_name);
            m_animation_dictionary.TryGetValue(an_animation_name, out m_current_animation);
            // Same shared dictionary entry as the blending overload: Reset rewinds the one
            // instance kept for this name.
            m_current_animation.Reset(an_animation_name);
            if (m_target_animation != null)
            {
                // Unlike the preset overload, the dropped target is not disposed, because it may
                // still be an entry in the dictionary.
                m_target_animation = null;
            }
            m_is_looping = a_loop_animation;
        }

        /// <summary>
        /// An animation loaded after this player was built (by name, or by a key the avatar was
        /// not created with) joins its dictionary when it is first played.
        /// </summary>
        private void AddLoadedAnimation(int an_animation_name)
        {
            if (!m_animation_dictionary.ContainsKey(an_animation_name) && EvAvatarAnimationsDictionary.GetAnimation(an_animation_name) != null)
            {
                m_animation_dictionary.Add(an_animation_name, new EvAvatarAnimation(an_animation_name));
            }
        }

        /// <summary>
        /// Removes all call back objects for a single event
        /// </summary>
        /// <param name="a_event_name"></param>
        internal void RemoveAnimationCB(EvAnimationEventName a_event_name)
        {
            m_current_animation.RemoveAllAnimationCB(a_event_name);
        }

        /// <summary>
        /// avatar hasn't the same animations according to male or female so select it here
        /// </summary>
        /// <param name="avatarAnimationPreset"></param>
        /// <returns></returns>
        private AvatarAnimationPreset GetBuiltInPresetFromGenderNeutralPreset(EvAvatarGenderNeutralAnimationPreset avatarAnimationPreset)
        {
            // Celebrate is the fallback for any preset without a case.
            AvatarAnimationPreset l_preset_to_return = AvatarAnimationPreset.Celebrate;
            bool l_need_to_convert_to_male = true;
            // Every body type other than Female takes the male variants.
            if (m_description.BodyType == AvatarBodyType.Female)
            {
                l_need_to_convert_to_male = false;
            }

            switch (avatarAnimationPreset)
            {
                #region gender neutral switch
                case EvAvatarGenderNeutralAnimationPreset.Angry:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleAngry;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleAngry;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.Celebrate:
                    l_preset_to_return = AvatarAnimationPreset.Celebrate;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.CheckHand:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleIdleCheckHand;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleIdleCheckNails;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.Clap:
                    l_preset_to_return = AvatarAnimationPreset.Clap;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Confused:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleConfused;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleConfused;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.Cry:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleCry;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleCry;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.Laugh:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleLaugh;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleLaugh;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.LookAround:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleIdleLookAround;
                        break;
                    }
                    else
                    {
                        // Female avatars also get the male variant here, as they do for
                        // ShiftWeight.
                        l_preset_to_return = AvatarAnimationPreset.MaleIdleLookAround;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.ShiftWeight:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleIdleShiftWeight;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleIdleShiftWeight;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.Stand0:
                    l_preset_to_return = AvatarAnimationPreset.Stand0;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand1:
                    l_preset_to_return = AvatarAnimationPreset.Stand1;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand2:
                    l_preset_to_return = AvatarAnimationPreset.Stand2;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand3:
                    l_preset_to_return = AvatarAnimationPreset.Stand3;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand4:
                    l_preset_to_return = AvatarAnimationPreset.Stand4;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand5:
                    l_preset_to_return = AvatarAnimationPreset.Stand5;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand6:
                    l_preset_to_return = AvatarAnimationPreset.Stand6;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Stand7:
                    l_preset_to_return = AvatarAnimationPreset.Stand7;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Surpise:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleSurprised;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleShocked;
                        break;
                    }
                case EvAvatarGenderNeutralAnimationPreset.Wave:
                    l_preset_to_return = AvatarAnimationPreset.Wave;
                    break;
                case EvAvatarGenderNeutralAnimationPreset.Yawn:
                    if (l_need_to_convert_to_male)
                    {
                        l_preset_to_return = AvatarAnimationPreset.MaleYawn;
                        break;
                    }
                    else
                    {
                        l_preset_to_return = AvatarAnimationPreset.FemaleYawn;
                        break;
                    }
                #endregion
            }
            return l_preset_to_return;

        }
        

        /// <summary>
        /// "Updates the avatar animation and recomputes the bone transforms.
        /// </summary>
        public void Update(GameTime a_game_time)
        {
            // With no target there is no blend: only the current animation advances and its bones
            // are copied directly.
            if (m_target_animation == null)
            {
                m_current_animation.Update(a_game_time.ElapsedGameTime, m_is_looping);
                m_current_animation.BoneTransforms.CopyTo(m_avatar_bones, 0); // no blending needed there
                return;
            }
            // During a blend only the target advances; the current animation stays frozen on its
            // last pose.
            m_target_animation.Update(a_game_time.ElapsedGameTime, m_is_looping);

            // We are blending
            ReadOnlyCollection<Matrix> currentAnimationsBoneMatrices = m_current_animation.BoneTransforms;
            ReadOnlyCollection<Matrix> targetAnimationBoneMatrices = m_target_animation.BoneTransforms;

            //Adding delta time to see if we do not overshot the blend time
            m_blend_current_time = m_blend_current_time + (a_game_time.ElapsedGameTime);
            // Blend ratio: for example 100 ms elapsed of a 250 ms blend gives 0.4.
            float l_percentage_to_interpolate = (float)(m_blend_current_time.TotalMilliseconds / m_blend_total_time.TotalMilliseconds);

            // if we overshot, blending is over, replace old animation with new
            if (l_percentage_to_interpolate >= 1)
            {
                // Disposes the outgoing animation even when it came from the shared dictionary,
                // where it is still stored.
                m_current_animation.Dispose();
                m_current_animation = m_target_animation;
                m_target_animation = null;
                // The bone matrices were read before the swap, so the last blended frame uses
                // weight 1, which is exactly the target pose.
                l_percentage_to_interpolate = 1f;
            }
            for (int i = 0; i < m_avatar_bones.Length; i++)
            // This part of code doesnt seem optimal but is because there is a need to distinct rotation and translation
            // Values cannot be mixed while interpolating
            {
                // Rotation component
                Quaternion sourceQ;
                Quaternion destinationQ;
                Quaternion interpolatedQ;
                // Rotation is slerped as a quaternion and translation is lerped on its own;
                // lerping matrix entries directly would shear the bones.
                sourceQ = Quaternion.CreateFromRotationMatrix(currentAnimationsBoneMatrices[i]);
                destinationQ = Quaternion.CreateFromRotationMatrix(targetAnimationBoneMatrices[i]);
                Quaternion.Slerp(ref sourceQ, ref destinationQ, l_percentage_to_interpolate, out interpolatedQ);
                // Translation component
                Vector3 sourceT;
                Vector3 destinationT;
                Vector3 interpolatedT;
                sourceT = currentAnimationsBoneMatrices[i].Translation;
                destinationT = targetAnimationBoneMatrices[i].Translation;
                Vector3.Lerp(ref sourceT, ref destinationT, l_percentage_to_interpolate, out interpolatedT);
                // Create final matrix
                m_avatar_bones[i] = Matrix.CreateFromQuaternion(interpolatedQ) * Matrix.CreateTranslation(interpolatedT);
            }
        }

        /// <summary>
        /// if you add specific sound effects to your animations, this method is to be used to toggle callback (delegate points to SceneModule) at each FootDown call for example.
        /// </summary>
        /// <param name="a_name">event you wish to be called at</param>
        /// <param name="a_call_back">funtion to be called</param>
        internal void SetCurrentAnimationCallback(EvAnimationEventName a_name, EvAvatarAnimation.AnimationCallBack a_call_back)
        {
            if (m_current_animation != null)
            {
                m_current_animation.SetEvent(a_name, a_call_back);
            }
        }

        /// <summary>
        /// if you add specific sound effects to your animations, this method is to be used to toggle callback (delegate points to SceneModule) at each FootDown call for example.
        /// </summary>
        /// <param name="a_name">event you wish to be called at</param>
        /// <param name="a_call_back">funtion to be called</param>
        internal void SetNextAnimationCallback(EvAnimationEventName a_name, EvAvatarAnimation.AnimationCallBack a_call_back)
        {
            if (m_target_animation != null)
            {
                m_target_animation.SetEvent(a_name, a_call_back);
            }
        }

        /// <summary>
        /// method builds bone transforms from local space to world space
        /// </summary>
        /// <param name="renderer">an avatar renderer</param>
        /// <param name="boneToUpdate">a list of matrices to be obtained at the end of this method</param>
        
        public void BonesToWorldSpace(AvatarRenderer renderer, List<Matrix> boneToUpdate)
        {
            if (renderer.IsLoaded)
            {
                IList<Matrix> bindPose = renderer.BindPose;
                IList<Matrix> boneTransform = m_avatar_bones;
                IList<int> parentBones = renderer.ParentBones;
                for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                {
                    // Parents must come before their children in bone order, because each bone
                    // reads its parent's result from this frame.
                    Matrix parentTransform = (parentBones[i] != -1) ? boneToUpdate[parentBones[i]] : renderer.World;
                    // Local animation transform, then bind pose, then parent world transform.
                    boneToUpdate[i] = Matrix.Multiply(Matrix.Multiply(boneTransform[i], bindPose[i]), parentTransform);
                }
            }
        }

        /// <summary>
        /// deprecated but still used fro drawing
        /// </summary>
        /// <param name="a_game_time"></param>
        /// <param name="a_avatar"></param>
        public void Draw(GameTime a_game_time, EvAvatar a_avatar)
        {
             a_avatar.AvatarRenderer.Draw(m_avatar_bones, m_current_animation.Expression);
        }

        /// <summary>
        /// Disposes the Calvovio anim player
        /// </summary>
        #region dispose
        public void Dispose()
        {
            if (m_current_animation != null)
            {
                m_current_animation.Dispose();
                m_current_animation = null;
            }
            if (m_target_animation != null)
            {
                m_target_animation.Dispose();
                m_target_animation = null;
            }
            if (m_animation_dictionary != null)
            {
                // Every dictionary entry is disposed, including any instance also held as current
                // or target, so one object can be disposed twice.
                foreach (KeyValuePair<int, EvAvatarAnimation> an_animation in m_animation_dictionary)
                {
                    an_animation.Value.Dispose();
                }
                m_animation_dictionary.Clear();
                m_animation_dictionary = null;
            }
        }
        #endregion

        #region Bone transform computation
        /// <summary>
        /// Gets the transformation matrices which describe the current positions,
        /// orientations, and sizes of all bones of the avatar model. Used in ModelInstance
        /// </summary>
        /// <param name="a_renderer">renderer used to create output</param>
        /// <param name="a_event_name">event used to find where bones should be</param>
        /// <param name="a_bones_world_transforms">bone matrices</param>
        internal void GetBonesWorldTransformsAtEvent(AvatarRenderer a_renderer, EvAnimationEventName a_event_name, ref Matrix[] a_bones_world_transforms)
        {
            if (m_current_animation != null)
            {
                m_current_animation.GetBonesLocalTransformsAtEvent(a_event_name, ref a_bones_world_transforms);
                if (a_renderer.IsLoaded)
                {
                    IList<Matrix> bindPose = a_renderer.BindPose;
                    IList<Matrix> boneTransform = a_bones_world_transforms;
                    IList<int> parentBones = a_renderer.ParentBones;
                    for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                    {
                        // Works in place: the local transform is read through boneTransform, an
                        // alias of the same array, before the slot is overwritten with the world
                        // value.
                        Matrix parentTransform = (parentBones[i] != -1) ? a_bones_world_transforms[parentBones[i]] : a_renderer.World;
                        a_bones_world_transforms[i] = Matrix.Multiply(Matrix.Multiply(boneTransform[i], bindPose[i]), parentTransform);
                    }
                }
            }
        }
        #endregion

    }
}
