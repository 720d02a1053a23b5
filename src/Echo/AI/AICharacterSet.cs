/*
 * An editor-created asset that holds character configurations and looks one up by character type,
 * either returning a default with a warning or reporting success through a bool.
 */
using UnityEngine;

namespace Echo.AI
{
    [CreateAssetMenu(fileName = "AICharacterSet", menuName = "Scriptable Objects/AICharacterSet")]
    public class AICharacterSet : ScriptableObject
    {
        [SerializeField] private AICharacterConfiguration[] _configurations;

        public AICharacterConfiguration GetConfiguration(AICharacterType type)
        {
            // A linear scan, so with duplicate types the first matching entry wins.
            foreach (AICharacterConfiguration configuration in _configurations)
            {
                if (configuration.type == type)
                {
                    return configuration;
                }
            }

            Debug.LogWarning(
                $"[{nameof(AICharacterSet)}] Configuration for type {type} not found. Returning default configuration.");
            // Callers cannot tell this default from a real entry; TryGetConfiguration reports the
            // miss instead.
            return default;
        }

        public bool TryGetConfiguration(AICharacterType type, out AICharacterConfiguration configuration)
        {
            foreach (AICharacterConfiguration c in _configurations)
            {
                if (c.type == type)
                {
                    configuration = c;
                    return true;
                }
            }

            configuration = default;
            return false;
        }
    }
}
