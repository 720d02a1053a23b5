using System.Collections;
using System.Text;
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

        /// <summary>
        /// Appends the localized string to the builder once it is available.
        /// </summary>
        public static IEnumerator AppendLocalizedString(StringBuilder builder, LocalizedString localizedString)
        {
            builder.Append(localizedString.GetLocalizedString());
            yield break;
        }

        /// <summary>
        /// Appends the localized string to the text once it is available.
        /// </summary>
        public static IEnumerator AppendLocalizedStringRoutine(this TMP_Text text, LocalizedString localizedString)
        {
            text.text += localizedString.GetLocalizedString();
            yield break;
        }
    }
}
