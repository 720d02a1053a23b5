/*
 * Streams a chat completion, hands the growing text to the text-to-speech base class, and then
 * waits for the speech sending to finish. Each stream callback appends the newest delta to a
 * builder, so the base class receives both the full text so far and the latest fragment.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Assistants;
using OpenAI.Chat;
using UnityEngine;

namespace Echo.AI
{
    public class ChatToSpeechBinder : TextToSpeechRequestBinder
    {
        private readonly System.Text.StringBuilder _partialTextBuilder = new();

        public ChatToSpeechBinder(AssistantResponse assistant, AISystem system, string voiceId)
            : base(assistant, system, voiceId)
        {
        }

        public async Task StreamChatCompletionAsync(ChatRequest chatRequest, CancellationToken cancellationToken)
        {
            // Clearing the builder first keeps text from an earlier request out of this one.
            _partialTextBuilder.Clear();
            OnRequestStart(cancellationToken);
            try
            {
                await OpenAIClient.ChatEndpoint.StreamCompletionAsync(
                    chatRequest,
                    OnStreamCallback,
                    false,
                    cancellationToken);
            
                // Polls every TaskDelayMilliseconds until SendTextToSpeechTask is non-null, so the
                // wait ends only when it gets set or the token is cancelled.
                while (SendTextToSpeechTask == null)
                {
                    await Task.Delay(TaskDelayMilliseconds, cancellationToken);
                }

                await SendTextToSpeechTask;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown as a fresh exception while any other failure is only
                // logged, so callers see cancellation but not errors.
                throw new OperationCanceledException();
            }
            catch (Exception e)
            {
                Debug.LogError($"[StreamThreadRunAsync] Exception: {e.Message}");
            }
        }

        private Task OnStreamCallback(ChatResponse response)
        {
            Choice choice = response.FirstChoice;
            // A non-empty finish reason marks the last chunk; its delta is ignored and a null
            // fragment is passed along with the finished flag.
            bool finished = !string.IsNullOrEmpty(choice.FinishReason);
            string partial = finished ? null : choice.Delta.Content;
            if (!finished)
            {
                _partialTextBuilder.Append(partial);
            }

            string text = _partialTextBuilder.ToString();
            OnTextContentReceived(text, partial, finished);
            return Task.CompletedTask;
        }
    }
}
