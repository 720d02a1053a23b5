// Stand-in for the OpenAI client's audio: speech is a clip whose length follows the text and which carries it; a transcription is the text a clip was made from.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace OpenAI.Audio
{
    public sealed class SpeechRequest
    {
        public SpeechRequest(string input, string model = null, Voice voice = null)
        {
            Input = input;
            Model = model;
            Voice = voice;
        }

        public string Input { get; }

        public string Model { get; }

        public Voice Voice { get; }
    }

    /// <summary>Generated speech: its text and clip.</summary>
    public sealed class SpeechClip
    {
        internal SpeechClip(string text, AudioClip audioClip)
        {
            Text = text;
            AudioClip = audioClip;
        }

        public string Text { get; }

        public AudioClip AudioClip { get; }
    }

    public sealed class AudioTranscriptionRequest
    {
        public AudioTranscriptionRequest(AudioClip audio, string model = null, string language = null)
        {
            Audio = audio;
            Model = model;
            Language = language;
        }

        public AudioClip Audio { get; }

        public string Model { get; }

        public string Language { get; }
    }

    public sealed class AudioEndpoint
    {
        /// <summary>The sample rate of generated speech.</summary>
        private const int Frequency = 24000;

        /// <summary>Streams the speech to the callback as clips of a few words each, in order, and returns the whole of it.</summary>
        public async Task<SpeechClip> GetSpeechAsync(SpeechRequest request, Action<SpeechClip> partialClipCallback = null, CancellationToken cancellationToken = default)
        {
            string name = $"{request.Voice}-speech";
            await OpenAIService.StreamAsync(request.Input, piece =>
            {
                partialClipCallback?.Invoke(new SpeechClip(piece, AudioClip.FromText(name, piece, Frequency)));
                return Task.CompletedTask;
            }, cancellationToken);
            return new SpeechClip(request.Input, AudioClip.FromText(name, request.Input, Frequency));
        }

        /// <summary>The text the clip speaks.</summary>
        public Task<string> CreateTranscriptionTextAsync(AudioTranscriptionRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(request.Audio.SourceText ?? string.Empty);
        }
    }
}
