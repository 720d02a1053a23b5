// Stand-in for Unity Localization: a LocalizedString resolves to its entry key with its arguments formatted in; no table text exists here.
using System;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public string TableReference;
        public string TableEntryReference;

        public LocalizedString() { }

        public LocalizedString(string tableReference, string tableEntryReference)
        {
            TableReference = tableReference;
            TableEntryReference = tableEntryReference;
        }

        public object[] Arguments { get; set; }

        public string GetLocalizedString() => GetLocalizedString(Arguments ?? Array.Empty<object>());

        public string GetLocalizedString(params object[] arguments)
            => arguments == null || arguments.Length == 0 ? TableEntryReference : string.Format(TableEntryReference, arguments);
    }

    [Serializable]
    public class LocalizedStringTable
    {
        public string TableReference;

        public LocalizedStringTable() { }

        public LocalizedStringTable(string tableReference) => TableReference = tableReference;
    }
}
