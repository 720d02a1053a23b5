using TMPro;
using UnityEngine.Localization;

namespace Echo
{
    public static class LocalizationUtility
    {
        /// <summary>
        /// Shows the localized string in the text.
        /// </summary>
        public static void SetLocalizedString(this TMP_Text text, LocalizedString localizedString)
        {
            text.text = localizedString.GetLocalizedString();
        }
    }
}
