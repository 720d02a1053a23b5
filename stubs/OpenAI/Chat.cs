// Stand-in for the OpenAI client's chat completions: a completion answers with the last user message, streamed in pieces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OpenAI.Chat
{
    public sealed class Message
    {
        public Message(Role role, string content)
        {
            Role = role;
            Content = content;
        }

        public Role Role { get; }

        public string Content { get; }
    }

    public sealed class ChatRequest
    {
        public ChatRequest(IEnumerable<Message> messages, string model = null)
        {
            Messages = messages.ToList();
            Model = model;
        }

        public IReadOnlyList<Message> Messages { get; }

        public string Model { get; }
    }

    /// <summary>One choice of a response: while streaming, Delta holds the new text; the last one has the FinishReason and the whole Message.</summary>
    public sealed class Choice
    {
        public Message Message { get; internal set; }

        public Message Delta { get; internal set; }

        public string FinishReason { get; internal set; }
    }

    public sealed class ChatResponse
    {
        internal ChatResponse(string id, string model, Choice choice)
        {
            Id = id;
            Model = model;
            Choices = new[] { choice };
        }

        public string Id { get; }

        public string Model { get; }

        public IReadOnlyList<Choice> Choices { get; }

        public Choice FirstChoice => Choices.FirstOrDefault();
    }

    public sealed class ChatEndpoint
    {
        /// <summary>
        /// Streams the reply (the last user message) to the handler as deltas in order, then a chunk with the service's FinishReason
        /// (and an empty Delta), which is also returned.
        /// </summary>
        public async Task<ChatResponse> StreamCompletionAsync(ChatRequest request, Func<ChatResponse, Task> resultHandler, bool streamUsage = false, CancellationToken cancellationToken = default)
        {
            string id = OpenAIService.NewId("chatcmpl-");
            string reply = OpenAIService.Reply(request.Messages.Select(m => (m.Role, m.Content)));
            await OpenAIService.StreamAsync(reply, piece => resultHandler(new ChatResponse(id, request.Model, new Choice { Delta = new Message(Role.Assistant, piece) })), cancellationToken);
            var last = new ChatResponse(id, request.Model, new Choice
            {
                Delta = new Message(Role.Assistant, null),
                Message = new Message(Role.Assistant, reply),
                FinishReason = OpenAIService.FinishReason
            });
            await resultHandler(last);
            return last;
        }
    }
}
