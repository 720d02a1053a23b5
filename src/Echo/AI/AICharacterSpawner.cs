/*
 * Spawning and teardown share the _characters list: a finished scenario load fills it and an
 * unloading scenario destroys and empties it. For each character in the scenario the spawner
 * resolves an assistant, opens a thread, bundles the ids into session data and then instantiates
 * either a local prefab or a Photon-networked one. In a shared session only the master client
 * reaches that loop, so on other clients the list stays empty and unloading destroys nothing
 * there.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Echo.Scenario;
using OpenAI.Assistants;
using OpenAI.Threads;
using Photon.Pun;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// Brings the AI characters of the selected scenario into the scene once it has loaded: each
    /// gets its assistant (made the first time) and a new thread, and is placed at a spawn point
    /// under this object. In a team session the master client spawns the shared characters through
    /// Photon, and the other clients get them from there.
    /// </summary>
    public class AICharacterSpawner : MonoBehaviour
    {
        /// <summary>
        /// Prefab instantiated directly when the session is not shared.
        /// </summary>
        [SerializeField] private AILocalCharacterComponent _characterPrefab;
        /// <summary>
        /// The addressable key of the character prefab of team sessions.
        /// </summary>
        [SerializeField] private string _networkedCharacterPrefabKey;
        /// <summary>
        /// Must hold at least one point whenever a scenario has characters, because the index is
        /// taken modulo its length: with 5 characters and 2 points, characters 0, 2 and 4 share
        /// point 0.
        /// </summary>
        [SerializeField] private Transform[] _spawnPoints;

        /// <summary>
        /// Only the characters this client spawned, so unloading can destroy them.
        /// </summary>
        private readonly List<AILocalCharacterComponent> _characters = new();

        private void Start()
        {
            // Paired with the unsubscribe in OnDestroy so the static event keeps no handler of a
            // destroyed spawner.
            EchoExplore.ExploreStateChanged += OnExploreStateChanged;
        }

        private void OnDestroy()
        {
            EchoExplore.ExploreStateChanged -= OnExploreStateChanged;
        }

        /// <summary>
        /// Async void because it is an event handler; a failure while spawning is not returned to
        /// the caller that raised the event.
        /// </summary>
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
                    // Networked characters go through PhotonNetwork.Destroy so their copies on the
                    // other clients are removed too; local ones only exist here.
                    if (character is AIMultiplayerCharacterComponent)
                        PhotonNetwork.Destroy(character.gameObject);
                    else
                        Destroy(character.gameObject);
                }
                // Emptied so the next scenario starts with no stale entries.
                _characters.Clear();
            }
        }

        public async Task SpawnCharactersAsync(ScenarioData scenario)
        {
            bool isShared = EchoApp.ShouldSynchronizeClients();
            // Other clients build their copies in OnPhotonInstantiate from the data the master
            // sends.
            if (isShared && !PhotonNetwork.IsMasterClient)
            {
                return;
            }

            AISystem aiSystem = EchoApp.GetSharedSystem<AISystem>();
            List<AICharacterData> characters = scenario.scenarioContent.aiCharacters;
            for (int i = 0; i < characters.Count; i++)
            {
                AICharacterData character = characters[i];
                // A known assistant id for the character identifier is reused; only unknown
                // characters get a newly created assistant.
                AssistantResponse assistant = aiSystem.TryGetAssistantId(character.characterIdentifier, out string assistantId)
                    ? await aiSystem.OpenAIClient.AssistantsEndpoint.RetrieveAssistantAsync(assistantId)
                    : await aiSystem.CreateAssistantAsync(EchoExplore.CurrentUser, scenario, character);
                // Every spawn opens a new thread, even for a reused assistant, so each playthrough
                // has its own conversation.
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
                if (isShared)
                {
                    object[] data = AIMultiplayerCharacterComponent.GetInstantiationData(assistant, character, sessionData);
                    // The serialized assistant, character and session data travel with the
                    // instantiation, which is how the other clients set up their copies.
                    GameObject shared = PhotonNetwork.Instantiate(_networkedCharacterPrefabKey, spawnPoint.position, spawnPoint.rotation, 0, data);
                    shared.transform.SetParent(transform);
                    _characters.Add(shared.GetComponent<AIMultiplayerCharacterComponent>());
                    // Skips the local instantiation below.
                    continue;
                }

                AILocalCharacterComponent spawned = Instantiate(_characterPrefab, spawnPoint.position, spawnPoint.rotation, transform);
                _characters.Add(spawned);
                // The local path sets the character up directly, as Photon's instantiation
                // callback does for networked copies.
                spawned.OnLocalInstantiate(assistant, character, sessionData);
            }
        }
    }
}
