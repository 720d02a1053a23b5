// Stand-in for the ElevenLabs client: text-to-speech gives a clip whose length follows the text and which carries it; voices are looked up by id. No server.
using System.Threading;
using System.Threading.Tasks;
using ElevenLabs.TextToSpeech;
using ElevenLabs.Voices;
using UnityEngine;

namespace ElevenLabs
{
    public sealed class ElevenLabsAuthentication
    {
        public ElevenLabsAuthentication(string apiKey) => ApiKey = apiKey;

        public string ApiKey { get; }
    }

    public sealed class ElevenLabsClient
    {
        public ElevenLabsClient(ElevenLabsAuthentication authentication = null) => Authentication = authentication;

        public ElevenLabsAuthentication Authentication { get; }

        public TextToSpeechEndpoint TextToSpeechEndpoint { get; } = new TextToSpeechEndpoint();

        public VoicesEndpoint VoicesEndpoint { get; } = new VoicesEndpoint();
    }

    /// <summary>Generated speech: the text, the voice that spoke it and the clip.</summary>
    public sealed class VoiceClip
    {
        internal VoiceClip(string text, Voice voice, AudioClip audioClip)
        {
            Text = text;
            Voice = voice;
            AudioClip = audioClip;
        }

        public string Text { get; }

        public Voice Voice { get; }

        public AudioClip AudioClip { get; }
    }
}

namespace ElevenLabs.Models
{
    public sealed class Model
    {
        public Model(string id) => Id = id;

        public string Id { get; }

        public override string ToString() => Id;
    }
}

namespace ElevenLabs.Voices
{
    public sealed class Voice
    {
        public Voice(string id) => Id = id;

        public string Id { get; }

        /// <summary>The stand-in has no voice catalogue, so a voice is named by its id.</summary>
        public string Name => Id;

        public override string ToString() => Id;
    }

    public sealed class VoicesEndpoint
    {
        public Task<Voice> GetVoiceAsync(string voiceId, bool withSettings = false, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(new Voice(voiceId));
        }
    }
}

namespace ElevenLabs.TextToSpeech
{
    public sealed class TextToSpeechRequest
    {
        public TextToSpeechRequest(Voice voice, string text, Models.Model model = null)
        {
            Voice = voice;
            Text = text;
            Model = model;
        }

        public Voice Voice { get; }

        public string Text { get; }

        public Models.Model Model { get; }
    }

    public sealed class TextToSpeechEndpoint
    {
        /// <summary>The sample rate of generated speech.</summary>
        private const int Frequency = 44100;

        public Task<VoiceClip> TextToSpeechAsync(TextToSpeechRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            AudioClip clip = AudioClip.FromText($"{request.Voice.Id}-speech", request.Text, Frequency);
            return Task.FromResult(new VoiceClip(request.Text, request.Voice, clip));
        }
    }
}
