using System.Threading.Tasks;
using Echo.AI;
using OpenAI.Audio;
using UnityEngine;

namespace Echo.VoiceChat
{
    /// <summary>
    /// Recognizes what the player says between start and stop: it records the selected microphone
    /// and has the recording transcribed in the set language.
    /// </summary>
    public class PlayerSpeechRecognizer : MonoBehaviour
    {
        private const int MAX_RECORDING_SECONDS = 60;
        private const int FREQUENCY = 44100;

        private string _language;
        private string _device;
        private AudioClip _recording;
        private string _result;

        public void SetLanguage(string bcp47)
        {
            _language = bcp47;
        }

        public Task StartRecognitionAsync()
        {
            _result = null;
            _device = EchoApp.GetSharedSystem<VoiceChatSystem>().GetSelectedDeviceName();
            _recording = Microphone.Start(_device, false, MAX_RECORDING_SECONDS, FREQUENCY);
            return Task.CompletedTask;
        }

        public async Task StopRecognitionAsync()
        {
            Microphone.End(_device);
            if (_recording == null)
            {
                return;
            }

            AISystem aiSystem = EchoApp.GetSharedSystem<AISystem>();
            _result = await aiSystem.OpenAIClient.AudioEndpoint.CreateTranscriptionTextAsync(new AudioTranscriptionRequest(_recording, language: _language));
            _recording = null;
        }

        /// <returns>The recognized text; null or empty when nothing was.</returns>
        public string GetResult()
        {
            return _result;
        }
    }
}
