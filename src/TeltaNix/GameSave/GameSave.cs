/*
 * Serializable save data made of a list of user prefs and a progress string, which starts empty.
 */
using System;
using System.Collections.Generic;

namespace TeltaNix.GameSave
{
    [Serializable]
    public class GameSave
    {
        public List<UserPref> prefs = new List<UserPref>();
        public string progress = string.Empty;
    }
}
