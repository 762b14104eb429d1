using EvSharedStruct;
using System.Collections.Generic;

namespace Calvovio.EvGameEntity.EvAvatar
{

    /// <summary>
    /// Process-wide registry of avatar animations and their event data, keyed by an integer id and
    /// shared by every avatar until ClearDictionary.
    /// </summary>
    public class EvAvatarAnimationsDictionary
    {
        
        private static Dictionary<int, EvCustomAvatarAnimationData> m_animation_dictionary =
            new Dictionary<int,EvCustomAvatarAnimationData>();

        private static Dictionary<int, EvAnimationEventData> m_animation_events_dictionary =
            new Dictionary<int, EvAnimationEventData>();

        internal static void AddAnimation(int an_animation_name, EvCustomAvatarAnimationData an_animation, EvAnimationEventData a_animation_events)
        {
            // The first registration of an id wins; later ones are ignored, which keeps the two
            // dictionaries holding the same keys.
            if (!m_animation_dictionary.ContainsKey(an_animation_name))
            {
                m_animation_dictionary.Add(an_animation_name, an_animation);
                m_animation_events_dictionary.Add(an_animation_name, a_animation_events);
            }
        }

        public static void ClearDictionary()
        {
            m_animation_dictionary.Clear();
            m_animation_events_dictionary.Clear();
        }


        /// <summary>
        /// Unknown ids give null rather than throwing, so callers must check.
        /// </summary>
        public static EvCustomAvatarAnimationData GetAnimation(int an_animation_name)
        {
            if (m_animation_dictionary.ContainsKey(an_animation_name))
                return m_animation_dictionary[an_animation_name];
            return null;
        }

        public static EvAnimationEventData GetAnimationEvents(int an_animation_name)
        {
            if (m_animation_events_dictionary.ContainsKey(an_animation_name))
                return m_animation_events_dictionary[an_animation_name];
            return null;
        }

        /// <summary>
        /// Repeated ids in the array make Add throw; a null array gives an empty dictionary rather
        /// than null.
        /// </summary>
        internal static void BuildDictionary(int[] a_animations_name_array, out Dictionary<int, EvAvatarAnimation> a_dictionary)
        {
            
            if (a_animations_name_array != null )
            {
                a_dictionary = new Dictionary<int, EvAvatarAnimation>(a_animations_name_array.Length);
                for (int i = 0; i < a_animations_name_array.Length; i++ )
                {
                    a_dictionary.Add(a_animations_name_array[i], new EvAvatarAnimation(a_animations_name_array[i] ));
                }
            }
            else
            {
                a_dictionary = new Dictionary<int, EvAvatarAnimation>(1);
            }
        }

    }

}
