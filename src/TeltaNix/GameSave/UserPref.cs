/*
 * A serializable pair of a key and a float value, the form in which flags, counters and balances
 * are kept in the save.
 */
using System;

namespace TeltaNix.GameSave
{
    [Serializable]
    public class UserPref
    {
        public string key;
        public float value;

        public UserPref(string key, float value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
