using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// Reads a parameter's editor settings from its fields. "wildcards" and "keyvaluepairs" map
    /// the text shown in a dropdown to the value stored.
    /// </summary>
    public static class ParameterUtility
    {
        public static bool GetConfigurable(ParameterData data)
        {
            return data.fields.Value<bool?>("configurable") ?? false;
        }

        public static ParameterDataType GetDataType(ParameterData data)
        {
            return Enum.TryParse(data.fields.Value<string>("type"), true, out ParameterDataType type) ? type : ParameterDataType.STRING;
        }

        public static bool UsesWildcardConfiguration(ParameterData data) => data.fields.ContainsKey("wildcards");

        public static bool UsesKeyValuePairConfiguration(ParameterData data) => data.fields.ContainsKey("keyvaluepairs");

        public static bool UsesEnumValues(ParameterData data) => data.fields.ContainsKey("enumvalues");

        public static bool GetUsesMediaBrowser(ParameterData data) => GetMediaUsage(data) != ParameterMediaUsage.NONE;

        public static ParameterMediaUsage GetMediaUsage(ParameterData data)
        {
            return Enum.TryParse(data.fields.Value<string>("mediausage"), true, out ParameterMediaUsage usage) ? usage : ParameterMediaUsage.NONE;
        }

        public static string[] GetWildcardDropdownOptions(ParameterData data, ParameterDataType dataType)
        {
            return GetTexts(data, "wildcards").ToArray();
        }

        public static IEnumerable<string> GetKeyValuePairDropdownOptions(ParameterData data)
        {
            return GetTexts(data, "keyvaluepairs");
        }

        private static IEnumerable<string> GetTexts(ParameterData data, string field)
        {
            return ((JObject)data.fields[field]).Properties().Select(property => property.Name);
        }

        /// <summary>
        /// The stored value of a shown text, or the text itself when the field does not list it.
        /// </summary>
        internal static string ToValue(ParameterData data, string field, string text)
        {
            return ((JObject)data.fields[field]).Value<string>(text) ?? text;
        }

        /// <summary>
        /// The shown text of a stored value, or the value itself when the field does not list it.
        /// </summary>
        internal static string ToText(ParameterData data, string field, string value)
        {
            return ((JObject)data.fields[field]).Properties().FirstOrDefault(property => property.Value.Value<string>() == value)?.Name ?? value;
        }

        /// <summary>
        /// The first configurable parameter at or after the index; otherwise the first configurable one.
        /// </summary>
        public static ParameterData GetFirstConfigurableParameter(this List<ParameterData> parameters, int index)
        {
            return GetFirstFrom(parameters, index, GetConfigurable);
        }

        internal static T GetFirstFrom<T>(IList<T> items, int index, Func<T, bool> predicate)
        {
            return items.Skip(index).Where(predicate).Concat(items.Where(predicate)).FirstOrDefault();
        }
    }
}
