// Stand-in for Unity Localization string tables: a table loads at once, and each entry resolves to its key.

namespace UnityEngine.Localization.Tables
{
    public class StringTable
    {
        public string TableCollectionName { get; internal set; }

        public StringTableEntry GetEntry(string key) => string.IsNullOrEmpty(key) ? null : new StringTableEntry(key);
    }

    public class StringTableEntry
    {
        private readonly string _key;

        internal StringTableEntry(string key) => _key = key;

        public string GetLocalizedString() => _key;
    }
}
