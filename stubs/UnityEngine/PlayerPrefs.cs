// Stand-in for the Unity engine's PlayerPrefs: values kept in memory and in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Small named values kept between runs (in "PlayerPrefs.json" under <see cref="Application.persistentDataPath"/>).
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (PlayerPrefs.values == null)
                {
                    PlayerPrefs.values = File.Exists(PlayerPrefs.FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PlayerPrefs.FilePath))
                        : new Dictionary<string, string>();
                }

                return PlayerPrefs.values;
            }
        }

        /// <summary>Returns the int stored at <paramref name="key"/>, or 0.</summary>
        public static int GetInt(string key)
        {
            return PlayerPrefs.GetInt(key, 0);
        }

        /// <summary>Returns the int stored at <paramref name="key"/>, or <paramref name="defaultValue"/>.</summary>
        public static int GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.Values.TryGetValue(key, out string text) && int.TryParse(text, out int value) ? value : defaultValue;
        }

        /// <summary>Stores an int at <paramref name="key"/>.</summary>
        public static void SetInt(string key, int value)
        {
            PlayerPrefs.Set(key, value.ToString());
        }

        /// <summary>Returns the string stored at <paramref name="key"/>, or the empty string.</summary>
        public static string GetString(string key)
        {
            return PlayerPrefs.Values.TryGetValue(key, out string value) ? value : string.Empty;
        }

        /// <summary>Stores a string at <paramref name="key"/>.</summary>
        public static void SetString(string key, string value)
        {
            PlayerPrefs.Set(key, value);
        }

        /// <summary>Forgets the values held in memory; they are read again from the file when next needed.</summary>
        internal static void ClearMemory()
        {
            PlayerPrefs.values = null;
        }

        private static void Set(string key, string value)
        {
            PlayerPrefs.Values[key] = value;
            File.WriteAllText(PlayerPrefs.FilePath, JsonSerializer.Serialize(PlayerPrefs.Values));
        }
    }
}
