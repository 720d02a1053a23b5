using System;
using UnityEngine;

namespace Echo.Shared.TaggedGameObjects
{
    /// <summary>
    /// The scene object tagged "AI", which the AI characters are placed under.
    /// </summary>
    public static class AI
    {
        public const string Tag = "AI";

        public static T[] GetComponentsInChildren<T>()
        {
            GameObject root = GameObject.FindWithTag(Tag);
            return root == null ? Array.Empty<T>() : root.GetComponentsInChildren<T>();
        }
    }
}
