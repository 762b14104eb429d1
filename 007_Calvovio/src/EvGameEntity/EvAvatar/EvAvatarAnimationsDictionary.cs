using EvSharedStruct;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// Animations loaded by name get keys from here on, above the games' own keys.
        /// </summary>
        private const int FIRST_NAMED_ANIMATION_KEY = 1000;

        private static Dictionary<string, int> m_animation_keys_dictionary = new Dictionary<string, int>();

        /// <summary>
        /// The key of a named animation, given to the name the first time it is asked for.
        /// </summary>
        internal static int GetOrCreateAnimationKey(string an_animation_name)
        {
            int key;
            if (!m_animation_keys_dictionary.TryGetValue(an_animation_name, out key))
            {
                key = FIRST_NAMED_ANIMATION_KEY + m_animation_keys_dictionary.Count;
                m_animation_keys_dictionary.Add(an_animation_name, key);
            }
            return key;
        }

        /// <summary>
        /// The key of an animation loaded by name, or -1 for a name never loaded.
        /// </summary>
        public static int GetAnimationKey(string an_animation_name)
        {
            int key;
            if (an_animation_name != null && m_animation_keys_dictionary.TryGetValue(an_animation_name, out key))
            {
                return key;
            }
            return -1;
        }

        /// <summary>
        /// The keys of every animation loaded so far.
        /// </summary>
        public static int[] GetAnimationKeys()
        {
            return m_animation_dictionary.Keys.ToArray();
        }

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
            m_animation_keys_dictionary.Clear();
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
                    // A key not loaded yet (a world avatar made before the game loads its animations)
                    // joins later, when it is first played.
                    if (GetAnimation(a_animations_name_array[i]) != null)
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
