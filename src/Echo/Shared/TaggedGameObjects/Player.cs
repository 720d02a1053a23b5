using UnityEngine;

namespace Echo.Shared.TaggedGameObjects
{
    /// <summary>
    /// The scene object tagged "Player": the local player.
    /// </summary>
    public static class Player
    {
        public const string Tag = "Player";

        /// <param name="includeChildren">Whether the player's children are searched too.</param>
        public static T GetComponent<T>(bool includeChildren)
        {
            return TaggedObject.GetComponent<T>(Tag, includeChildren);
        }
    }
}
