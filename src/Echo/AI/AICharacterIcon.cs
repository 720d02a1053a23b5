using System;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// The icon of an avatar type.
    /// </summary>
    [Serializable]
    public struct AICharacterIcon
    {
        public string displayName;
        public AICharacterType type;
        public Sprite icon;
    }
}
