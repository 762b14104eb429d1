/*
 * Plays an avatar animation that is either a built-in XNA preset, handed wholly to
 * AvatarAnimation, or a custom keyframe animation shared from EvAvatarAnimationsDictionary and
 * stepped here. For custom animations, UpdateCustomAnimation advances a time position, fires any
 * armed event callbacks whose time has been reached, then wraps or clamps the time at either end.
 * It then has UpdateBoneTransforms move a keyframe cursor forward or backward, writing each passed
 * key's transform into a bone array that BoneTransforms exposes read-only. Each event slot also
 * keeps a bone snapshot at its time, built by ComputeEventsPositions at construction and on Reset,
 * which GetBonesLocalTransformsAtEvent hands out as copies. Update scales elapsed time by
 * SpeedFactor before taking either path.
 */
using System;

using Microsoft.Xna.Framework;           // For matrix
using Microsoft.Xna.Framework.GamerServices;     // For native avatar animation
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;    // For button mappings on WP7
using Microsoft.Xna.Framework.Audio;    
using Microsoft.Xna.Framework.Content;  // For content loading

using System.Collections.ObjectModel;
using System.Diagnostics;               // For conditional
using System.Xml;

using EvSharedStruct;
using Calvovio.EvHelpers;

namespace Calvovio.EvGameEntity.EvAvatar
{
    public class EvAvatarAnimation : IDisposable
    {
        #region Constants

        public const float DEFAULT_ANIMATION_BLENDING_TIME = 0.1f; // in seconds

        #endregion

        #region Internals variables

        // Internal variables dealing with preset animations
        AvatarAnimation m_preset_animation = null;
        
        // Internal variables dealing with custom animations
        EvCustomAvatarAnimationData m_custom_animation = null;
        /// <summary>
        /// Index into the custom Keyframes of the next key to apply in the current play direction;
        /// after a pass it can sit at -1 or at the key count.
        /// </summary>
        int m_current_keyframe;
        /// <summary>
        /// Wraps m_avatar_bone_transforms itself, so writes to that array show through; it is built
        /// only in the custom constructor.
        /// </summary>
        ReadOnlyCollection<Matrix> m_read_only_bone_transforms;
        /// <summary>
        /// Returned by Expression for custom animations; nothing in this class changes it after
        /// construction.
        /// </summary>
        AvatarExpression m_avatar_expression = new AvatarExpression();  // Hack
        /// <summary>
        /// Advanced and wrapped only on the custom path; in preset mode it stays at zero, and the
        /// preset's own CurrentPosition is used instead.
        /// </summary>
        TimeSpan m_current_time_position = TimeSpan.Zero;

        #endregion

        #region Internal methods and properties

        // Users should access the local transforms of the custom bones with the following properties (note that preset animations bones local transforms cannot be accessed like this) :  

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get
            {
                // The preset wins whenever one is set; only the preset constructor sets it, and
                // Dispose clears it.
                if (m_preset_animation != null)
                    return m_preset_animation.BoneTransforms;
                return m_read_only_bone_transforms;   // WP7 replaces a shallow copy of the collection with every access if we don't do this.
            }
        }

        #endregion

        #region Public properties & variables

        public TimeSpan CurrentTime
        {
            get { return m_current_time_position; }
        }

        public int CurrentKeyFrame
        {
            // Integer division of the cursor by 71, so a cursor of 150 reports 2.
            get { return m_current_keyframe / 71; }
        }

        public AvatarExpression Expression
        {
            get
            {
                if (m_preset_animation != null)
                    return m_preset_animation.Expression;
                else
                    return m_avatar_expression;
            }
        }

        public TimeSpan Length     // When using a preset animation, length returned is always 5 seconds 
        {
            get
            {
                if (m_preset_animation != null)
                    return m_preset_animation.Length;
                return m_custom_animation.Length;
            }
        }

        public string Name
        {
            get
            {
                if (m_preset_animation != null)
                    return "PRESET ANIMATIOIN NAME TODO";
                return m_custom_animation.Name;
            }
        }

