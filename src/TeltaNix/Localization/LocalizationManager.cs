/*
 * Looks up localized text by key, from pairs that Awake loads once from a JSON file in the
 * streaming assets folder into a dictionary; the single instance is kept across scene loads. A key
 * that is absent comes back unchanged as its own text, as does every key when the file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TeltaNix.Utils;

namespace TeltaNix.Localization
{
    [Serializable]
    public class LocalizationData
    {
        public LocalizationItem[] items;
    }

    [Serializable]
    public class LocalizationItem
    {
        public string key;
        public string value;
    }

    public class LocalizationManager : Singleton<LocalizationManager>
    {
        public string fileName = "localization.json";

        private Dictionary<string, string> localizedText = new Dictionary<string, string>();

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);

            string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
            if (!File.Exists(filePath))
            {
                Debug.LogError("[LocalizationManager] cannot find " + filePath);
                return;
            }

            LocalizationData data = JsonUtility.FromJson<LocalizationData>(FileStreamHelper.ReadText(filePath));
            foreach (LocalizationItem item in data.items)
            {
                // Uses indexer assignment, so a key listed twice keeps its last value instead of
                // throwing.
                localizedText[item.key] = item.value;
            }
        }

        public string GetLocalizedValue(string key)
        {
            string value;
            return localizedText.TryGetValue(key, out value) ? value : key;
        }
    }
}
