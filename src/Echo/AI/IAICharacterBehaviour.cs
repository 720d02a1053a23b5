using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// A part of an AI character that takes part in its life: set up with the character's skin,
    /// then told when conversations start and end and when the character stops.
    /// </summary>
    public interface IAICharacterBehaviour
    {
        bool IsBusy { get; }
        bool IsInitializing { get; }
        void OnInitialize(GameObject skin);
        void OnConversationStart(PlayerConversationBehaviour player);
        void OnConversationEnd();
        void OnStopBehaviour();
    }
}
