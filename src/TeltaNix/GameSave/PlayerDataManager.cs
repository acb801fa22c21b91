/*
 * A single keeper of the player's save, kept across scene loads. Awake loads the file into one
 * GameSave through JsonDataSaver, counts a login when the current day differs from the stored one,
 * and then sets isReady. Other code changes prefs through GetUserPref and persists them with
 * SaveData; SaveProgress saves at once.
 */
using System;
using UnityEngine;
using TeltaNix.Utils;

namespace TeltaNix.GameSave
{
    public class PlayerDataManager : Singleton<PlayerDataManager>
    {
        public bool isReady { get; private set; }

        /// <summary>
        /// The number of days on which the game was opened.
        /// </summary>
        public int logins
        {
            get { return (int) GetUserPref(LOGINS_KEY).value; }
        }

        private IDataSaver dataSaver;

        private GameSave gameSave;

        private const string LOGINS_KEY = "__LOGINS__";
        private const string LAST_LOGIN_DAY_KEY = "__LAST_LOGIN_DAY__";

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);

            dataSaver = new JsonDataSaver();
            gameSave = new GameSave();
            dataSaver.Load(gameSave);

            UserPref lastLoginDay = GetUserPref(LAST_LOGIN_DAY_KEY);
            // The day is the count of whole days since DateTime.MinValue, stored as a float. On a
            // first run the stored day is a new pref at 0, so it differs and logins goes from 0 to
            // 1.
            float today = (float) (DateTime.Now.Date - DateTime.MinValue).TotalDays;
            if (lastLoginDay.value != today)
            {
                lastLoginDay.value = today;
                // Counted at most once per calendar day, because a second start on the same day
                // finds an equal day and changes nothing.
                GetUserPref(LOGINS_KEY).value++;
                SaveData();
            }

            isReady = true;
        }

        /// <summary>
        /// Returns the stored object itself, so changing its value changes the save. A missing key
        /// is added with defaultValue, and later calls for the same key ignore that argument.
        /// </summary>
        public UserPref GetUserPref(string key, float defaultValue = 0f)
        {
            UserPref pref = gameSave.prefs.Find(p => p.key == key);
            if (pref == null)
            {
                pref = new UserPref(key, defaultValue);
                gameSave.prefs.Add(pref);
            }

            return pref;
        }

        public void SaveData()
        {
            dataSaver.Save(gameSave);
        }

        public string GetProgress()
        {
            return gameSave.progress;
        }

        public void SaveProgress(string progress)
        {
            gameSave.progress = progress;
            SaveData();
        }
    }
}
