// Stand-in for Unity: Application.persistentDataPath comes from the setting UNITY_PERSISTENT_DATA_PATH
// (a folder under the system's temporary folder when unset); PlayerPrefs are kept in memory and
// written to PlayerPrefs.json there on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "norderia-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>
    /// Holds only strings and has no int, float or delete calls. It writes only on Save, where
    /// Unity also saves on quit.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values =>
            _values ??= File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));

        internal static void Reset() => _values = null;
    }
}
