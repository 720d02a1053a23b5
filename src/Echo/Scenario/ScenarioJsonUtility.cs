using System;
using System.Text;
using Newtonsoft.Json;

namespace Echo.Scenario
{
    /// <summary>
    /// Parses the JSON lists the backend returns. Empty text gives an empty list.
    /// </summary>
    public static class ScenarioJsonUtility
    {
        public static InteractableData[] GetInteractableListFromJson(string json)
        {
            return FromJsonArray<InteractableData>(json);
        }

        public static InteractableGroup[] GetInteractableGroupsFromJson(string json)
        {
            return FromJsonArray<InteractableGroup>(json);
        }

        public static InteractableCreateData[] GetInteractableCreateDataFromJson(string json)
        {
            return FromJsonArray<InteractableCreateData>(json);
        }

        /// <summary>
        /// Reads what was sent as the UTF-8 bytes of its JSON.
        /// </summary>
        public static T DeserializeBytesTo<T>(byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }

        private static T[] FromJsonArray<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? Array.Empty<T>() : JsonConvert.DeserializeObject<T[]>(json);
        }
    }
}
