/*
 * Implements IDataSaver with the platform's JsonUtility. Save overwrites the file with the
 * serialized save, Load fills a caller's GameSave in place, and Delete removes the file.
 */
using System.IO;
using UnityEngine;
using TeltaNix.Utils;

namespace TeltaNix.GameSave
{
    /// <summary>
    /// Keeps the GameSave as a JSON file in Application.persistentDataPath.
    /// </summary>
    public class JsonDataSaver : IDataSaver
    {
        private const string FILE_NAME = "gamesave.json";

        private string filePath
        {
            get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
        }

        public void Save(GameSave save)
        {
            // WriteText creates a missing folder first, then replaces the whole file.
            FileStreamHelper.WriteText(filePath, JsonUtility.ToJson(save));
        }

        public bool Load(GameSave save)
        {
            if (!File.Exists(filePath))
            {
                // Without a file, Load returns false and leaves the passed save as it was, so a
                // first run starts from an empty save.
                return false;
            }

            GameSave saved = JsonUtility.FromJson<GameSave>(FileStreamHelper.ReadText(filePath));
            // Fields are copied into the given object instead of returning a new one, so whoever
            // holds that object sees the loaded data.
            save.prefs = saved.prefs;
            save.progress = saved.progress;
            return true;
        }

        public void Delete()
        {
            File.Delete(filePath);
        }
    }
}
