using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElevenLabs;
using ElevenLabs.TextToSpeech;
using OpenAI;
using OpenAI.Assistants;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// Turns a streamed reply into speech sentence by sentence: each finished sentence is raised as
    /// the reply's text so far, then spoken with the character's voice, and the clips are raised in
    /// order. Action mark-up at the end of a reply is not spoken.
    /// </summary>
    public abstract class TextToSpeechRequestBinder
    {
        private readonly AISystem _system;
        private readonly string _voiceId;
        private int _spokenLength;
        private CancellationToken _cancellationToken;

        public event Action<AudioClip> PartialAudioReceived;
        public event Action<string> PartialTextReceived;

        protected TextToSpeechRequestBinder(AssistantResponse assistant, AISystem system, string voiceId)
        {
            _system = system;
            _voiceId = voiceId;
        }

        protected OpenAIClient OpenAIClient => _system.OpenAIClient;

        /// <summary>
        /// Null until the first sentence goes to speech; then it ends when all speech is made.
        /// </summary>
        protected Task SendTextToSpeechTask { get; private set; }

        protected int TaskDelayMilliseconds => Mathf.RoundToInt(Time.fixedDeltaTime * 1000);

        protected void OnRequestStart(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _spokenLength = 0;
            SendTextToSpeechTask = null;
        }

        /// <param name="text">The reply so far.</param>
        /// <param name="partial">The part just received; null when finished.</param>
        /// <param name="finished">Whether the reply is complete, so the rest is spoken too.</param>
        protected void OnTextContentReceived(string text, string partial, bool finished)
        {
            ConversationUtility.RemoveActionFromTextIfNecessary(ref text);
            var speakable = new StringBuilder(text);
            int end = finished ? speakable.Length : speakable.LastIndexOfAnyEndOfSentence() + 1;
            if (end > _spokenLength)
            {
                string sentence = text[_spokenLength..end].Trim();
                _spokenLength = end;
                if (sentence.Length > 0)
                {
                    PartialTextReceived?.Invoke(text[..end].Trim());
                    SendTextToSpeechTask = SpeakAfterAsync(SendTextToSpeechTask ?? Task.CompletedTask, sentence);
                }
            }

            if (finished && SendTextToSpeechTask == null)
            {
                SendTextToSpeechTask = Task.CompletedTask;
            }
        }

        private async Task SpeakAfterAsync(Task previous, string sentence)
        {
            Task<VoiceClip> speech = _system.ElevenLabsClient.TextToSpeechEndpoint.TextToSpeechAsync(
                new TextToSpeechRequest(new ElevenLabs.Voices.Voice(_voiceId), sentence, model: ConversationUtility.TurboV2_5_Model), _cancellationToken);
            await previous;
            VoiceClip clip = await speech;
            _cancellationToken.ThrowIfCancellationRequested();
            PartialAudioReceived?.Invoke(clip.AudioClip);
        }
    }
}
