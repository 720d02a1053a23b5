using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OpenAI;
using OpenAI.Threads;

namespace Echo.AI
{
    /// <summary>
    /// Asks a character's assistant on its thread and streams the reply: the text so far, the
    /// action once its mark-up |{...}| has arrived, and the whole reply without the mark-up.
    /// </summary>
    public class TextExchangeRunner
    {
        private readonly OpenAIClient _client;
        private readonly AICharacterSessionData _sessionData;
        private readonly string _text;

        public event Action<string, ThreadRunStreamUpdate> StreamUpdate;

        public TextExchangeRunner(OpenAIClient client, AICharacterSessionData sessionData, string text)
        {
            _client = client;
            _sessionData = sessionData;
            _text = text;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            await _client.ThreadsEndpoint.CreateMessageAsync(_sessionData.threadId, new Message(_text), cancellationToken);

            var reply = new StringBuilder();
            bool actionSent = false;
            await _client.ThreadsEndpoint.CreateRunAsync(_sessionData.threadId, new CreateRunRequest(_sessionData.assistantId), serverEvent =>
            {
                if (serverEvent is MessageResponse { Delta: not null } message)
                {
                    reply.Append(message.Delta.PrintContent());
                    string text = SplitAction(reply.ToString(), out string action);
                    if (action != null && !actionSent)
                    {
                        actionSent = true;
                        StreamUpdate?.Invoke(action, ThreadRunStreamUpdate.ACTION);
                    }
                    StreamUpdate?.Invoke(text, ThreadRunStreamUpdate.TEXT);
                }
                return Task.CompletedTask;
            }, cancellationToken);

            StreamUpdate?.Invoke(SplitAction(reply.ToString(), out _), ThreadRunStreamUpdate.COMPLETED);
        }

        /// <returns>The reply before its action mark-up; action is the JSON between the two '|', once both are there.</returns>
        private static string SplitAction(string reply, out string action)
        {
            action = null;
            int start = reply.IndexOf('|');
            if (start < 0)
            {
                return reply;
            }

            int end = reply.IndexOf('|', start + 1);
            if (end > start)
            {
                action = reply[(start + 1)..end];
            }
            return reply[..start].TrimEnd();
        }
    }
}
