/*
 * Runs one system-plus-user prompt either as streamed text or as speech and reports progress
 * through events. The text path streams a chat completion, builds the reply in a StringBuilder and
 * raises StreamUpdate with all the text so far. It then waits until a COMPLETED update has been
 * seen. The speech path hands the request to a ChatToSpeechBinder; texts that arrive before the
 * first audio clip are held back and released together through StartedResponseAudio, and later
 * texts and clips are passed on as they arrive.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElevenLabs;
using ElevenLabs.Models;
using ElevenLabs.TextToSpeech;
using ElevenLabs.Voices;
using OpenAI;
using OpenAI.Assistants;
using OpenAI.Audio;
using OpenAI.Chat;
using UnityEngine;
using Model = OpenAI.Models.Model;

namespace Echo.AI
{
    public class ExplanationRunner
    {
        private readonly ConversationType _conversationType;
        private readonly AICharacterSessionData _sessionData;
        private readonly AISystem _aiSystem;
        private readonly string _userMessage;
        private readonly string _systemMessage;
        private readonly Message[] _messages;
        /// <summary>
        /// Written by UpdateStream and polled by RunTextExplanation to detect the end of the
        /// stream.
        /// </summary>
        private ChatCompletionStreamUpdate _lastUpdate;
        private readonly List<string> _partialTexts = new();
        private readonly StringBuilder _responseBuilder = new();
        private bool _receivingAudio;
        private readonly ChatToSpeechBinder _binder;
        
        /// <summary>
        /// Computed once from the fixed timestep; with 0.02 seconds it gives a polling delay of 20
        /// ms.
        /// </summary>
        private static readonly int TaskDelayMilliseconds = Mathf.RoundToInt(Time.fixedDeltaTime * 1000);

        public event Action<string, ChatCompletionStreamUpdate> StreamUpdate;
        public event Action<string[]> StartedResponseAudio;
        public event Action<AudioClip> PartialResponseReceived;
        public event Action CompletedSpeech;

        public ExplanationRunner(AssistantResponse assistant, AISystem aiSystem, string userMessage, string systemMessage, 
            ConversationType conversationType, AICharacterSessionData sessionData)
        {
            _aiSystem = aiSystem;
            _conversationType = conversationType;
            _sessionData = sessionData;
            _userMessage = userMessage;
            _systemMessage = systemMessage;

            // The request always carries the system message followed by the user message, with no
            // earlier history.
            _messages = new[]
            {
                new Message(Role.System, _systemMessage), 
                new Message(Role.User, _userMessage)
            };
            
            // Built for both conversation types, though only the speech path streams through it.
            _binder = new ChatToSpeechBinder(assistant, aiSystem, sessionData.voiceId);
            
            _binder.PartialAudioReceived += OnPartialClipReceived;
            _binder.PartialTextReceived += OnPartialTextReceived;
        }

        public async Task Run(CancellationToken cancellationToken)
        {
            // Conversation types other than TEXT and SPEECH complete without doing anything.
            switch (_conversationType)
            {
                case ConversationType.TEXT:
                    await RunTextExplanation(cancellationToken);
                    break;
                case ConversationType.SPEECH:
                    await RunSpeechExplanation(cancellationToken);
                    break;
            }
        }

        private async Task RunTextExplanation(CancellationToken cancellationToken)
        {
            // Used only to log how long the text run took.
            float tttTime = Time.time;
            
            // The model string from the AI system's settings is converted to a Model for the
            // request.
            var chatRequest = new ChatRequest(_messages, (Model)_aiSystem.Settings.model);
            await _aiSystem.AzureGPT4Client.ChatEndpoint.StreamCompletionAsync(
                chatRequest, 
                OnTextStreamEvent,
                cancellationToken: cancellationToken);

            // If the stream ends without any finish reason, this loop only exits when the token
            // is cancelled.
            while (_lastUpdate != ChatCompletionStreamUpdate.COMPLETED)
                await Task.Delay(TaskDelayMilliseconds, cancellationToken);
            
            Debug.Log($"Completed text explanation in {Time.time - tttTime} seconds.");
        }
        
        private async Task RunSpeechExplanation(CancellationToken cancellationToken)
        {
            var chatRequest = new ChatRequest(_messages, (Model)_aiSystem.Settings.model);

            await _binder.StreamChatCompletionAsync(chatRequest, cancellationToken);

            CompletedSpeech?.Invoke();
        }

        private Task OnTextStreamEvent(ChatResponse response)
        {
            Choice choice = response.FirstChoice;
            
            string content = choice.Delta.Content;
            // Any finish reason ("stop", "length", "content_filter") ends the stream. The final
            // chunk's content is not appended, so the full text is the sum of the earlier deltas.
            bool completed = !string.IsNullOrEmpty(choice.FinishReason);

            // Deltas "Hel" and "lo" followed by a finishing chunk raise ("Hel", TEXT), ("Hello",
            // TEXT) and ("Hello", COMPLETED), so listeners always get the full text so far, not
            // the delta.
            if (!completed)
                _responseBuilder.Append(content);
            
            if (completed)
            {
                string fullText = _responseBuilder.ToString();
                UpdateStream(fullText, ChatCompletionStreamUpdate.COMPLETED);
            }
            else
            {
                string incompleteTest = _responseBuilder.ToString();
                UpdateStream(incompleteTest, ChatCompletionStreamUpdate.TEXT);
            }

            return Task.CompletedTask;
        }
        
        private void UpdateStream(string text, ChatCompletionStreamUpdate type)
        {
            // Set before listeners run, so the polling loop can exit as soon as COMPLETED has been
            // recorded.
            _lastUpdate = type;
            StreamUpdate?.Invoke(text, type);
        }
        
        /// <summary>
        /// In this speech path each piece is passed on alone, not added to the earlier text as in
        /// the text path.
        /// </summary>
        private void OnPartialTextReceived(string partialText)
        {
            // Texts received after the first clip are passed on as they come.
            if (_receivingAudio)
                UpdateStream(partialText, ChatCompletionStreamUpdate.TEXT);
            else
                _partialTexts.Add(partialText);
        }
        
        private void OnPartialClipReceived(AudioClip partialClip)
        {
            // StartedResponseAudio fires once, with the texts received before the first clip.
            if (!_receivingAudio)
            {
                // The flag is set before invoking, so the texts buffered so far are released only
                // once.
                _receivingAudio = true;
                StartedResponseAudio?.Invoke(_partialTexts.ToArray());
            }

            // Every clip, including the first, is forwarded after the start event.
            PartialResponseReceived?.Invoke(partialClip);
        }
    }
}
