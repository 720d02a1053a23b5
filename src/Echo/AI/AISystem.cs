using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElevenLabs;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenAI;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// The AI services of the app: the OpenAI clients (chat and assistants) and the ElevenLabs
    /// client (voices), set up with the credentials the organisation's feature keys unlock, and
    /// the organisation's voices and assistants.
    /// </summary>
    public class AISystem : EchoSystem
    {
        private const string CHAT_CREDENTIALS_FUNCTION = "GetAIChatCredentials";
        private const string VOICE_CREDENTIALS_FUNCTION = "GetAIVoiceCredentials";

        [SerializeField] private string _apiUrl;
        [SerializeField] private AssistantSettings _settings;

        private readonly Dictionary<string, string> _assistantIds = new();

        public AssistantSettings Settings => _settings;

        public OpenAIClient OpenAIClient { get; private set; }

        /// <summary>
        /// The OpenAI client of the organisation's Azure deployment, for chat completions.
        /// </summary>
        public OpenAIClient AzureGPT4Client { get; private set; }

        public ElevenLabsClient ElevenLabsClient { get; private set; }

        public bool InitializedOpenAI => OpenAIClient != null;

        public bool InitializedElevenLabs => ElevenLabsClient != null;

        public AICharacterVoice[] LoadedVoiceData { get; private set; } = Array.Empty<AICharacterVoice>();

        /// <summary>
        /// The assistant made for an AI character, by the character's identifier.
        /// </summary>
        public bool TryGetAssistantId(string characterIdentifier, out string assistantId)
        {
            return _assistantIds.TryGetValue(characterIdentifier, out assistantId);
        }

        public async void InitializeOpenAI(UserInOrganization user, Action<RequestResult> callback)
        {
            callback(await InitializeOpenAIAsync(user.ai_chat_feature_key));
        }

        /// <summary>
        /// Fetches the chat credentials the feature key unlocks and creates the OpenAI clients.
        /// </summary>
        public async Task<RequestResult> InitializeOpenAIAsync(string aiChatKey)
        {
            DataRequestResult<string> credentials = await BackendRequest.SendAsync(AzureFunctionsRequest.Get("{}", _apiUrl + CHAT_CREDENTIALS_FUNCTION, aiChatKey));
            if (!credentials.success)
            {
                return RequestResult.CreateError(credentials.error);
            }

            JObject keys = JObject.Parse(credentials.data);
            OpenAIClient = new OpenAIClient(new OpenAIAuthentication((string)keys["apiKey"]));
            AzureGPT4Client = new OpenAIClient(new OpenAIAuthentication((string)keys["azureApiKey"]), new OpenAISettings((string)keys["azureDomain"]));
            return RequestResult.CreateSuccess();
        }

        /// <summary>
        /// Fetches the voice credentials the feature key unlocks and creates the ElevenLabs client.
        /// </summary>
        public async void InitializeElevenLabs(UserInOrganization user, Action<RequestResult> callback)
        {
            DataRequestResult<string> credentials = await BackendRequest.SendAsync(AzureFunctionsRequest.Get("{}", _apiUrl + VOICE_CREDENTIALS_FUNCTION, user.ai_voice_feature_key));
            if (credentials.success)
            {
                ElevenLabsClient = new ElevenLabsClient(new ElevenLabsAuthentication((string)JObject.Parse(credentials.data)["apiKey"]));
            }
            callback(credentials.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(credentials.error));
        }

        public void DownloadVoiceData(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetAIVoiceList"), result =>
            {
                if (result.success)
                {
                    LoadedVoiceData = JsonConvert.DeserializeObject<AICharacterVoice[]>(result.data);
                }
                callback(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error));
            }));
        }

        /// <summary>
        /// Which assistant was made for each of the organisation's AI characters.
        /// </summary>
        public void DownloadAssistantData(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetAIAssistantList"), result =>
            {
                if (result.success)
                {
                    foreach (JToken assistant in JArray.Parse(result.data))
                    {
                        _assistantIds[(string)assistant["characterIdentifier"]] = (string)assistant["assistantId"];
                    }
                }
                callback(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error));
            }));
        }

        /// <summary>
        /// Deletes the assistants made for the characters, as their scenario is deleted.
        /// </summary>
        public IEnumerator DeleteAssistantsOfAICharacters(List<AICharacterData> characters)
        {
            foreach (AICharacterData character in characters)
            {
                if (!TryGetAssistantId(character.characterIdentifier, out string assistantId)) continue;
                Task<bool> deletion = OpenAIClient.AssistantsEndpoint.DeleteAssistantAsync(assistantId);
                yield return new WaitUntil(() => deletion.IsCompleted);
                _assistantIds.Remove(character.characterIdentifier);
            }
        }
    }
}
