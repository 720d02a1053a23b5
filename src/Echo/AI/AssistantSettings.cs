/*
 * Asset holding the chat model name, which defaults to GPT-4o, and a list of instruction strings
 * edited as text areas.
 */
using System.Collections.Generic;
using UnityEngine;
using OpenAI.Models;

namespace Echo.AI
{
    [CreateAssetMenu(fileName = "AssistantSettings", menuName = "Echo/AI/AssistantSettings")]
    public class AssistantSettings : ScriptableObject
    {
        public string model = Model.GPT4o;
        [TextArea] public List<string> instructions;
    }
}
