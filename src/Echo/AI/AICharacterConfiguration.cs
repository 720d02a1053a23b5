using System;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// How an avatar type is shown in lists: its name and picture.
    /// </summary>
    [Serializable]
    public struct AICharacterConfiguration
    {
        public AICharacterType type;
        public string displayName;
        public Sprite sprite;
    }
}
