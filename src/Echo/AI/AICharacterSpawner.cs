using System.Collections.Generic;
using System.Threading.Tasks;
using Echo.Scenario;
using OpenAI.Assistants;
using OpenAI.Threads;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// Brings the AI characters of the selected scenario into the scene once it has loaded: each
    /// gets its assistant (made the first time) and a new thread, and is placed at a spawn point
    /// under this object.
    /// </summary>
    public class AICharacterSpawner : MonoBehaviour
    {
        [SerializeField] private AILocalCharacterComponent _characterPrefab;
        [SerializeField] private Transform[] _spawnPoints;

        private readonly List<AILocalCharacterComponent> _characters = new();

        private void Start()
        {
            EchoExplore.ExploreStateChanged += OnExploreStateChanged;
        }

        private void OnDestroy()
        {
            EchoExplore.ExploreStateChanged -= OnExploreStateChanged;
        }

        private async void OnExploreStateChanged(ExploreState state)
        {
            if (state == ExploreState.FINISHED_LOADING_SCENARIO)
            {
                await SpawnCharactersAsync(EchoExplore.scenario.SelectedScenario);
            }
            else if (state == ExploreState.UNLOADING_SCENARIO)
            {
                foreach (AILocalCharacterComponent character in _characters)
                {
                    Destroy(character.gameObject);
                }
                _characters.Clear();
            }
        }

        public async Task SpawnCharactersAsync(ScenarioData scenario)
        {
            AISystem aiSystem = EchoApp.GetSharedSystem<AISystem>();
            List<AICharacterData> characters = scenario.scenarioContent.aiCharacters;
            for (int i = 0; i < characters.Count; i++)
            {
                AICharacterData character = characters[i];
                AssistantResponse assistant = aiSystem.TryGetAssistantId(character.characterIdentifier, out string assistantId)
                    ? await aiSystem.OpenAIClient.AssistantsEndpoint.RetrieveAssistantAsync(assistantId)
                    : await aiSystem.CreateAssistantAsync(EchoExplore.CurrentUser, scenario, character);
                ThreadResponse thread = await aiSystem.CreateThreadAsync(assistant);
                var sessionData = new AICharacterSessionData
                {
                    characterName = character.characterContent.name,
                    assistantId = assistant.Id,
                    threadId = thread.Id,
                    voiceId = character.characterContent.voiceIdentifier,
                    language = character.characterContent.language,
                };

                Transform spawnPoint = _spawnPoints[i % _spawnPoints.Length];
                AILocalCharacterComponent spawned = Instantiate(_characterPrefab, spawnPoint.position, spawnPoint.rotation, transform);
                _characters.Add(spawned);
                spawned.OnLocalInstantiate(assistant, character, sessionData);
            }
        }
    }
}
