// Stand-in for the OpenAI client package: the client and its shared types; the service is a plain in-memory one inside the client (no server).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Assistants;
using OpenAI.Audio;
using OpenAI.Chat;
using OpenAI.Files;
using OpenAI.Threads;
using UnityEngine;

namespace OpenAI
{
    public sealed class OpenAIAuthentication
    {
        public OpenAIAuthentication(string apiKey) => ApiKey = apiKey;

        public string ApiKey { get; }
    }

    /// <summary>Where the client would connect (for example an Azure resource); the stand-in answers in memory wherever it points.</summary>
    public sealed class OpenAISettings
    {
        public OpenAISettings(string domain) => Domain = domain;

        public string Domain { get; }
    }

    public sealed class OpenAIClient
    {
        public OpenAIClient(OpenAIAuthentication authentication = null, OpenAISettings settings = null)
        {
            Authentication = authentication;
            Settings = settings;
        }

        public OpenAIAuthentication Authentication { get; }

        public OpenAISettings Settings { get; }

        public ChatEndpoint ChatEndpoint { get; } = new ChatEndpoint();

        public AssistantsEndpoint AssistantsEndpoint { get; } = new AssistantsEndpoint();

        public ThreadsEndpoint ThreadsEndpoint { get; } = new ThreadsEndpoint();

        public AudioEndpoint AudioEndpoint { get; } = new AudioEndpoint();

        public FilesEndpoint FilesEndpoint { get; } = new FilesEndpoint();
    }

    public enum Role { System, User, Assistant }

    /// <summary>A text-to-speech voice.</summary>
    public sealed class Voice
    {
        private Voice(string id) => Id = id;

        public string Id { get; }

        public static Voice Echo { get; } = new Voice("echo");

        public static Voice Fable { get; } = new Voice("fable");

        public static Voice Nova { get; } = new Voice("nova");

        public static Voice Onyx { get; } = new Voice("onyx");

        public static Voice Shimmer { get; } = new Voice("shimmer");

        public override string ToString() => Id;
    }

    /// <summary>An event of a streamed run: a MessageResponse (a delta or the finished message) or the RunResponse.</summary>
    public interface IServerSentEvent { }

    /// <summary>The in-memory service every client talks to; it is emptied when the engine loop resets.</summary>
    public static class OpenAIService
    {
        internal static readonly Dictionary<string, AssistantResponse> Assistants = new Dictionary<string, AssistantResponse>();
        internal static readonly Dictionary<string, List<MessageResponse>> Threads = new Dictionary<string, List<MessageResponse>>();
        internal static readonly Dictionary<string, FileResponse> Files = new Dictionary<string, FileResponse>();
        private static int s_NextId;

        static OpenAIService() => EngineLoop.Resetting += () =>
        {
            Assistants.Clear();
            Threads.Clear();
            Files.Clear();
            ResponseDelay = System.TimeSpan.Zero;
            FinishReason = "stop";
        };

        internal static string NewId(string prefix) => prefix + Interlocked.Increment(ref s_NextId);

        /// <summary>The reply to a conversation: the text of its last user message.</summary>
        internal static string Reply(IEnumerable<(Role role, string content)> messages)
            => messages.LastOrDefault(m => m.role == Role.User).content ?? string.Empty;

        /// <summary>Host side: how long (real time) the service takes before it starts answering.</summary>
        public static System.TimeSpan ResponseDelay { get; set; }

        /// <summary>Host side: why a chat completion ends, "stop" unless a token limit or content filter cuts it short.</summary>
        public static string FinishReason { get; set; } = "stop";

        /// <summary>Hands the text on in pieces of three words (with their spaces), each after a yield, then yields once more.</summary>
        internal static async Task StreamAsync(string text, System.Func<string, Task> onPiece, CancellationToken cancellationToken)
        {
            if (ResponseDelay > System.TimeSpan.Zero) await Task.Delay(ResponseDelay, cancellationToken);
            MatchCollection words = Regex.Matches(text, @"\s*\S+\s*");
            for (int i = 0; i < words.Count; i += 3)
            {
                await Task.Yield();
                cancellationToken.ThrowIfCancellationRequested();
                await onPiece(string.Concat(words.Skip(i).Take(3).Select(m => m.Value)));
            }

            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}

namespace OpenAI.Models
{
    public sealed class Model
    {
        public Model(string id) => Id = id;

        public string Id { get; }

        public static Model GPT4o { get; } = new Model("gpt-4o");

        public static Model TTS_1 { get; } = new Model("tts-1");

        public static implicit operator string(Model model) => model?.Id;

        public static implicit operator Model(string id) => id == null ? null : new Model(id);

        public override string ToString() => Id;
    }
}
