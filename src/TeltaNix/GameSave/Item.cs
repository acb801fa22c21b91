/*
 * Tracks whether an unlockable item is active and whether it is unlocked, as user prefs keyed by
 * its id with _ACTIVE and _UNLOCKED appended. LoadSave reads both and runs an unlock check on a
 * locked item. The unlock rule depends on the ItemType and reads other prefs, the login count or
 * the progress string. SetActive and ForceUnlock raise the static OnItemUpdated event with the
 * item.
 */
using System;

namespace TeltaNix.GameSave
{
    [Serializable]
    public class Item
    {
        public static event Action<Item> OnItemUpdated;

        public string id;
        public ItemType type;
        public int threshold;
        public string key;

        public bool active { get; private set; }
        public bool locked { get; private set; }

        private const string ACTIVE_SUFFIX = "_ACTIVE";
        private const string UNLOCKED_SUFFIX = "_UNLOCKED";

        public void LoadSave()
        {
            active = PlayerDataManager.instance.GetUserPref(id + ACTIVE_SUFFIX).value == 1;
            // Only a stored 1 means unlocked. A pref never set is created at 0, so a new item
            // starts locked and gets an unlock check.
            locked = PlayerDataManager.instance.GetUserPref(id + UNLOCKED_SUFFIX).value != 1;
            if (locked)
            {
                TryUnlock();
            }
        }

        public void SetActive(bool active)
        {
            this.active = active;
            // Writes the pref without calling SaveData, so the change reaches the file with the
            // next save.
            PlayerDataManager.instance.GetUserPref(id + ACTIVE_SUFFIX).value = active ? 1 : 0;
            Updated();
        }

        public void TryUnlock()
        {
            if (IsConditionMet())
            {
                ForceUnlock();
            }
        }

        public void ForceUnlock()
        {
            locked = false;
            PlayerDataManager.instance.GetUserPref(id + UNLOCKED_SUFFIX).value = 1;
            // An unlock is written to the file at once.
            PlayerDataManager.instance.SaveData();
            Updated();
        }

        private void Updated()
        {
            if (OnItemUpdated != null)
            {
                OnItemUpdated(this);
            }
        }

        private bool IsConditionMet()
        {
            PlayerDataManager data = PlayerDataManager.instance;
            switch (type)
            {
                case ItemType.FREE:
                    return true;
                case ItemType.CURRENCY1:
                case ItemType.CURRENCY2:
                case ItemType.IAP:
                case ItemType.USER_PREF:
                    // These four types share one rule: the item unlocks when the pref named by key
                    // holds 1, and threshold is not read.
                    return data.GetUserPref(key).value == 1;
                case ItemType.LOGINS:
                    return data.logins >= threshold;
                case ItemType.MAIN_PROGRESS:
                    // Counts progress characters: with progress "321" and a threshold of 3, the
                    // condition is met.
                    return data.GetProgress().Length >= threshold;
                case ItemType.STARS:
                    int stars = 0;
                    // Adds each character's digit value: "321" gives 3 + 2 + 1 = 6, so a threshold
                    // of 6 is met.
                    foreach (char c in data.GetProgress())
                    {
                        stars += c - '0';
                    }
                    return stars >= threshold;
                default:
                    return false;
            }
        }
    }
}
