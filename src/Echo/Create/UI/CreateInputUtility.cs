/*
 * Maps a parameter's data type to an input field content type: FLOAT gets decimal input, INT gets
 * integer input, and every other type gets standard text. Each text-value conversion is routed to
 * ParameterUtility under the key 'wildcards' or 'keyvaluepairs'.
 */
using Echo.Scenario;
using TMPro;

namespace Echo.Create.UI
{
    /// <summary>
    /// Input rules for parameter values, and the conversions between the texts a dropdown shows
    /// for wildcards and key-value pairs and the values stored.
    /// </summary>
    public static class CreateInputUtility
    {
        public static InputFieldConfiguration GetInputFieldConfiguration(ParameterDataType dataType)
        {
            return new InputFieldConfiguration
            {
                contentType = dataType switch
                {
                    ParameterDataType.FLOAT => TMP_InputField.ContentType.DecimalNumber,
                    ParameterDataType.INT => TMP_InputField.ContentType.IntegerNumber,
                    _ => TMP_InputField.ContentType.Standard,
                }
            };
        }

        public static string ConvertActualValueToWildcardText(ParameterData data, ParameterDataType dataType, string actualValue)
        {
            // The wildcard and key-value pair conversions differ only in the key passed, so both
            // directions of a pair must use the same key to round-trip.
            return ParameterUtility.ToText(data, "wildcards", actualValue);
        }

        public static string ConvertWildCardTextToActualValue(ParameterData data, ParameterDataType dataType, string wildcardText)
        {
            return ParameterUtility.ToValue(data, "wildcards", wildcardText);
        }

        public static string ConvertActualValueToKeyValuePairText(ParameterData data, string actualValue)
        {
            return ParameterUtility.ToText(data, "keyvaluepairs", actualValue);
        }

        public static string ConvertKeyValuePairTextToActualValue(ParameterData data, string displayText)
        {
            return ParameterUtility.ToValue(data, "keyvaluepairs", displayText);
        }
    }
}
