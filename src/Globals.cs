/*
 * A process-wide string key/value store whose changes are pushed to Profiles.fire. Keys listed in
 * GlobalTypes.DYNAMICS are stored and fired on every set, even when the value is unchanged. Other
 * keys fire only when the value differs from the stored one, and keys in FREQUENTS skip the debug
 * log.
 */
using System;
using System.Collections.Generic;

namespace itask
{
    class Globals
    {
        private static Dictionary<string, string> globals = new Dictionary<string, string>();

        public static void setGlobal(string key, string value)
        {
            if (GlobalTypes.DYNAMICS.Contains(key))
            {
                globals[key] = value;
                Logger.Debug(typeof(Globals), "global[" + key + "] => " + value);
                Profiles.fire(key, value);
            }
            else
            {
                // A missing key counts as "", so setting a new key to "" stores and fires nothing.
                string oldValue = "";
                if (globals.ContainsKey(key))
                {
                    oldValue = globals[key];
                }
                // value must not be null here, because Equals is called on it.
                if (!value.Equals(oldValue))
                {
                    globals[key] = value;
                    if (!GlobalTypes.FREQUENTS.Contains(key))
                    {
                        Logger.Debug(typeof(Globals), "global[" + key + "] => " + value);
                    }
                    Profiles.fire(key, value);
                }
            }            
        }

        public static string getGlobal(string key)
        {
            string rtn = "";
            if (globals.ContainsKey(key))
            {
                rtn = globals[key];
            }
            return rtn;
        }

        public static void destroyGlobal(string key)
        {
            // Removing a missing key does nothing; a later set compares against "" again.
            globals.Remove(key);
        }

        public static string listGlobals()
        {
            List<string> arr = new List<string>();
            foreach (string key in globals.Keys) {
                arr.Add(key);
            }
            // Returns key names only, one per line; an empty store gives "".
            return String.Join("\n", arr.ToArray());
        }
    }
}
