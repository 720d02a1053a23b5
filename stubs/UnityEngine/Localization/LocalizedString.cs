// Stand-in for Unity Localization: a LocalizedString resolves to its entry key with its arguments formatted in; no table text exists here.
using System;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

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

        /// <summary>The locale to use instead of the selected one.</summary>
        public Locale LocaleOverride { get; set; }

        public AsyncOperationHandle<string> GetLocalizedStringAsync()
        {
            var op = new AsyncOp();
            op.Succeed(GetLocalizedString());
            return new AsyncOperationHandle<string>(op);
        }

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

        /// <summary>A table without a name fails to load.</summary>
        public AsyncOperationHandle<StringTable> GetTableAsync()
        {
            var op = new AsyncOp();
            if (string.IsNullOrEmpty(TableReference)) op.Fail("No table referenced.");
            else op.Succeed(new StringTable { TableCollectionName = TableReference });
            return new AsyncOperationHandle<StringTable>(op);
        }
    }
}
