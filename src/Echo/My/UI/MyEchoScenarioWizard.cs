using System;
using System.Collections;
using System.Collections.Generic;
using Echo.AI;
using Echo.Scenario;
using ElevenLabs;
using ElevenLabs.TextToSpeech;
using ElevenLabs.Voices;
using Newtonsoft.Json;
using UnityEngine;

namespace Echo.My.UI
{
    /// <summary>
    /// The scenario wizard: the user's own scenario with its one AI character, which its pages
    /// (avatar, environment, AI character settings) fill in. It starts on a new scenario; an
    /// existing one is edited as a copy.
    /// </summary>
    public class MyEchoScenarioWizard : MonoBehaviour
    {
        private const string PREVIEW_VOICE_TEXT = "Hello! This is how I will sound in your scenario.";

        private ScenarioWizardMode _mode = ScenarioWizardMode.CREATE;
        private ScenarioData _scenarioData = NewScenario();
        private readonly Dictionary<string, AudioClip> _previewVoiceAudio = new();
        private readonly HashSet<GameObject> _visitedPages = new();

        public ScenarioData ScenarioData => _scenarioData;

        public AICharacterContent CharacterContent => Character.characterContent;

        /// <summary>
        /// The name of the AI character's reference file; null when it has none.
        /// </summary>
        public string FileToDisplay => MyEcho.ai.GetReferenceFileName(Character.characterIdentifier);

        private AICharacterData Character => _scenarioData.scenarioContent.aiCharacters[0];

        private static ScenarioData NewScenario()
        {
            return new ScenarioData
            {
                scenarioIdentifier = Guid.NewGuid().ToString("N"),
                scenarioContent = new ScenarioContent
                {
                    meta = new ScenarioMetaData { subscription = SubscriptionTier.INDIVIDUAL },
                    aiCharacters = new List<AICharacterData> { new() { characterIdentifier = Guid.NewGuid().ToString("N") } },
                },
            };
        }

        /// <summary>
        /// A page works in the wizard's mode on its first visit; a page visited before in this
        /// run works as in EDIT, from what the wizard keeps.
        /// </summary>
        public ScenarioWizardMode GetWizardModeForPage(GameObject page)
        {
            return _visitedPages.Add(page) ? _mode : ScenarioWizardMode.EDIT;
        }

        public void OpenForEditing(ScenarioData scenario)
        {
            _mode = ScenarioWizardMode.EDIT;
            _scenarioData = JsonConvert.DeserializeObject<ScenarioData>(JsonConvert.SerializeObject(scenario));
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Closing the wizard ends its run: the next opening starts a new scenario.
        /// </summary>
        private void OnDisable()
        {
            _mode = ScenarioWizardMode.CREATE;
            _scenarioData = NewScenario();
            _visitedPages.Clear();
        }

        public void UpdateCharacterType(AICharacterType type)
        {
            CharacterContent.type = type;
        }

        public void UpdateModelIdentifier(string modelIdentifier)
        {
            _scenarioData.modelIdentifier = modelIdentifier;
        }

        public void UpdateCharacterPreset(AICharacterPreset preset)
        {
            CharacterContent.preset = preset;
        }

        public void UpdateCharacterPersonality(AICharacterPersonality personality)
        {
            CharacterContent.personality = personality;
        }

        public void UpdateCharacterBackstory(string backstory)
        {
            CharacterContent.backstory = backstory;
        }

        public void UpdateCharacterName(string name)
        {
            CharacterContent.name = name;
        }

        /// <summary>
        /// The character's description is the scenario's, as the dashboard shows it.
        /// </summary>
        public void UpdateCharacterDescription(string description)
        {
            _scenarioData.scenarioContent.meta.description = description;
        }

        public void UpdateCharacterVoice(AICharacterVoice voice)
        {
            CharacterContent.voiceIdentifier = voice.voiceIdentifier;
            CharacterContent.language = voice.language;
        }

        /// <summary>
        /// The voice's sample line, spoken once and kept.
        /// </summary>
        /// <returns>Null while the sample is being made.</returns>
        public AudioClip GetPreviewVoiceAudio(string voiceIdentifier)
        {
            if (!_previewVoiceAudio.ContainsKey(voiceIdentifier))
            {
                LoadPreviewVoiceAudio(voiceIdentifier);
            }
            return _previewVoiceAudio[voiceIdentifier];
        }

        private async void LoadPreviewVoiceAudio(string voiceIdentifier)
        {
            _previewVoiceAudio[voiceIdentifier] = null;
            Voice voice = await MyEcho.ai.LoadVoiceByIdAsync(voiceIdentifier);
            VoiceClip clip = await MyEcho.ai.ElevenLabsClient.TextToSpeechEndpoint.TextToSpeechAsync(new TextToSpeechRequest(voice, PREVIEW_VOICE_TEXT));
            _previewVoiceAudio[voiceIdentifier] = clip.AudioClip;
        }

        /// <summary>
        /// Gives the AI character's assistant the file to search in.
        /// </summary>
        public void UploadFile(string fileName, byte[] bytes)
        {
            StartCoroutine(MyEcho.ai.UploadReferenceFileRoutine(Character.characterIdentifier, fileName, bytes));
        }

        public IEnumerator DeleteFileRoutine()
        {
            return MyEcho.ai.DeleteReferenceFileRoutine(Character.characterIdentifier);
        }
    }
}
