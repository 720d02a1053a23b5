// Stand-in for Unity Localization's settings: initialisation is done at once, the string database resolves an entry to its key, and setting the selected locale raises the change event.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        private static Locale s_SelectedLocale;

        static LocalizationSettings() => EngineLoop.Resetting += () =>
        {
            SelectedLocaleChanged = null;
            s_SelectedLocale = null;
        };

        public static event Action<Locale> SelectedLocaleChanged;

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get
            {
                var op = new AsyncOp();
                op.Succeed(new LocalizationSettings());
                return new AsyncOperationHandle<LocalizationSettings>(op);
            }
        }

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static Locale SelectedLocale
        {
            get => s_SelectedLocale;
            set
            {
                s_SelectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalizedStringDatabase
    {
        public AsyncOperationHandle<string> GetLocalizedStringAsync(string tableReference, string tableEntryReference)
            => new LocalizedString(tableReference, tableEntryReference).GetLocalizedStringAsync();
    }
}
