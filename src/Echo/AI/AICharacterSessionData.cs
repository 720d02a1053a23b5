/*
 * Holds the identifiers that tie one character to an assistant, a conversation thread, a voice and
 * a language, with a validity check and a one-line description for logs.
 */
using System;
using OpenAI;
using OpenAI.Assistants;
using Newtonsoft.Json;
using UnityEngine;

namespace Echo.AI
{
    [Serializable]
    public struct AICharacterSessionData
    {
        public string characterName;
        public string assistantId;
        public string threadId;
        public string voiceId;
        public string language;
        
        /// <summary>
        /// characterName is not checked; the other four fields must all be non-null and non-empty.
        /// </summary>
        public bool IsValid() => !string.IsNullOrEmpty(assistantId) && !string.IsNullOrEmpty(threadId) && !string.IsNullOrEmpty(voiceId) && !string.IsNullOrEmpty(language);

        public override string ToString()
        {
            return $"name: {characterName} - assistant id: {assistantId} - thread id: {threadId} - voice id: {voiceId} - language: {language}";
        }
    }
}
