using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElevenLabs;
using Echo.Scenario;
using Echo.Networking;
using Echo.Shared.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenAI;
using OpenAI.Assistants;
using OpenAI.Threads;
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
        /// When the day's AI interactions are counted anew: the next midnight.
        /// </summary>
        public static DateTime GetInteractionRefreshTime()
        {
            return DateTime.Today.AddDays(1);
        }

        /// <summary>
        /// The name an assistant gets, telling whose character in which scenario it is.
        /// </summary>
        public static string FormatAssistantName(string organization, string scenarioTitle, string characterIdentifier)
        {
            return $"{organization}_{scenarioTitle}_{characterIdentifier}";
        }

        public Task<ElevenLabs.Voices.Voice> LoadVoiceByIdAsync(string voiceId)
        {
            return ElevenLabsClient.VoicesEndpoint.GetVoiceAsync(voiceId);
        }

        public Task<AssistantResponse> CreateAssistantTask(CreateAssistantRequest request)
        {
            return OpenAIClient.AssistantsEndpoint.CreateAssistantAsync(request);
        }

        public Task<ThreadResponse> CreateThreadAsync(AssistantResponse assistant)
        {
            return OpenAIClient.ThreadsEndpoint.CreateThreadAsync();
        }

        public Task<bool> DeleteThreadAsync(string threadId)
        {
            return OpenAIClient.ThreadsEndpoint.DeleteThreadAsync(threadId);
        }

        public Task<bool> DeleteAssistantAsync(string assistantId)
        {
            return OpenAIClient.AssistantsEndpoint.DeleteAssistantAsync(assistantId);
        }

        /// <summary>
        /// Creates the assistant of an AI character in a scenario, instructed with who the
        /// character is and what it knows.
        /// </summary>
        public Task<AssistantResponse> CreateAssistantAsync(UserInOrganization user, ScenarioData scenario, AICharacterData character)
        {
            AICharacterContent content = character.characterContent;
            InteractableData[] knownInteractables = content.knowledgeType == InteractableKnowledgeType.SCENARIO
                ? scenario.scenarioContent.interactables.ToArray()
                : EchoApp.GetSharedSystem<InteractableSystem>().GetLoadedInteractables();
            CreateAssistantRequest request = new AssistantBuilder(FormatAssistantName(user.organization, scenario.scenarioContent.meta.title, character.characterIdentifier), _settings)
                .SetName(content.name)
                .SetBackstory(content.backstory, content.language)
                .SetPersonality(content.personality)
                .SetLanguage(content.language)
                .SetAllActionTypes()
                .SetScenarioKnowledge(scenario)
                .SetInteractableKnowledge(content.knowledgeType, knownInteractables)
                .Build();
            return CreateAssistantTask(request);
        }

        /// <returns>Null while the clients are not set up.</returns>
        public VoiceExchangeRunner GetRunner(UserInOrganization user, AssistantResponse assistant, AudioClip recording, AICharacterSessionData sessionData)
        {
            return InitializedOpenAI && InitializedElevenLabs ? new VoiceExchangeRunner(assistant, this, sessionData, recording) : null;
        }

        /// <returns>Null while the OpenAI client is not set up.</returns>
        public TextExchangeRunner GetRunner(AssistantResponse assistant, string text, AICharacterSessionData sessionData)
        {
            return InitializedOpenAI ? new TextExchangeRunner(OpenAIClient, sessionData, text) : null;
        }

        /// <summary>
        /// A runner that has the character explain an interactable, in the character's language.
        /// </summary>
        /// <returns>Null while the clients are not set up.</returns>
        public ExplanationRunner GetRunner(AssistantResponse assistant, InteractableComponent interactable, AICharacterComponent character, ConversationType type)
        {
            if (!InitializedOpenAI || !InitializedElevenLabs)
            {
                return null;
            }

            InteractableInstance instance = interactable.Instance;
            string systemMessage = $"You are {character.CharacterData.characterContent.name}. Answer in the language with the code '{character.SessionData.language}', in a few spoken sentences.";
            string userMessage = $"Explain what the {instance.Title} is and how it is used. {instance.Description}";
            return new ExplanationRunner(assistant, this, userMessage, systemMessage, type, character.SessionData);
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
