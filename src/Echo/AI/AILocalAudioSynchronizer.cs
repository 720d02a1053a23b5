/*
 * Hooks a character's local voice into SALSA lip sync when the character is set up: it takes the
 * Salsa component from the spawned skin and passes it, with the serialized voice settings and the
 * character's voice identifier, to the custom audio processor on the local audio source, then
 * turns on eye affinity.
 */
using CrazyMinnow.SALSA;
using Echo.Scenario;
using Utilities.Async;
using UnityEngine;

namespace Echo.AI
{
    public class AILocalAudioSynchronizer : MonoBehaviour, IAICharacterBehaviour
    {
        [SerializeField]
        private AICharacterVoiceSettings _settings = null;

        private SalsaCustomAudioProcessor _customAudioProcessor = null;

        /// <summary>
        /// Always false, so this behaviour never holds up the owner's wait for conversation end or
        /// its initializing check.
        /// </summary>
        public bool IsBusy => false;
        public bool IsInitializing => false;
        
        public void OnInitialize(GameObject skin)
        {
            Salsa salsa = skin.GetComponent<Salsa>();
            AICharacterComponent characterComponent = GetComponent<AICharacterComponent>();
            AICharacterData characterData = characterComponent.CharacterData;
            
            _customAudioProcessor = characterComponent.LocalAudioSource.gameObject.GetComponent<SalsaCustomAudioProcessor>();

            _customAudioProcessor.Initialize(salsa, _settings, characterData.characterContent.voiceIdentifier);
            skin.GetComponent<Eyes>().useAffinity = true;
        }

        public void OnConversationStart(PlayerConversationBehaviour player)
        {
        }

        public void OnConversationEnd()
        {
        }

        public void OnStopBehaviour()
        {
        }
    }
}
