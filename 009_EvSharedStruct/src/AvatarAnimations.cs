/*
 * Avatar animation clips and animation event times, stored as content-pipeline data. The public
 * constructors are for code that builds new data. The private parameterless constructors, together
 * with [ContentSerializer] on the private setters, let the content serializer create an instance
 * and fill its properties when it loads one. Only the clip constructor checks its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    public class EvCustomAvatarAnimationData
    {
        [ContentSerializer]
        public string Name { get; set; }

        [ContentSerializer]
        public TimeSpan Length { get; private set; }

        [ContentSerializer]
        public List<EvAvatarKeyFrame> Keyframes { get; private set; }

        private EvCustomAvatarAnimationData()
        {
        }

        public EvCustomAvatarAnimationData(string a_name, TimeSpan a_length, 
            List<EvAvatarKeyFrame> a_keyframes_list)
        {
            if (string.IsNullOrEmpty(a_name))
            {
                throw new ArgumentNullException("a_name");
            }

            // Zero and negative lengths are both rejected.
            if (a_length <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("length",
                                    "The length of the animation cannot be zero.");
            }

            // An empty list is treated like a null one and raises ArgumentNullException, not an
            // out-of-range error.
            if (a_keyframes_list == null || a_keyframes_list.Count <= 0)
            {
                throw new ArgumentNullException("keyframes");
            }

            Name = a_name;
            Length = a_length;
            // The caller's list is stored by reference, so later changes to it show up in
            // Keyframes.
            Keyframes = a_keyframes_list;
        }
    }

    public class EvAnimationEventData
    {
        [ContentSerializer]
        public float[] EventTime { get; private set; }

        private EvAnimationEventData()
        {
        }
            

        public EvAnimationEventData(float[] a_event_time_array)
        {
            // Nothing is checked here, so a null array is stored as it is.
            EventTime = a_event_time_array;
        }
    }
}
