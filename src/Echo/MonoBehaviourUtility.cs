using UnityEngine;

namespace Echo
{
    public static class MonoBehaviourUtility
    {
        /// <summary>
        /// Stops the coroutine if it runs and clears the reference, which callers read as "not
        /// running".
        /// </summary>
        public static void CleanupCoroutine(MonoBehaviour owner, ref Coroutine routine)
        {
            if (routine != null)
            {
                owner.StopCoroutine(routine);
                routine = null;
            }
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }
    }
}
