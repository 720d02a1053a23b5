/*
 * Keeps a list of strings in PlayerPrefs as one string per key, with the entries joined by ';'.
 */
using UnityEngine;

namespace Echo
{
    public static class PlayerPrefUtility
    {
        private const char Separator = ';';

        /// <summary>
        /// Adds the value to the list kept under the key.
        /// </summary>
        public static void AddString(string key, string value)
        {
            string values = PlayerPrefs.GetString(key, string.Empty);
            // For example, a missing key becomes "a", and adding "b" then gives "a;b". A value
            // that contains ';' will split when the list is read.
            PlayerPrefs.SetString(key, values.Length == 0 ? value : values + Separator + value);
            PlayerPrefs.Save();
        }

        public static bool TryGetString(string key, out string value)
        {
            value = PlayerPrefs.GetString(key, null);
            // When the key is missing, this returns false and value is null.
            return PlayerPrefs.HasKey(key);
        }
    }
}
