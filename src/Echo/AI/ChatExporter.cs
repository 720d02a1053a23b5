/*
 * Initialize must come before Export or CreateBackup, because both read the stored user and
 * messages; DeInitialize drops them again. Both outputs come from ToJson, so the backend
 * transcript and the cached backup have the same shape, apart from the playthrough id that only
 * the export adds.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Networking;
using Newtonsoft.Json.Linq;

namespace Echo.AI
{
    /// <summary>
    /// Saves the conversations of a playthrough to the backend, and keeps a copy in the user's
    /// cache before the board is cleared.
    /// </summary>
    public class ChatExporter : IChatExporter
    {
        private const string BACKUP_FILE_NAME = "ChatBackup.json";

        private UserInOrganization _user;
        /// <summary>
        /// Refers to the dictionary the caller passed rather than a copy, so messages added after
        /// Initialize are exported too.
        /// </summary>
        private Dictionary<ChatUser, List<ChatMessage>> _messages;

        public void Initialize(UserInOrganization user, Dictionary<ChatUser, List<ChatMessage>> messages)
        {
            _user = user;
            _messages = messages;
        }

        public void DeInitialize()
        {
            _user = null;
            _messages = null;
        }

        public void Export(string playThroughIdentifier)
        {
            JObject transcript = ToJson();
            // The playthrough id is added to the root object next to "conversations".
            transcript["playThroughIdentifier"] = playThroughIdentifier;
            // Runs on the chat system's coroutine runner, since this class is not a MonoBehaviour;
            // the empty callback ignores the result.
            EchoApp.GetSharedSystem<AIChatSystem>().StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Post(_user, transcript, "ExportChatTranscript"), _ => { }));
        }

        public void CreateBackup()
        {
            EchoApp.GetSharedSystem<CacheSystem>().StoreTextToCache(_user, ToJson().ToString(), BACKUP_FILE_NAME, true);
        }

        private JObject ToJson()
        {
            // Each dictionary entry becomes one conversation, named by its key user, for example
            // {"character":"Guide","messages":[{"user":"Player","text":"Hi"}]}.
            return new JObject
            {
                ["conversations"] = new JArray(_messages.Select(conversation => new JObject
                {
                    ["character"] = conversation.Key.userName,
                    ["messages"] = new JArray(conversation.Value.Select(message => new JObject { ["user"] = message.user.userName, ["text"] = message.text })),
                })),
            };
        }
    }
}
