/*
 * Looks up a voice's playback settings by identifier. Find scans the array in order and returns
 * the first match, or the default entry when no identifier matches.
 */
using System;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Per voice, how loud it plays and how much the lip-sync boosts it; voices not listed (or
    /// none) use the defaults.
    /// </summary>
    [CreateAssetMenu(fileName = "AICharacterVoiceSettings", menuName = "Echo/AI/AICharacterVoiceSettings")]
    public class AICharacterVoiceSettings : ScriptableObject
    {
        [Serializable]
        public struct VoiceSetting
        {
            public string voiceIdentifier;
            [Range(0, 1)] public float volume;
            [Range(-1, 1)] public float speechBoost;
        }

        /// <summary>
        /// Unlisted voices play at full volume with no speech boost, since the struct's other
        /// fields stay zero.
        /// </summary>
        [SerializeField] private VoiceSetting _default = new() { volume = 1f };
        [SerializeField] private VoiceSetting[] _voices = Array.Empty<VoiceSetting>();

        public float GetVolumeForIdentifier(string voiceId)
        {
            return Find(voiceId).volume;
        }

        public float GetSpeechBoostForIdentifier(string voiceId)
        {
            return Find(voiceId).speechBoost;
        }

        private VoiceSetting Find(string voiceId)
        {
            // Linear scan: with duplicate identifiers the first entry wins, and the string
            // comparison is exact and case-sensitive.
            foreach (VoiceSetting voice in _voices)
            {
                if (voice.voiceIdentifier == voiceId)
                {
                    return voice;
                }
            }
            return _default;
        }
    }
}
