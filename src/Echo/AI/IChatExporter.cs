using System.Collections.Generic;

namespace Echo.AI
{
    /// <summary>
    /// Saves the conversations of a playthrough.
    /// </summary>
    public interface IChatExporter
    {
        void Initialize(UserInOrganization user, Dictionary<ChatUser, List<ChatMessage>> messages);
        void DeInitialize();
        void Export(string playThroughIdentifier);
        void CreateBackup();
    }
}
