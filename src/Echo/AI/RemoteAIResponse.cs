/*
 * Holds a response text and turns it into an AudioClip through text-to-speech, using either
 * ElevenLabs or OpenAI. IsLoaded becomes true only after a clip has been assigned. When a required
 * argument is missing, the load logs a message and returns, and IsLoaded stays false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElevenLabs;
using ElevenLabs.TextToSpeech;
using ElevenLabs.Voices;
using OpenAI;
using OpenAI.Audio;
using UnityEngine;
using Voice = ElevenLabs.Voices.Voice;

namespace Echo.AI
{
    public class RemoteAIResponse
    {
        /// <summary>
        /// A single shared instance whose text is "Missing"; loading it changes its state for every
        /// holder of the reference.
        /// </summary>
        public static readonly RemoteAIResponse Missing = new("Missing");

        public bool IsLoaded { get; private set; }
        public AudioClip Clip { get; private set; }

        public string Text { get; private set; }

        public RemoteAIResponse(string text)
        {
            Text = text;
            
            IsLoaded = false;
            Clip = null;
        }

        public async Task LoadAsync(ElevenLabsClient client, Voice voice)
        {
            if (client == null || voice == null || Text == null)
            {
                Debug.Log("Could not load remote AI response. One of required parameters is null.");
                return;
            }
            
            var request = new TextToSpeechRequest(voice, Text, model: ConversationUtility.TurboV2_5_Model);

            // One request produces one clip, which is taken directly as the result.
            VoiceClip clip = await client.TextToSpeechEndpoint.TextToSpeechAsync(request);

            Clip = clip.AudioClip;

            IsLoaded = true;
        }
        
        public async Task LoadAsync(OpenAIClient client, OpenAI.Voice voice)
        {
            if (client == null || Text == null)
            {
                Debug.Log("Could not load remote AI response. One of required parameters is null.");
                return;
            }
            
            var clips = new List<AudioClip>();
            var request = new SpeechRequest(Text, model: OpenAI.Models.Model.TTS_1, voice: voice);

            // Speech arrives as a series of clips, which are collected in order and combined into
            // one clip.
            await client.AudioEndpoint.GetSpeechAsync(request, clip => clips.Add(clip.AudioClip));

            AudioClip generatedClip = ConversationUtility.CombineAudio(clips);
            
            Clip = generatedClip;
            
            IsLoaded = true;
        }
    }
}
