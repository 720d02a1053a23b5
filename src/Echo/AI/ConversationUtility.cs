/*
 * Shared conversation helpers: a map from voice identifiers to speech voices, a compact JSON form
 * of an assistant, joining of audio clips, and sentence-boundary scanning over a StringBuilder.
 * LastIndexOfAnyEndOfSentence combines the private IsEndOfSentence and IsPreceding checks to find
 * the last usable sentence break.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElevenLabs.Models;
using Newtonsoft.Json.Linq;
using OpenAI;
using OpenAI.Assistants;
using UnityEngine;

namespace Echo.AI
{
    public static class ConversationUtility
    {
        public static readonly Model TurboV2_5_Model = new("eleven_turbo_v2_5");

        private static readonly Dictionary<string, Voice> ElevenLabsVoiceIdToSpeechVoice = new()
        {
            { "eQIVHCAcQuAFeJps0K5l", Voice.Onyx },
            { "gUABw7pXQjhjt0kNFBTF", Voice.Echo },
            { "YUdpWWny7k5yb4QCeweX", Voice.Nova },
            { "Xb7hH8MSUJpSbSDYk0k2", Voice.Shimmer }
        };

        public static Voice GetSpeechVoiceFromElevenLabsVoiceId(string elevenLabsVoiceId)
        {
            // Identifiers not in the map fall back to Voice.Fable.
            return ElevenLabsVoiceIdToSpeechVoice.GetValueOrDefault(elevenLabsVoiceId, Voice.Fable);
        }

        public static string AsCompactJson(this AssistantResponse assistant)
        {
            var jObject = JObject.FromObject(assistant);
            // Instructions and response format are removed, and the rest is written without
            // indentation.
            jObject.Remove("instructions");
            jObject.Remove("response_format");
            return jObject.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// The list must hold at least one clip, and every clip is assumed to share the first
        /// clip's frequency and channel count. Interleaved samples are concatenated; for example, a
        /// stereo clip of 100 samples plus one of 50 gives 300 floats and a 150-sample combined
        /// clip.
        /// </summary>
        public static AudioClip CombineAudio(List<AudioClip> clips)
        {
            var totalLength = 0;
            var frequency = clips[0].frequency;
            var channels = clips[0].channels;

            foreach (var clip in clips)
            {
                totalLength += clip.samples * clip.channels;
            }

            var combinedData = new float[totalLength];

            var offset = 0;
            foreach (var clip in clips)
            {
                var data = new float[clip.samples * clip.channels];
                clip.GetData(data, 0);
                for (var i = 0; i < data.Length; i++)
                {
                    combinedData[offset + i] = data[i];
                }

                offset += data.Length;
            }

            var combinedClip = AudioClip.Create("CombinedClip", totalLength / channels, channels, frequency, false);
            combinedClip.SetData(combinedData, 0);
            return combinedClip;
        }

        private const string endOfSentences = ".!?";

        private static bool IsEndOfSentence(this char c)
        {
            return endOfSentences.Contains(c);
        }

        public static bool ContainsEndOfSentence(this StringBuilder sb)
        {
            for (var i = 0; i < sb.Length; i++)
            {
                if (IsEndOfSentence(sb[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static int LastIndexOfAnyEndOfSentence(this StringBuilder sb)
        {
            // Scans from the end. A terminator counts only if the character after it is neither a
            // quote nor a digit, so the period in 3.5 is skipped. A closing quote directly after a
            // terminator returns the quote's index instead, so for Hi." Go the split falls on the
            // quote.
            for (var i = sb.Length - 1; i >= 0; i--)
            {
                if (IsEndOfSentence(sb[i]))
                {
                    if (!sb.IsPreceding(i, '"') && !sb.IsPreceding(i, char.IsNumber))
                    {
                        return i;
                    }
                }
                else if (i != 0 && sb[i] == '"' && IsEndOfSentence(sb[i - 1]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static void EnsureValidText(ref string text, string fallback)
        {
            // Null or empty text takes the fallback; whitespace-only text is kept.
            if (string.IsNullOrEmpty(text))
            {
                text = fallback;
            }
        }

        /// <summary>
        /// The action starts at the first '|'. For "Sure.\n|{...}|" the result is "Sure.", and text
        /// without '|' is left unchanged.
        /// </summary>
        public static void RemoveActionFromTextIfNecessary(ref string text)
        {
            int actionIndex = text.IndexOf('|');
            if (actionIndex == -1)
            {
                return;
            }

            // Only trailing newlines are trimmed, not spaces.
            text = text[..actionIndex].TrimEnd('\n');
        }

        private static bool IsPreceding(this StringBuilder sb, int index, char c)
        {
            // IsPreceding checks the character after index; at the last position there is none, so
            // a terminator at the very end always counts.
            if (index + 1 == sb.Length)
            {
                return false;
            }

            return sb[index + 1] == c;
        }

        private static bool IsPreceding(this StringBuilder sb, int index, Func<char, bool> condition)
        {
            if (index + 1 == sb.Length)
            {
                return false;
            }

            return condition(sb[index + 1]);
        }
    }
}
