/*
 * Compares two JSON values under an operator: both are read as numbers where possible, otherwise
 * as invariant-culture text ignoring case.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    public static class JValueUtility
    {
        /// <summary>
        /// Numbers (or texts of numbers) compare by value, anything else by its text, ignoring
        /// case, so true equals "True". False when either value is missing.
        /// </summary>
        public static bool CompareValues(JValue current, JValue value, ComparisonOperator comparison)
        {
            if (current == null || value == null)
            {
                return false;
            }

            // The single & runs both TryGetNumber calls, so a and b are both assigned before use;
            // for example "10" against 9.5 parses both, gives 1, and GREATER_THAN holds.
            int order = TryGetNumber(current, out double a) & TryGetNumber(value, out double b)
                ? a.CompareTo(b)
                : string.Compare(GetText(current), GetText(value), StringComparison.OrdinalIgnoreCase);
            // Any operator not listed yields false.
            return comparison switch
            {
                ComparisonOperator.EQUAL => order == 0,
                ComparisonOperator.NOT_EQUAL => order != 0,
                ComparisonOperator.GREATER_THAN => order > 0,
                ComparisonOperator.LESS_THAN => order < 0,
                _ => false,
            };
        }

        private static string GetText(JValue value)
        {
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private static bool TryGetNumber(JValue value, out double number)
        {
            number = 0;
            // Booleans and other token types never count as numbers, so true and 1 compare as the
            // texts "True" and "1".
            return value.Type is JTokenType.Integer or JTokenType.Float or JTokenType.String
                && double.TryParse(GetText(value), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
