using CrazyMinnow.SALSA;
using Echo.Shared;
using UnityEngine;

namespace Echo
{
    public class SalsaCustomAudioProcessor : MonoBehaviour
    {
        private string _voiceIdentifier = null;

        private const float MinExponent = 0.25f; // Corresponds to a speech boost of 1.0
        private const float MaxExponent = 2.5f;  // Corresponds to a speech boost of -1.0

        private readonly float[] _analysisBuffer = new float[1024];
        private Salsa _salsa;
        private Optional<AICharacterVoiceSettings> _settings = Optional<AICharacterVoiceSettings>.None();

        private int _bufferPointer;

        /// <summary>
        /// The buffer holds a single channel, so it is read with no interleave.
        /// </summary>
        private const int Interleave = 1;

        private AudioSource _audio;

        private void Awake()
        {
            _audio = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Set up lip sync to use this analysis processor.
        /// </summary>
        /// <param name="salsa">The Salsa component that will be using this analysis processor.</param>
        /// <param name="settings">The settings for whatever character this is for.</param>
        /// <param name="voiceIdentifier">The identifier of the voice to be used. If null, the default voice settings will be used.</param>
        public void Initialize(Salsa salsa, AICharacterVoiceSettings settings = null, string voiceIdentifier = null)
        {
            _salsa = salsa;
            _salsa.useExternalAnalysis = true;
            _salsa.getExternalAnalysis = GetAnalysisValueLeveragingSalsaAnalyzer;

            _settings = settings != null ? settings : Optional<AICharacterVoiceSettings>.None();
            _voiceIdentifier = voiceIdentifier;

            if (_settings.HasValue)
            {
                SetAudioVolumeFromSettings(_settings.Value);
            }
        }

        /// <summary>
        /// Speech boost follows the new identifier at the next analysis, but volume changes only
        /// when SetAudioVolumeFromSettings runs.
        /// </summary>
        public void SetVoiceIdentifier(string voiceIdentifier)
        {
            _voiceIdentifier = voiceIdentifier;
        }

        public void SetAudioVolumeFromSettings()
        {
            if (_settings.HasValue)
            {
                SetAudioVolumeFromSettings(_settings.Value);
            }
        }

        /// <summary>
        /// Custom analysis for Salsa that is fed into Salsa's analyzer.
        /// </summary>
        /// <param name="data">Frame output buffer.</param>
        /// <param name="channels">Number of channels in the buffer.</param>
        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Only the first channel of each frame is kept, and the wrapping buffer holds the
            // latest 1024 mono samples.
            for (var i = 0; i < data.Length; i += channels)
            {
                // Fill the analysis buffer with samples.
                _analysisBuffer[_bufferPointer] = data[i];
                _bufferPointer++;
                _bufferPointer %= _analysisBuffer.Length;
            }
        }

        private float GetAnalysisValueLeveragingSalsaAnalyzer()
        {
            var analyzedValue = _salsa.audioAnalyzer(Interleave, _analysisBuffer);

            if (!_settings.HasValue)
            {
                // Without settings the analyzer's value is returned unclamped and unshaped.
                return analyzedValue;
            }

            // Pow of a negative base with a fractional exponent gives NaN, so the reading is
            // clamped first.
            analyzedValue = Mathf.Clamp01(analyzedValue);

            var speechBoost = _settings.Value.GetSpeechBoostForIdentifier(_voiceIdentifier);
            float exponent;
            // Lerp clamps t to 0..1, so boosts beyond ±1 act as ±1. A positive boost lowers the
            // exponent toward 0.25 and lifts quiet readings: boost 1 turns 0.16 into about 0.63. A
            // negative boost raises it toward 2.5: boost -1 turns 0.5 into about 0.18.
            if (speechBoost >= 0.0f)
            {
                exponent = Mathf.Lerp(1.0f, MinExponent, speechBoost);
            }
            else
            {
                exponent = Mathf.Lerp(1.0f, MaxExponent, -speechBoost);
            }
            analyzedValue = Mathf.Pow(analyzedValue, exponent);

            return Mathf.Clamp01(analyzedValue);
        }

        private void SetAudioVolumeFromSettings(AICharacterVoiceSettings settings)
        {
            float volume = settings.GetVolumeForIdentifier(_voiceIdentifier);
            _audio.volume = volume;
        }
    }
}
