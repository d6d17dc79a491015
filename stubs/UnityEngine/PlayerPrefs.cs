// Stand-in for Unity's UnityEngine.PlayerPrefs (engine stand-in): int, float and string preferences kept in the file
// PlayerPrefs.json under Application.persistentDataPath, read when first needed for that path and written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> [kind ("int", "float" or "string"), value as invariant text]
        private static Dictionary<string, string[]> entries;
        private static string loadedPath;

        static PlayerPrefs()
        {
            Engine.Resetting += () =>
            {
                entries = null;
                loadedPath = null;
            };
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string[]> Entries
        {
            get
            {
                string path = FilePath;
                if (entries == null || loadedPath != path)
                {
                    loadedPath = path;
                    entries = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path))
                        : new Dictionary<string, string[]>();
                }
                return entries;
            }
        }

        public static bool HasKey(string key) => Entries.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Entries.TryGetValue(key, out var e) && e[0] == "int"
                ? int.Parse(e[1], CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Entries.TryGetValue(key, out var e) && e[0] == "float"
                ? float.Parse(e[1], CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Entries.TryGetValue(key, out var e) && e[0] == "string" ? e[1] : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "string", value ?? "");

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Entries));
        }

        private static void Set(string key, string kind, string text)
        {
            Entries[key] = new[] { kind, text };
            // Unlike this stub, Unity keeps changes from the Set methods in memory and writes them
            // to disk only when Save is called or the application quits.
            Save();
        }
    }
}
