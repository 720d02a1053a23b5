/*
 * Parses a JSON action-and-object pair into this struct, logging and returning false on failure
 * instead of throwing.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Echo.AI
{
    public struct AICharacterAction
    {
        public string action;
        public string objectName;

        public static bool TryParse(string json, out AICharacterAction action)
        {
            action = new AICharacterAction();
            // Every backslash is stripped before parsing, so escaped quotes such as \" become
            // plain quotes.
            if (json.Contains('\\'))
            {
                json = json.Replace("\\", string.Empty);
            }

            try
            {
                action = JsonConvert.DeserializeObject<AICharacterAction>(json);
                return true;
            }
            catch
            {
                Debug.LogError($"Failed to deserialize AICharacterAction from json: {json}");
                return false;
            }
        }
    }
}
