using UnityEngine;

namespace Echo.Shared.TaggedGameObjects
{
    internal static class TaggedObject
    {
        /// <returns>Default when no object has the tag or the component.</returns>
        public static T GetComponent<T>(string tag, bool includeChildren)
        {
            GameObject tagged = GameObject.FindWithTag(tag);
            if (tagged == null)
            {
                return default;
            }
            return includeChildren ? tagged.GetComponentInChildren<T>(true) : tagged.GetComponent<T>();
        }
    }
}
