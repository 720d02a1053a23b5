/*
 * Runs one question-and-answer turn with a character. RunAsync streams the assistant's reply
 * through a TextExchangeRunner and hands each text update to the base class, which cuts it into
 * sentences and chains their speech requests so clips come out in order. RunSpeechToSpeechAsync
 * first transcribes the recording in the session's language, then runs the same turn with the
 * transcript. CompletedExchange comes last, after the full text and the last clip.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Assistants;
using OpenAI.Audio;
using UnityEngine;

namespace Echo.AI
{
    /// <summary>
    /// A question to a character, answered in text and speech: the reply streams from the
    /// character's assistant thread and is spoken sentence by sentence with its voice. From a raw
    /// recording, the question is first transcribed.
    /// </summary>
    public class VoiceExchangeRunner : TextToSpeechRequestBinder
    {
        private readonly AICharacterSessionData _sessionData;
        private readonly AudioClip _recording;

        /// <summary>
        /// The transcribed question of a recording.
        /// </summary>
        public event Action<string> QuestionReceived;
        public event Action<string> CompleteTextReceived;
        public event Action<AICharacterAction> ActionReceived;
        public event Action CompletedExchange;

        /// <summary>
        /// Forwards subscriptions to the base class's audio event, so listeners get each sentence's
        /// clip in speaking order.
        /// </summary>
        public event Action<AudioClip> PartialResponseAudioReceived
        {
            add => PartialAudioReceived += value;
            remove => PartialAudioReceived -= value;
        }

        public VoiceExchangeRunner(AssistantResponse assistant, AISystem system, AICharacterSessionData sessionData, AudioClip recording)
            : base(assistant, system, sessionData.voiceId)
        {
            _sessionData = sessionData;
            _recording = recording;
        }

        public async Task RunAsync(string text, CancellationToken cancellationToken)
        {
            // Resets the base class's spoken length and speech chain; without it, a second run on
            // the same instance would skip text already counted as spoken.
            OnRequestStart(cancellationToken);
            string reply = string.Empty;
            var runner = new TextExchangeRunner(OpenAIClient, _sessionData, text);
            runner.StreamUpdate += (update, type) =>
            {
                switch (type)
                {
                    case ThreadRunStreamUpdate.TEXT:
                        // These updates are not finished, so the base speaks only up to the last
                        // sentence end; the rest waits for a later update or the final call.
                        OnTextContentReceived(update, update, false);
                        break;
                    // An action whose text does not parse is dropped without raising an event.
                    case ThreadRunStreamUpdate.ACTION when AICharacterAction.TryParse(update, out AICharacterAction action):
                        ActionReceived?.Invoke(action);
                        break;
                    case ThreadRunStreamUpdate.COMPLETED:
                        reply = update;
                        break;
                }
            };
            await runner.RunAsync(cancellationToken);

            // The finished call speaks whatever follows the last sentence end, and it sets the
            // speech task even when nothing was spoken, so the await below never gets null.
            OnTextContentReceived(reply, null, true);
            CompleteTextReceived?.Invoke(reply);
            await SendTextToSpeechTask;
            CompletedExchange?.Invoke();
        }

        public async Task RunSpeechToSpeechAsync(CancellationToken cancellationToken)
        {
            string question = await OpenAIClient.AudioEndpoint.CreateTranscriptionTextAsync(new AudioTranscriptionRequest(_recording, language: _sessionData.language), cancellationToken);
            QuestionReceived?.Invoke(question);
            await RunAsync(question, cancellationToken);
        }
    }
}
