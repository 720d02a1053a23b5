/*
 * Gathers the runners supplied by AISystem into one set of events. These cover question text,
 * partial and complete response text, parsed actions, audio clips and audio completion. Each Get
 * method asks the system for one kind of runner, wires that runner's events to private handlers
 * that re-raise them on this object, and returns the runner for the caller to run. ProcessType is
 * passed to the explanation runner, so it must be set before GetInteractableExplainer is called.
 */
using System;
using System.Threading;
using Echo.Scenario;
using OpenAI.Assistants;
using UnityEngine;

namespace Echo.AI
{
    public class ConversationProcessor
    {
        private readonly AISystem _system;

        public event Action<string> QuestionTextProcessed;
        public event Action<string> PartialResponseTextProcessed;
        public event Action<string> ResponseTextProcessed;
        public event Action<AudioClip> PartialResponseAudioProcessed;
        public event Action<AICharacterAction> ResponseActionProcessed;
        public event Action ResponseAudioProcessed;

        public ConversationType ProcessType { get; set; }
        public ConversationProcessorType ProcessorType { get; set; } = ConversationProcessorType.ELEVEN_LABS;
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public ConversationProcessor(AISystem system)
        {
            _system = system;
        }

        public ExplanationRunner GetInteractableExplainer(AssistantResponse assistant,
            InteractableComponent interactable, AICharacterComponent character)
        {
            // A null runner from the system is passed straight back with no handlers attached.
            var runner = _system.GetRunner(assistant, interactable, character, ProcessType);
            if (runner == null)
            {
                return null;
            }

            // Handlers are attached but not detached here; attaching to the same runner twice
            // would raise each event twice.
            runner.StreamUpdate += OnChatCompletionStreamUpdate;
            runner.PartialResponseReceived += OnPartialAudioProcessed;
            // Explanation text arrives as a batch when audio starts, and each entry is re-raised
            // as a partial response.
            runner.StartedResponseAudio += OnStartedResponseAudio;
            // Completed speech is reported through the same ResponseAudioProcessed event as a
            // completed voice exchange.
            runner.CompletedSpeech += OnCompletedVoiceExchange;
            return runner;
        }

        public TextExchangeRunner GetTextExchanger(AssistantResponse assistant, string text,
            AICharacterSessionData sessionData)
        {
            var runner = _system.GetRunner(assistant, text, sessionData);
            if (runner == null)
            {
                return null;
            }

            // Text exchanges report only stream updates; OnThreadRunStreamUpdate splits them into
            // text, action and completion.
            runner.StreamUpdate += OnThreadRunStreamUpdate;
            return runner;
        }

        public VoiceExchangeRunner GetVoiceExchanger(UserInOrganization user, AssistantResponse assistant,
            AICharacterSessionData sessionData)
        {
            // The null is cast to AudioClip so that the GetRunner overload taking a recording is
            // chosen.
            var runner = _system.GetRunner(user, assistant, (AudioClip)null, sessionData);
            if (runner == null)
            {
                return null;
            }

            runner.QuestionReceived += OnQuestionTextProcessed;
            runner.PartialTextReceived += OnPartialTextReceived;
            runner.CompleteTextReceived += OnCompleteTextReceived;
            runner.ActionReceived += OnActionReceived;
            runner.PartialResponseAudioReceived += OnPartialAudioProcessed;
            runner.CompletedExchange += OnCompletedVoiceExchange;
            return runner;
        }

        public VoiceExchangeRunner GetVoiceExchanger(UserInOrganization user, AssistantResponse assistant,
            AudioClip recording, AICharacterSessionData sessionData)
        {
            // Wiring is identical to the overload without a recording; only the clip given to the
            // system differs.
            var runner = _system.GetRunner(user, assistant, recording, sessionData);
            if (runner == null)
            {
                return null;
            }

            runner.QuestionReceived += OnQuestionTextProcessed;
            runner.PartialTextReceived += OnPartialTextReceived;
            runner.CompleteTextReceived += OnCompleteTextReceived;
            runner.ActionReceived += OnActionReceived;
            runner.PartialResponseAudioReceived += OnPartialAudioProcessed;
            runner.CompletedExchange += OnCompletedVoiceExchange;
            return runner;
        }

        private void OnStartedResponseAudio(string[] partialTexts)
        {
            foreach (string partialText in partialTexts)
            {
                PartialResponseTextProcessed?.Invoke(partialText);
            }
        }

        private void OnThreadRunStreamUpdate(string text, ThreadRunStreamUpdate type)
        {
            switch (type)
            {
                case ThreadRunStreamUpdate.TEXT:
                    OnPartialTextReceived(text);
                    break;
                case ThreadRunStreamUpdate.ACTION:
                    // An action whose JSON fails to parse is dropped after TryParse logs it, and
                    // no event is raised.
                    if (!AICharacterAction.TryParse(text, out AICharacterAction action))
                    {
                        return;
                    }

                    OnActionReceived(action);
                    break;
                case ThreadRunStreamUpdate.COMPLETED:
                    OnCompleteTextReceived(text);
                    break;
                default:
                    // Any other update kind is ignored.
                    return;
            }
        }

        private void OnPartialTextReceived(string partialText)
        {
            PartialResponseTextProcessed?.Invoke(partialText);
        }

        private void OnCompleteTextReceived(string text)
        {
            ResponseTextProcessed?.Invoke(text);
        }

        private void OnActionReceived(AICharacterAction action)
        {
            ResponseActionProcessed?.Invoke(action);
        }

        private void OnChatCompletionStreamUpdate(string text, ChatCompletionStreamUpdate type)
        {
            switch (type)
            {
                // Chat completion updates carry only text and completion, never actions.
                case ChatCompletionStreamUpdate.TEXT:
                    PartialResponseTextProcessed?.Invoke(text);
                    break;
                case ChatCompletionStreamUpdate.COMPLETED:
                    ResponseTextProcessed?.Invoke(text);
                    break;
            }
        }

        private void OnQuestionTextProcessed(string text)
        {
            QuestionTextProcessed?.Invoke(text);
        }
        
        private void OnCompletedVoiceExchange()
        {
            ResponseAudioProcessed?.Invoke();
        }

        private void OnPartialAudioProcessed(AudioClip partialAudio)
        {
            PartialResponseAudioProcessed?.Invoke(partialAudio);
        }
    }
}
