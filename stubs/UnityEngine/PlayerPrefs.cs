// Stand-in for UnityEngine.PlayerPrefs (Unity core): kept in PlayerPrefs.json under Application.persistentDataPath,
// written by Save() (and on Application.Quit), read at first use.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object s_lock = new object();
        static Dictionary<string, object> s_values;

        /// <summary>
        /// Values live in a JSON file under persistentDataPath here; Unity on Windows keeps
        /// PlayerPrefs in the registry.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                return s_values;
            }
        }

        static void Set(string key, object value) { lock (s_lock) Values[key] = value; }
        static object Get(string key) { lock (s_lock) return Values.TryGetValue(key, out var v) ? v : null; }

        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue = "") => Get(key) is string v ? v : defaultValue;
        public static bool HasKey(string key) => Get(key) != null;
        public static void DeleteKey(string key) { lock (s_lock) Values.Remove(key); }

        public static void Save()
        {
            lock (s_lock)
            {
                if (s_values == null) return;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_values, Formatting.Indented));
            }
        }
    }
}
