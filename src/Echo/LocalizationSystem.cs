using System.Globalization;

namespace Echo
{
    /// <summary>
    /// Turns a session's language code ("en", "nl", "de", ...) into the identifiers the
    /// localization and the speech recognizer use: the tag of the language as spoken in its
    /// main region.
    /// </summary>
    public static class LocalizationSystem
    {
        /// <summary>
        /// The locale identifier of Unity Localization.
        /// </summary>
        public static string IdentifierFromISO639(string iso639)
        {
            return IdentifierFromBCP47(iso639);
        }

        /// <summary>
        /// The BCP-47 tag a speech recognizer takes; a session without a language speaks English.
        /// </summary>
        public static string IdentifierFromBCP47(string language)
        {
            return CultureInfo.CreateSpecificCulture(language ?? "en").Name;
        }
    }
}
