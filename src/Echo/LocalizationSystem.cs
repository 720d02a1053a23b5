namespace Echo
{
    /// <summary>
    /// Turns a session's language code ("en", "nl") into the identifiers the localization and the
    /// speech recognizer use.
    /// </summary>
    public static class LocalizationSystem
    {
        /// <summary>
        /// The locale identifier of Unity Localization.
        /// </summary>
        public static string IdentifierFromISO639(string iso639)
        {
            return iso639 switch
            {
                "nl" => "nl-NL",
                _ => "en",
            };
        }

        /// <summary>
        /// The BCP-47 tag a speech recognizer takes.
        /// </summary>
        public static string IdentifierFromBCP47(string language)
        {
            return language switch
            {
                "nl" => "nl-NL",
                _ => "en-US",
            };
        }
    }
}
