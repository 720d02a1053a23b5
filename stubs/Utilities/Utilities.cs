// Stand-in for the helper library that comes with the OpenAI and ElevenLabs clients (Utilities.Async, Utilities.Audio, Utilities.Extensions).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Utilities.Async;

namespace Utilities.Async
{
    public static class Awaiters
    {
        /// <summary>Awaiting it continues on the main thread at its next tick (the loop's next run of posted work), also when already there.</summary>
        public static MainThreadAwaiter UnityMainThread => default;

        /// <summary>Continues on the main thread once the predicate holds for obj (checked once a frame); throws TimeoutException after timeout seconds of virtual time.</summary>
        public static async Task<T> WaitUntil<T>(T obj, Func<T, bool> predicate, int timeout = 10)
        {
            await UnityMainThread;
            double end = EngineLoop.s_Time + timeout;
            while (!predicate(obj))
            {
                if (EngineLoop.s_Time >= end) throw new TimeoutException($"WaitUntil<{typeof(T).Name}> timed out after {timeout} seconds.");
                await UnityMainThread;
            }

            return obj;
        }
    }

    public readonly struct MainThreadAwaiter : INotifyCompletion
    {
        public MainThreadAwaiter GetAwaiter() => this;

        public bool IsCompleted => false;

        public void OnCompleted(Action continuation) => EngineLoop.Post(continuation);

        public void GetResult() { }
    }
}

namespace Utilities.Audio
{
    /// <summary>The microphone list, read from the engine's Microphone.</summary>
    public static class Microphone
    {
        public static string[] devices => UnityEngine.Microphone.devices;
    }

    /// <summary>Names the encoding a recording would be saved in; the stand-in saves no file.</summary>
    public sealed class PCMEncoder { }

    public static class RecordingManager
    {
        /// <summary>The longest recording, in seconds; it ends by itself then.</summary>
        private const int MaxRecordingLength = 60;

        static RecordingManager() => EngineLoop.Resetting += () => DefaultRecordingDevice = null;

        /// <summary>The device recorded from; null is the default microphone.</summary>
        public static string DefaultRecordingDevice { get; set; }

        /// <summary>Ends the recording in progress, which then returns what was recorded.</summary>
        public static void EndRecording() => UnityEngine.Microphone.End(DefaultRecordingDevice);

        /// <summary>
        /// Records from DefaultRecordingDevice until cancelled, full or ended (EndRecording) and returns the recorded part,
        /// which carries what was spoken. No file is written, so the path is null.
        /// </summary>
        public static async Task<Tuple<string, AudioClip>> StartRecordingAsync<TEncoder>(string clipName = null, string saveDirectory = null, int frequency = 44100, CancellationToken cancellationToken = default)
        {
            await Awaiters.UnityMainThread;
            string device = DefaultRecordingDevice;
            AudioClip recording = UnityEngine.Microphone.Start(device, false, MaxRecordingLength, frequency);
            int recorded = 0;
            while (UnityEngine.Microphone.IsRecording(device) && !cancellationToken.IsCancellationRequested)
            {
                recorded = UnityEngine.Microphone.GetPosition(device);
                await Awaiters.UnityMainThread;
            }

            // Full or cancelled: the recording's position; ended by the host (Microphone.End): the last one seen.
            recorded = Math.Max(recorded, UnityEngine.Microphone.GetPosition(device));
            UnityEngine.Microphone.End(device);
            var data = new float[recorded];
            recording.GetData(data, 0);
            AudioClip clip = AudioClip.Create(clipName ?? recording.name, recorded, 1, frequency, false);
            clip.SetData(data, 0);
            clip.SourceText = recording.SourceText;
            return Tuple.Create((string)null, clip);
        }
    }
}

namespace Utilities.Extensions
{
    /// <summary>Named by an alias in AIChatViewer; the calls there bind to Echo.WaitFor.</summary>
    public static class WaitFor { }
}
