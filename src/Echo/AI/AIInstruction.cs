/*
 * Each method turns one piece of character or scenario data into one or two English sentences for
 * an assistant's instructions; they keep no state and can be called in any order.
 */
using System.Linq;
using Echo.Scenario;

namespace Echo.AI
{
    /// <summary>
    /// The sentences an assistant's instructions are made of.
    /// </summary>
    public static class AIInstruction
    {
        public static string Name(string name)
        {
            return $"Your name is {name}.";
        }

        public static string ScenarioKnowledge(ScenarioData scenario)
        {
            ScenarioMetaData meta = scenario.scenarioContent.meta;
            // The titles are joined with ", "; a scenario without interactables yields an empty
            // list, so the sentence ends in "elements: ."
            string interactables = string.Join(", ", scenario.scenarioContent.interactables.Select(interactable => interactable.interactableContent.title));
            return $"You are part of a scenario. The name of this scenario is {meta.title}. The description is: {meta.description}. " +
                   $"This scenario contains interactive elements: {interactables}.";
        }

        /// <summary>
        /// The five traits, each on a scale from 0 to 10.
        /// </summary>
        public static string Personality(AICharacterPersonality personality)
        {
            // The trait values are inserted as they are; the 0 to 10 range is not checked here.
            return "On a scale from 0 to 10, your personality is as follows: " +
                   $"openness {personality.openness}, orderliness {personality.orderliness}, sociability {personality.sociability}, " +
                   $"kindness {personality.kindness} and emotional stability {personality.stability}. Act accordingly.";
        }

        public static string VectorStoreUsage(string[] files)
        {
            // An empty array gives "your knowledge: ." with no file names.
            return $"Use the files in your vector store as your knowledge: {string.Join(", ", files)}.";
        }
    }
}
