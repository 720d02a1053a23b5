/*
 * The scenario itself, as saved and sent: its meta data and two lists, interactables and AI
 * characters. ScenarioData checks both lists for null and counts them to spot a scenario with
 * nothing interactive.
 */
using System;
using System.Collections.Generic;

namespace Echo.Scenario
{
    [Serializable]
    public class ScenarioContent
    {
        public ScenarioMetaData meta;
        public List<InteractableData> interactables = new();
        public List<AICharacterData> aiCharacters = new();
    }

    [Serializable]
    public struct ScenarioMetaData
    {
        public string title;
        public string description;
        /// <summary>
        /// "conversational" for scenarios played by talking to AI characters.
        /// </summary>
        public string interactionType;
        public SubscriptionTier subscription;
    }
}
