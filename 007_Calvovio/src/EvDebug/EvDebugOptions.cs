/*
 * Keeps a table of named boolean developer options and exposes it to the debug console through the
 * SetOption, GetOption and ListOptions commands. Reading an unknown option through GetOption
 * records it with its default value, so an option becomes known and listable as soon as code asks
 * for it. SetOption stores a value and then runs the single callback registered for that name, if
 * there is one, so code can react to changes made from the console.
 */
using System;
using System.Collections.Generic;

namespace Calvovio.EvDebug
{
    /// <summary>
    /// Command line options
    /// </summary>
    public static class EvDebugOptions
    {
        private static EvEngine s_engine;
        /// <summary>
        /// Option values by name. An entry appears either through SetOption or through the first
        /// GetOption of an unknown name.
        /// </summary>
        private static Dictionary<string, bool> s_options_states = new Dictionary<string, bool>();

        public class OptionNotFoundException : Exception
        {
            public OptionNotFoundException() { }
            public OptionNotFoundException(string s) : base(s) { }
            public OptionNotFoundException(string s, Exception e) : base(s, e) { }
        };

        public enum BehaviourIfNotPresent
        {
            ReturnFalse,
            ReturnTrue,
            Throw
        }

        public static void DoModelessDialog(EvEngine an_engine)
        {
        }

        internal static void Initialize(EvEngine an_engine)
        {
            s_engine = an_engine;
            EvDebugCommand.AddCommand("SetOption", SetOptionDelegate, "Sets the value of a dev option. SetOption <option> [<true|1|false|0>]");
            EvDebugCommand.AddCommand("GetOption", GetOptionDelegate, "Gets the value of a dev option. GetOption <option>");
            EvDebugCommand.AddCommand("ListOptions", ListOptionsDelegate, "Lists all available dev options. ListOptions [<prefix>]");
        }

        public static bool GetOption(string a_name)
        {
            return GetOption(a_name, BehaviourIfNotPresent.ReturnFalse);
        }

        /// <summary>
        /// Returns the stored value if the name is present. Otherwise Throw raises
        /// OptionNotFoundException without recording anything, while ReturnTrue or ReturnFalse
        /// stores and returns that default through SetOption, which also fires any callback. Later
        /// calls then find the entry, so even Throw no longer throws for that name.
        /// </summary>
        public static bool GetOption(string a_name, BehaviourIfNotPresent an_if_not_present)
        {
            bool ans = false;
            if (s_options_states.TryGetValue(a_name, out ans))
            {
                return ans;
            }
            else
            {
                bool default_value = false;

                switch (an_if_not_present)
                {
                    case BehaviourIfNotPresent.Throw:
                        throw (new OptionNotFoundException());
                    case BehaviourIfNotPresent.ReturnTrue:
                        default_value = true;
                        break;
                    case BehaviourIfNotPresent.ReturnFalse:
                    default:
                        default_value = false;
                        break;
                }
//if the options doesn't exist, need to track it anyway
                SetOption(a_name, default_value);
                return default_value;
            }
        }

        public delegate void OptionCallBack(String an_option, bool a_value);

        /// <summary>
        /// Holds at most one callback per option name, and SetOptionCallback replaces any earlier
        /// one.
        /// </summary>
        private static Dictionary<string, OptionCallBack> s_options_callback = new Dictionary<string, OptionCallBack>();
        
        /// <summary>
        /// Fires the callback on every call, even when the value does not change.
        /// </summary>
        public static void SetOption(string a_name, bool a_value)
        {
            s_options_states[a_name] = a_value;
            if (s_options_callback.ContainsKey(a_name))
            {
                s_options_callback[a_name](a_name, a_value);
            }
        }

        public static void SetOptionCallback(string a_name, OptionCallBack a_callback)
        {
            s_options_callback[a_name] = a_callback;
        }

        /// <summary>
        /// The first argument is the command name. With three arguments the value is true only for
        /// a case-insensitive "true" or for "1", and anything else, such as "yes", gives false.
        /// With two arguments the option is toggled; an unknown option first reads as false, so it
        /// becomes true.
        /// </summary>
        private static void SetOptionDelegate(string[] an_arguments)
        {
            switch(an_arguments.Length)
            {
                case 3:
                    bool value = false;
                    if (String.Compare(an_arguments[2], "true", true) == 0 || (an_arguments[2] == "1"))
                    {
                        value = true;
                    }
                    SetOption(an_arguments[1], value);
                    EvDebugCommand.Print("dev option \"" + an_arguments[1] + "\" is now " + GetOption(an_arguments[1]).ToString() + ".");
                    break;
                case 2:
                    SetOption(an_arguments[1], !GetOption(an_arguments[1]));
                    EvDebugCommand.Print("dev option \"" + an_arguments[1] + "\" is now " + GetOption(an_arguments[1]).ToString() + ".");
                    break;
                default:
                    EvDebugCommand.Print("Invalid number of arguments. Expected: SetOption <option> [<value>]");
                    break;
            }

        }

        /// <summary>
        /// Uses Throw so that an unknown option is reported without being added to the table,
        /// unlike the other commands.
        /// </summary>
        private static void GetOptionDelegate(string[] an_arguments)
        {
            if (an_arguments.Length == 2)
            {
                try
                {
                    bool result = GetOption(an_arguments[1], BehaviourIfNotPresent.Throw);
                    EvDebugCommand.Print("dev option \"" + an_arguments[1] + "\" is currently " + result + ".");
                }
                catch(OptionNotFoundException)
                {
                    EvDebugCommand.Print("dev option \"" + an_arguments[1] + "\" not found, will typically default to False.");
                }
            }
            else
            {
                EvDebugCommand.Print("Invalid number of arguments. Expected: GetOption <option>");
            }
        }

        /// <summary>
        /// Copies the keys into a list so they can be printed in sorted order. An optional second
        /// argument keeps only names that start with that prefix, and the match is case-sensitive:
        /// "Debug" keeps "DebugDraw" but not "debugDraw".
        /// </summary>
        private static void ListOptionsDelegate(string[] an_arguments)
        {
            List<String> names = new List<string>();
            foreach(string name in s_options_states.Keys)
            {
                names.Add(name);
            }
            names.Sort();

            foreach(string name in names)
            {
                if( an_arguments.Length == 1 || name.StartsWith(an_arguments[1]))
                {
                    EvDebugCommand.Print(name + " (" + GetOption(name) + ")");
                }
            }
        }
    }
}