        /// <summary>
        /// Multiplies elapsed time in Update: 0.5 turns 16 ms into 8 ms, and a negative factor
        /// gives a negative step, which plays a custom animation backward.
        /// </summary>
        float m_speed_factor = 1f;
        public float SpeedFactor
        {
            get { return m_speed_factor; }
            set { m_speed_factor = value; }
        }

        #endregion

        #region Animation CallBacks management

        /// <summary>
        /// One per event slot: the callback, its time in seconds on the animation timeline, a
        /// fire-once flag and a bone snapshot taken at that time.
        /// </summary>
        public class AnimationEvent
        {
            public AnimationCallBack CB { get; set; }
            public float Time { get; set; }
            /// <summary>
            /// Cleared only by SetEvent and Reset; looping back to the start does not clear it, so
            /// a callback fires once until it is re-armed.
            /// </summary>
            public bool HasBeenRaised { get; set; }
            /// <summary>
            /// Allocated with 71 entries only by the custom constructor, so it stays null for
            /// preset-built instances.
            /// </summary>
            public Matrix[] BonesLocalTransforms { get; set; }
        }
        public delegate void AnimationCallBack();
        /// <summary>
        /// Indexed by casting EvAnimationEventName to int, so every value passed in must be below
        /// 4.
        /// </summary>
        AnimationEvent[] m_events_array = new AnimationEvent[4];

        /// <summary>
        /// Fires the slot's callback at most once per arming, and marks the slot raised even when
        /// no callback is set.
        /// </summary>
        public void ExecuteCB(EvAnimationEventName a_event_name)
        {
            if (m_events_array[(int)a_event_name].HasBeenRaised == false)
            {
                if (m_events_array[(int)a_event_name].CB != null)
                    m_events_array[(int)a_event_name].CB();
                m_events_array[(int)a_event_name].HasBeenRaised = true;
            }
        }   

        #endregion

        #region Constructors

        /// <summary>
        /// Event slots get no time and no snapshot array here; m_custom_animation stays null, which
        /// marks the instance as a preset.
        /// </summary>
        public EvAvatarAnimation(AvatarAnimationPreset a_preset)
        {
            m_preset_animation = new AvatarAnimation(a_preset);

            for (int i = 0; i < m_events_array.Length; i++)
                m_events_array[i] = new AnimationEvent();
        }

        public EvAvatarAnimation(int a_animation_name)
        {
            // EvAvatarAnimation is created by EvCustomAvatarAnimationsDictionary, which already loaded it at game start-up, so we do not load it here, but just get a ref to it.
            m_custom_animation = EvAvatarAnimationsDictionary.GetAnimation(a_animation_name);

            // ... Same for animation events
            EvAnimationEventData events_data = EvAvatarAnimationsDictionary.GetAnimationEvents(a_animation_name);
            for (int i = 0; i < m_events_array.Length; i++)
            {
                m_events_array[i] = new AnimationEvent();
                m_events_array[i].CB = null;
                m_events_array[i].HasBeenRaised = false;
                // events_data.EventTime is read at indices 0 to 3, so it must hold at least four
                // entries.
                m_events_array[i].Time = events_data.EventTime[i];
                m_events_array[i].BonesLocalTransforms = new Matrix[71];
            }
            
            m_current_keyframe = 0;

            // Field initializers run before the constructor body, so the array already exists when
            // it is wrapped here.
            m_read_only_bone_transforms = new ReadOnlyCollection<Matrix>(m_avatar_bone_transforms);
            for (int i = 0; i < 71; i++)
                m_avatar_bone_transforms[i] = Matrix.Identity;

            // A zero step counts as forward, so every key at time zero is applied. Time zero also
            // takes the start branch, which marks Fall0End raised until SetEvent re-arms it.
            UpdateCustomAnimation(TimeSpan.Zero, false); // Reset custom animation bones local transforms
            // Must follow the bone reset, because each snapshot reads the event times loaded
            // above.
            ComputeEventsPositions();
        }

