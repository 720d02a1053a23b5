/*
 * Inspector-editable asset that holds a subscription key and a region string.
 */
using UnityEngine;

namespace Echo.AI
{
    [CreateAssetMenu(fileName = "AzureAIFoundrySettings", menuName = "Scriptable Objects/AzureAIFoundrySettings")]
    public class AzureAIFoundrySettings : ScriptableObject
    {
        public string subscriptionKey;
        public string region;
    }
}
