using UnityEngine;

namespace Echo.Utilities
{
    /// <summary>
    /// Callbacks for object pools of UI rows.
    /// </summary>
    public static class ObjectPoolCallback
    {
        /// <summary>
        /// Shows a row taken from the pool after the rows already shown, so rows appear in the
        /// order they are requested.
        /// </summary>
        public static void Enable(GameObject instance)
        {
            instance.transform.SetAsLastSibling();
            instance.SetActive(true);
        }
    }
}