        /// <summary>
        /// Live pose for the custom path, indexed by each keyframe's Bone.
        /// </summary>
        private Matrix[] m_avatar_bone_transforms = new Matrix[71];
        /// <summary>
        /// Scratch array for ComputeEventsPositions. It is never cleared, so bones with no key up
        /// to a slot's time keep the previous slot's values, or the zero default matrix for the
        /// first slot.
        /// </summary>
        private Matrix[] bones_transforms = new Matrix[71];

        #endregion

        #region Dispose stuff

        /// <summary>
        /// Releases only the preset; the custom data belongs to the dictionary and is shared.
        /// </summary>
        public void Dispose()
        {
            if (m_preset_animation != null)
            {
                m_preset_animation.Dispose();
                m_preset_animation = null;
            }
        }

        #endregion

        #region Overriden Methods

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            return CompareEvAvatarAnimation(this, obj);
        }

        #endregion

        /// <summary>
        /// Compares by reference: two custom instances are equal when they share the same
        /// dictionary animation. Distinct preset instances each made their own AvatarAnimation, so
        /// they never compare equal.
        /// </summary>
        private bool CompareEvAvatarAnimation(EvAvatarAnimation left, object obj)
        {
            EvAvatarAnimation right = obj as EvAvatarAnimation;
            if (right != null)
            {
                if (left.m_custom_animation != null)    // if custom animation
                    return left.m_custom_animation == right.m_custom_animation;
                return left.m_preset_animation == right.m_preset_animation;
            }
            return false;
        }

        /// <summary>
        /// For each slot, it writes keys up to the slot's time into the scratch array and copies it
        /// into that slot's snapshot; custom mode only.
        /// </summary>
        private void ComputeEventsPositions()
        {
            for (int animation_index = 0; animation_index < m_events_array.Length; ++animation_index)
            {
                ComputeBonesLocalTransformsAtEvent((EvAnimationEventName)animation_index, ref bones_transforms);
                for (int array_index = 0; array_index < m_events_array[animation_index].BonesLocalTransforms.Length; ++array_index)
                    m_events_array[animation_index].BonesLocalTransforms[array_index] = bones_transforms[array_index];
            }

        }

        public void RemoveAllAnimationCB(EvAnimationEventName a_event_name)
        {
        }

        /// <summary>
        /// Reuses the instance: it clears callbacks and re-arms slots with event times for
        /// a_animation_name, rewinds, and rebuilds the pose and snapshots. m_custom_animation
        /// itself is not reassigned.
        /// </summary>
        public void Reset(int a_animation_name)
        {
            // Same for animation events
            EvAnimationEventData events_data = EvAvatarAnimationsDictionary.GetAnimationEvents(a_animation_name);
            for (int i = 0; i < m_events_array.Length; i++)
            {
                m_events_array[i].CB = null;
                m_events_array[i].HasBeenRaised = false;
                m_events_array[i].Time = events_data.EventTime[i];
            }

            // Reset keys and time
            m_current_keyframe = 0;
            m_current_time_position = TimeSpan.Zero;

            // Identity for all bones
            for (int i = 0; i < 71; i++)
                m_avatar_bone_transforms[i] = Matrix.Identity;

            // As in the constructor, this also leaves Fall0End marked raised after the callbacks
            // were just cleared.
            UpdateCustomAnimation(TimeSpan.Zero, false); // Reset custom animation bones local transforms
            ComputeEventsPositions();
        }

        /// <summary>
        /// On the preset path, Fall0End fires when this step would reach or pass the preset Length.
        /// The check runs before the preset update, and the event fires once per arming even while
        /// looping.
        /// </summary>
        internal void Update(TimeSpan a_time_elapsed, bool a_is_looping)
        {
            TimeSpan compressed_time_elapsed = TimeSpan.FromMilliseconds(m_speed_factor * a_time_elapsed.TotalMilliseconds);

            // if using a preset animation :
            if (m_preset_animation != null)
            {                
                TimeSpan time = m_preset_animation.CurrentPosition;
                if (time.TotalSeconds + compressed_time_elapsed.TotalSeconds >= m_preset_animation.Length.TotalSeconds)
                    ExecuteCB(EvAnimationEventName.Fall0End);
                m_preset_animation.Update(compressed_time_elapsed, a_is_looping);
            }
            else // custom animation :
                UpdateCustomAnimation(compressed_time_elapsed, a_is_looping);
        }

        /// <summary>
        /// Order matters: callbacks are checked against the unwrapped time, so a step from 1.9 s to
        /// 2.1 s on a 2 s clip still fires an event at 2.05 s before the time wraps.
        /// </summary>
        public void UpdateCustomAnimation(TimeSpan timeSpan, bool loop)
        {
            // Sets time
            m_current_time_position += timeSpan;

            // Call relevant callbacks
            for (int i = 0; i < m_events_array.Length; ++i)
            {
                if (m_events_array[i].CB != null && !m_events_array[i].HasBeenRaised)
                {
                    // An event whose time is float.MaxValue can never be reached by any
                    // TotalSeconds value.
                    if (m_events_array[i].Time <= (float)m_current_time_position.TotalSeconds)
                    {
                        m_events_array[i].HasBeenRaised = true;
                        m_events_array[i].CB();
                    }
                }
            }


            // end or start of the animation
            if (m_current_time_position.TotalSeconds >= m_custom_animation.Length.TotalSeconds)
            {
                // Landing exactly on Length leaves time and cursor alone. Past it, looping
                // subtracts Length until the time is no more than Length (5.5 s on a 2 s clip
                // becomes 1.5 s), and the cursor restarts at 0 so the next forward pass replays
                // keys up to 1.5 s.
                if (m_current_time_position.TotalSeconds > m_custom_animation.Length.TotalSeconds)
                {
                    if (loop)
                    {
                        while (m_current_time_position > m_custom_animation.Length)
                            m_current_time_position -= m_custom_animation.Length;
                        m_current_keyframe = 0;
                    }
                    else
                        m_current_time_position = m_custom_animation.Length;
                }

                ExecuteCB(EvAnimationEventName.Fall0End);

            }
            else if (m_current_time_position <= TimeSpan.Zero)
            {
                // Also taken at exactly zero. Looping adds Length (-0.5 s on a 2 s clip becomes
                // 1.5 s) and puts the cursor on the last key for the backward pass.
                if (loop)
                {
                    while (m_current_time_position < TimeSpan.Zero)
                        m_current_time_position += m_custom_animation.Length;
                    m_current_keyframe = m_custom_animation.Keyframes.Count - 1;
                }
                else
                    m_current_time_position = TimeSpan.Zero;

                ExecuteCB(EvAnimationEventName.Fall0End);


            }

            // Direction comes from the sign of the step, not from the position; a zero step counts
            // as forward.
            UpdateBoneTransforms(timeSpan >= TimeSpan.Zero);
        }

        /// <summary>
        /// Keys must be sorted by Time, because each pass stops at the first key beyond the current
        /// time.
        /// </summary>
        private void UpdateBoneTransforms(bool playingForward)
        {
            if (playingForward)
            {
                // Applies every key at or before the current time, advancing the cursor so keys
                // are not applied twice. A backward pass can leave the cursor at -1, so it starts
                // again from index 0.
                if (m_current_keyframe < 0)
                    m_current_keyframe = 0;
                while (m_current_keyframe < m_custom_animation.Keyframes.Count)
                {
                    EvAvatarKeyFrame keyframe = m_custom_animation.Keyframes[m_current_keyframe];

                    // stop when you run out of keyframes
                    if (keyframe.Time > m_current_time_position)
                        break;

                    // Later keys for the same bone overwrite earlier ones, so the last key at or
                    // before now wins.
                    m_avatar_bone_transforms[keyframe.Bone] = keyframe.Transform;
                    m_current_keyframe++;
                }
            }
            else
            {
                // A forward pass can leave the cursor at the key count, so walking back starts
                // again from the last key.
                if (m_current_keyframe >= m_custom_animation.Keyframes.Count)
                    m_current_keyframe = m_custom_animation.Keyframes.Count - 1;
                while (m_current_keyframe >= 0)
                {
                    EvAvatarKeyFrame keyframe = m_custom_animation.Keyframes[m_current_keyframe];

                    // Keys at or after now are applied walking downward, so each bone ends up with
                    // its earliest key that is not before now.
                    if (keyframe.Time < m_current_time_position)
                        break;

                    m_avatar_bone_transforms[keyframe.Bone] = keyframe.Transform;

                    m_current_keyframe--;
                }
            }
        }

        #region Set & Remove CB

        /// <summary>
        /// Replaces any previous callback and re-arms the slot, even if it has already fired.
        /// </summary>
        internal void SetEvent(EvAnimationEventName a_name, AnimationCallBack a_call_back)
        {
            m_events_array[(int)a_name].CB = a_call_back;
            m_events_array[(int)a_name].HasBeenRaised = false;
        }

        #endregion

        #region Methods used at startup to store animation in a dictionnary and load / processing methods for animations and animations events for the editor

        /// <summary>
        /// Integer division of the keyframe count by 71; zero in preset mode.
        /// </summary>
        public int KeysCount
        {
            get
            {
                if (m_custom_animation != null)
                    return m_custom_animation.Keyframes.Count / 71;
                return 0;
            }
        }

        /// <summary>
        /// Calls to this method are compiled away unless DEBUG or XBOX360 is defined; a_file_name
        /// is taken relative to EvDirectories.ContentAnimationEventsDirectory.
        /// </summary>
        [Conditional("DEBUG"), Conditional("XBOX360")]
        public static void CreateEmptyAnimationEventsFile(string a_file_name)
        {
            float[] las = new float[4];
            for (int i = 0; i < las.Length; ++i)
                las[i] = float.MaxValue;

            EvAnimationEventData test = new EvAnimationEventData(las);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            a_file_name = System.IO.Path.Combine(EvDirectories.ContentAnimationEventsDirectory, a_file_name);
            using (XmlWriter writer = XmlWriter.Create(a_file_name, settings))
            {
            }
        }

        #endregion

        /// <summary>
        /// Writes keys whose time is not after the slot's time into the caller's array, and stops
        /// at the first later key. Bones without such a key keep their old values: with an event at
        /// 0.5 s and keys at 0, 0.3 and 0.6 s, only the first two are applied.
        /// </summary>
        internal void ComputeBonesLocalTransformsAtEvent(EvAnimationEventName a_event_name, ref Matrix[] a_avatar_bones_transforms)
        {
            for (int i = 0; i < m_custom_animation.Keyframes.Count; ++i)
            {
                EvAvatarKeyFrame current_key = m_custom_animation.Keyframes[i];
                if ((float)current_key.Time.TotalSeconds > m_events_array[(int)a_event_name].Time)
                    return;
                a_avatar_bones_transforms[current_key.Bone] = current_key.Transform;
            }
        }

        /// <summary>
        /// Because the array is passed by ref, a replacement made for a size mismatch reaches the
        /// caller; a 10-entry array comes back as a new 71-entry one.
        /// </summary>
        internal void GetBonesLocalTransformsAtEvent(EvAnimationEventName a_event_name, ref Matrix[] avatar_bone_transforms)
        {
            // Copies the stored snapshot into the caller's array (made when missing), so the
            // caller's writes leave the snapshot as it is.
            if (avatar_bone_transforms == null || avatar_bone_transforms.Length != m_events_array[(int)a_event_name].BonesLocalTransforms.Length)
            {
                avatar_bone_transforms = new Matrix[m_events_array[(int)a_event_name].BonesLocalTransforms.Length];
            }
            m_events_array[(int)a_event_name].BonesLocalTransforms.CopyTo(avatar_bone_transforms, 0);
        }
    }
}
