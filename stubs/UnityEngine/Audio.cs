// Stand-in for UnityEngine's audio: AudioClip (an asset that also carries the text it speaks), AudioSource playing on virtual time, and the Microphone device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>How long one word lasts in a clip made from text (a power of two, so lengths stay exact frame counts).</summary>
        public const float SecondsPerWord = 0.5f;

        private float[] _data;

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        /// <summary>Host side: the text this clip speaks (set by the speech stand-ins and the microphone); speech-to-text gives it back.</summary>
        public string SourceText { get; set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

        /// <summary>Host side: a mono clip speaking the text (a tone), SecondsPerWord for each word.</summary>
        public static AudioClip FromText(string name, string text, int frequency)
        {
            int words = (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            AudioClip clip = Create(name, (int)Math.Round(words * SecondsPerWord * frequency), 1, frequency, false);
            clip.SourceText = text;
            var voice = new float[clip.samples];
            for (int i = 0; i < voice.Length; i++) voice[i] = 0.5f * (float)Math.Sin(2 * Math.PI * 220 * i / frequency);
            clip.SetData(voice, 0);
            return clip;
        }

        private float[] Data => _data ??= new float[samples * channels];

        /// <summary>Copies interleaved samples from the sample offset into data, as far as the clip goes.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(Data, start, data, 0, Math.Max(0, Math.Min(data.Length, Data.Length - start)));
            return true;
        }

        /// <summary>Writes interleaved samples into the clip from the sample offset, as far as the clip goes.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, Data, start, Math.Max(0, Math.Min(data.Length, Data.Length - start)));
            return true;
        }
    }

    /// <summary>Plays clips on virtual time: isPlaying holds for the length of what was started; each frame, scripts on the object get the samples played (OnAudioFilterRead).</summary>
    public sealed class AudioSource : MonoBehaviour
    {
        private AudioClip _playing;
        private double _playingStart;
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        private double _clipEnd;
        private double _oneShotsEnd;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        /// <summary>Host side: the clip started last.</summary>
        public AudioClip PlayingClip => _playing;

        public bool isPlaying => isActiveAndEnabled && EngineLoop.s_Time < Math.Max(_clipEnd, _oneShotsEnd) - 1e-9;

        /// <summary>Plays clip from its start.</summary>
        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            _clipEnd = EngineLoop.s_Time + m_Clip.length;
            (_playing, _playingStart) = (m_Clip, EngineLoop.s_Time);
        }

        /// <summary>Plays the clip alongside whatever is playing, without changing clip.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }

            if (!isActiveAndEnabled) return;
            _oneShotsEnd = Math.Max(_oneShotsEnd, EngineLoop.s_Time + clip.length);
            (_playing, _playingStart) = (clip, EngineLoop.s_Time);
        }

        /// <summary>Stops the clip and every one-shot.</summary>
        public void Stop()
        {
            _clipEnd = 0;
            _oneShotsEnd = 0;
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (!isPlaying || _playing == null) return;
            int frames = (int)(Time.deltaTime * _playing.frequency);
            var data = new float[frames * _playing.channels];
            _playing.GetData(data, (int)((EngineLoop.s_Time - _playingStart) * _playing.frequency));
            foreach (Component component in gameObject.m_Components.ToArray())
            {
                System.Reflection.MethodInfo filter = component.GetType().GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                filter?.Invoke(component, new object[] { data, _playing.channels });
            }
        }
    }

    /// <summary>The microphones: a recording clip carries the text the host says is being spoken.</summary>
    public static class Microphone
    {
        private sealed class Recording
        {
            internal AudioClip Clip;
            internal bool Loop;
            internal double Start;
        }

        private static readonly Dictionary<string, Recording> s_Recordings = new Dictionary<string, Recording>();
        private static string s_SpokenText;

        static Microphone() => EngineLoop.Resetting += () =>
        {
            s_Recordings.Clear();
            s_SpokenText = null;
            devices = new[] { "Microphone" };
        };

        /// <summary>The microphones present; the host may set it (empty when none is plugged in).</summary>
        public static string[] devices { get; set; } = { "Microphone" };

        /// <summary>Host side: what the user is saying into the microphone; the clips being recorded carry it.</summary>
        public static string SpokenText
        {
            get => s_SpokenText;
            set
            {
                s_SpokenText = value;
                foreach (Recording recording in s_Recordings.Values) recording.Clip.SourceText = value;
            }
        }

        /// <summary>Null or empty names the default device.</summary>
        private static string Key(string deviceName) => deviceName ?? string.Empty;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            clip.SourceText = s_SpokenText;
            s_Recordings[Key(deviceName)] = new Recording { Clip = clip, Loop = loop, Start = EngineLoop.s_Time };
            return clip;
        }

        public static void End(string deviceName) => s_Recordings.Remove(Key(deviceName));

        /// <summary>True from Start until End, or until the clip is full when not looping.</summary>
        public static bool IsRecording(string deviceName)
            => s_Recordings.TryGetValue(Key(deviceName), out Recording r) && (r.Loop || EngineLoop.s_Time - r.Start < r.Clip.length - 1e-9);

        /// <summary>The sample the recording has reached in its clip (wrapping when looping); 0 when not recording.</summary>
        public static int GetPosition(string deviceName)
        {
            if (!s_Recordings.TryGetValue(Key(deviceName), out Recording r) || r.Clip.samples == 0) return 0;
            long position = (long)Math.Round((EngineLoop.s_Time - r.Start) * r.Clip.frequency);
            return (int)(r.Loop ? position % r.Clip.samples : Math.Min(position, r.Clip.samples));
        }
    }
}
