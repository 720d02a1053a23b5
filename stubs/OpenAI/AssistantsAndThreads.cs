// Stand-in for the OpenAI client's assistants and threads: kept in memory; a run answers with the thread's last user message, streamed in pieces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OpenAI.Assistants;

namespace OpenAI.Assistants
{
    public sealed class CreateAssistantRequest
    {
        public CreateAssistantRequest(string model = null, string name = null, string description = null, string instructions = null)
        {
            Model = model;
            Name = name;
            Description = description;
            Instructions = instructions;
        }

        public string Model { get; }

        public string Name { get; }

        public string Description { get; }

        public string Instructions { get; }
    }

    public sealed class AssistantResponse
    {
        [JsonProperty("id")] public string Id { get; internal set; }

        [JsonProperty("name")] public string Name { get; internal set; }

        [JsonProperty("description")] public string Description { get; internal set; }

        [JsonProperty("model")] public string Model { get; internal set; }

        [JsonProperty("instructions")] public string Instructions { get; internal set; }
    }

    public sealed class AssistantsEndpoint
    {
        public Task<AssistantResponse> CreateAssistantAsync(CreateAssistantRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var assistant = new AssistantResponse
            {
                Id = OpenAIService.NewId("asst_"),
                Name = request.Name,
                Description = request.Description,
                Model = request.Model,
                Instructions = request.Instructions
            };
            OpenAIService.Assistants[assistant.Id] = assistant;
            return Task.FromResult(assistant);
        }

        /// <summary>Throws KeyNotFoundException for an unknown id.</summary>
        public Task<AssistantResponse> RetrieveAssistantAsync(string assistantId, CancellationToken cancellationToken = default)
            => Task.FromResult(OpenAIService.Assistants[assistantId]);

        /// <summary>
        /// An unknown id gives false in this stub, while the real service answers it with an error,
        /// which the client throws.
        /// </summary>
        public Task<bool> DeleteAssistantAsync(string assistantId, CancellationToken cancellationToken = default)
            => Task.FromResult(OpenAIService.Assistants.Remove(assistantId));
    }
}

namespace OpenAI.Threads
{
    public sealed class ThreadResponse
    {
        internal ThreadResponse(string id) => Id = id;

        public string Id { get; }
    }

    /// <summary>A message to add to a thread.</summary>
    public sealed class Message
    {
        public Message(string content, Role role = Role.User)
        {
            Content = content;
            Role = role;
        }

        public string Content { get; }

        public Role Role { get; }
    }

    /// <summary>The new text of a message being streamed.</summary>
    public sealed class MessageDelta
    {
        private readonly string _text;

        internal MessageDelta(string text) => _text = text;

        public string PrintContent() => _text;
    }

    /// <summary>A message of a thread; while a run streams, an event with a Delta carries each new piece, and the finished message has none.</summary>
    public sealed class MessageResponse : IServerSentEvent
    {
        private readonly string _content;

        internal MessageResponse(string id, string threadId, string runId, Role role, string content, MessageDelta delta)
        {
            Id = id;
            ThreadId = threadId;
            RunId = runId;
            Role = role;
            _content = content;
            Delta = delta;
        }

        public string Id { get; }

        public string ThreadId { get; }

        public string RunId { get; }

        public Role Role { get; }

        public MessageDelta Delta { get; }

        /// <summary>The message's text; for a delta event, the new piece.</summary>
        public string PrintContent() => Delta != null ? Delta.PrintContent() : _content;
    }

    public sealed class CreateRunRequest
    {
        public CreateRunRequest(string assistantId) => AssistantId = assistantId;

        public string AssistantId { get; }
    }

    /// <summary>
    /// Only two states here; the client's RunStatus also has Queued, RequiresAction, Cancelled,
    /// Failed, Expired and others, and a run in this stub never reaches them.
    /// </summary>
    public enum RunStatus { InProgress, Completed }

    public sealed class RunResponse : IServerSentEvent
    {
        internal RunResponse(string id, string threadId, string assistantId)
        {
            Id = id;
            ThreadId = threadId;
            AssistantId = assistantId;
        }

        public string Id { get; }

        public string ThreadId { get; }

        public string AssistantId { get; }

        public RunStatus Status { get; internal set; }
    }

    public sealed class ThreadsEndpoint
    {
        public Task<ThreadResponse> CreateThreadAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var thread = new ThreadResponse(OpenAIService.NewId("thread_"));
            OpenAIService.Threads[thread.Id] = new List<MessageResponse>();
            return Task.FromResult(thread);
        }

        public Task<bool> DeleteThreadAsync(string threadId, CancellationToken cancellationToken = default)
            => Task.FromResult(OpenAIService.Threads.Remove(threadId));

        /// <summary>Adds the message to the thread (KeyNotFoundException for an unknown thread).</summary>
        public Task<MessageResponse> CreateMessageAsync(string threadId, Message message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var response = new MessageResponse(OpenAIService.NewId("msg_"), threadId, null, message.Role, message.Content, null);
            OpenAIService.Threads[threadId].Add(response);
            return Task.FromResult(response);
        }

        /// <summary>
        /// Runs the assistant on the thread: its reply (the thread's last user message) reaches the handler as MessageResponse
        /// deltas in order, then as the finished MessageResponse (also added to the thread), then the completed RunResponse,
        /// which is returned.
        /// </summary>
        public async Task<RunResponse> CreateRunAsync(string threadId, CreateRunRequest request, Func<IServerSentEvent, Task> streamEventHandler = null, CancellationToken cancellationToken = default)
        {
            List<MessageResponse> messages = OpenAIService.Threads[threadId];
            AssistantResponse assistant = OpenAIService.Assistants[request.AssistantId];
            var run = new RunResponse(OpenAIService.NewId("run_"), threadId, assistant.Id);
            // Without a handler, the run here still finishes before it is returned; the real
            // client instead returns the run as the service created it, usually queued, and the
            // reply comes later.
            Task Send(IServerSentEvent e) => streamEventHandler?.Invoke(e) ?? Task.CompletedTask;

            string reply = OpenAIService.Reply(messages.Select(m => (m.Role, m.PrintContent())));
            string messageId = OpenAIService.NewId("msg_");
            // Only message deltas come before the finished message here, while the real stream
            // also carries run events (such as created, queued and in progress) ahead of them.
            await OpenAIService.StreamAsync(reply, piece => Send(new MessageResponse(messageId, threadId, run.Id, Role.Assistant, null, new MessageDelta(piece))), cancellationToken);
            var message = new MessageResponse(messageId, threadId, run.Id, Role.Assistant, reply, null);
            messages.Add(message);
            await Send(message);
            run.Status = RunStatus.Completed;
            await Send(run);
            return run;
        }
    }
}
