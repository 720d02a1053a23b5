// Stand-in for Unity Localization settings: the available and selected locales (setting one fires the change event) and the string database, whose entries resolve to their keys.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public class Locale
    {
        public Locale(string identifier) => Identifier = identifier;

        public string Identifier { get; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        private readonly Dictionary<string, Locale> _locales = new Dictionary<string, Locale>();

        /// <summary>Every code is available (there are no tables to check it against).</summary>
        public Locale GetLocale(string code)
        {
            if (!_locales.TryGetValue(code, out Locale locale)) _locales[code] = locale = new Locale(code);
            return locale;
        }
    }

    public class LocalizedStringDatabase
    {
        public AsyncOperationHandle<string> GetLocalizedStringAsync(string table, string entry)
        {
            var op = new AsyncOp();
            op.Succeed(entry);
            return new AsyncOperationHandle<string>(op);
        }
    }

    public static class LocalizationSettings
    {
        static LocalizationSettings() => EngineLoop.Resetting += () => SelectedLocaleChanged = null;

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static event Action<Locale> SelectedLocaleChanged;

        public static AsyncOperationHandle InitializationOperation
        {
            get
            {
                var op = new AsyncOp();
                op.Succeed(null);
                return new AsyncOperationHandle(op);
            }
        }
    }
}
