using Photon.Realtime;

namespace Echo.AI
{
    /// <summary>
    /// A part of a character shared in a team session: told when another player takes the
    /// character over, and asked whether it may be taken over for a conversation.
    /// </summary>
    public interface IAIMultiplayerBehaviour
    {
        void OnOwnerChanged(Player newOwner, Player previousOwner);
        bool CanBeTakenOverForConversation();
    }
}
