// Stand-in for UnityEngine.PlayerPrefs: the player's stored settings, kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Prefs live in memory until each engine reset; Save writes nothing, unlike Unity's.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();

        static PlayerPrefs() => EngineLoop.Resetting += s_Values.Clear;

        public static bool HasKey(string key) => s_Values.ContainsKey(key);

        public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value) => s_Values[key] = value;

        public static void Save() { }
    }
}
