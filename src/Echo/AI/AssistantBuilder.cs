using System;
using System.Collections.Generic;
using OpenAI.Assistants;
using UnityEngine;
using Echo.Scenario;
using OpenAI;

namespace Echo.AI
{
    /// <summary>
    /// Assembles several instructions in a single string to be passed on to the AI assistant.
    /// </summary>
    public class AssistantBuilder
    {
        /// <summary>
        /// Joined with ". " when first used, so each sentence ends up with a doubled period; the
        /// "|" delimiters and the JSON keys here must match whatever parses responses into
        /// AICharacterAction.
        /// </summary>
        private static readonly string[] ActionInstructionPrefixes =
        {
            "You can perform actions and can indicate that in JSON format at the end of every response, putting the sign | in front and at the end of the JSON.",
            "The JSON object looks as follows: {\"action\": \"action_name\", \"objectName\": \"object_name\"}.",
            "You can perform 1 action per response.",
            "You only perform actions when you are specifically asked to do so."
        };
        
        // base settings for the assistant
        private readonly string _assistantName;
        private readonly string _model;
        /// <summary>
        /// Order of this list is the order of the final prompt. Base instructions come first, and
        /// nodes added later go before or after them depending on which setter runs first.
        /// </summary>
        private readonly LinkedList<string> _instructions;
        
        // optional settings
        private LinkedListNode<string> _nameNode;
        /// <summary>
        /// Each node is kept so a repeated setter call overwrites its text in place instead of
        /// adding a second copy.
        /// </summary>
        private LinkedListNode<string> _backStoryNode;
        private LinkedListNode<string> _actionTypePrefixNode;
        /// <summary>
        /// Must exist before SetScenarioKnowledge runs, because the action-object sentence is
        /// inserted right after this node.
        /// </summary>
        private LinkedListNode<string> _actionTypesNode;
        private LinkedListNode<string> _actionObjectsNode;
        private LinkedListNode<string> _scenarioKnowledgeNode;
        private LinkedListNode<string> _interactableKnowledgeNode;
        private LinkedListNode<string> _personalityNode;
        private LinkedListNode<string> _vectorStoreUsageNode;
        private LinkedListNode<string> _languageNode;

        /// <summary>
        /// Creates a new builder with the given assistant name and base settings.
        /// </summary>
        /// <param name="assistantName">The name of the assistant.</param>
        /// <param name="baseSettings">The base settings for the assistant.</param>
        public AssistantBuilder(string assistantName, AssistantSettings baseSettings)
        {
            _assistantName = assistantName;
            _model = baseSettings.model;
            // Copies the base instructions, so changes made through this builder never touch the
            // AssistantSettings array.
            _instructions = new LinkedList<string>(baseSettings.instructions);
        }

        /// <summary>
        /// Sets the name of the agent.
        /// </summary>
        /// <param name="name">The name to set.</param>
        public AssistantBuilder SetName(string name)
        {
            string instruction = AIInstruction.Name(name);

            // Create the name node
            if (_nameNode == null)
            {
                _nameNode = new LinkedListNode<string>(instruction);
                // The name always goes to the very front, even if a backstory node was added
                // earlier. The backstory then ends up after the name only by coincidence of order.
                _instructions.AddFirst(_nameNode);
                return this;
            }
            
            // Update the name node
            _nameNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Sets a preset instruction for the agent.
        /// </summary>
        /// <param name="instructions">The preset instructions.</param>
        public AssistantBuilder SetPresetInstructions(string instructions)
        {
            // Create the backstory node if it doesn't exist
            if (_backStoryNode == null)
            {
                // Shares the backstory node, so preset instructions and SetBackstory replace each
                // other; whichever runs last wins.
                _backStoryNode = new LinkedListNode<string>(instructions);

                // Add the backstory node after the name node (or after the base instructions if no name exists)
                if (_nameNode == null)
                {
                    // With no name yet, this goes to the front, and a later SetName still places
                    // the name before it.
                    _instructions.AddFirst(_backStoryNode);
                    return this;
                }
                
                _instructions.AddAfter(_nameNode, _backStoryNode);
                return this;
            }
            
            // Update the backstory node
            _backStoryNode.Value = instructions;
            return this;
        }

        /// <summary>
        /// Sets the backstory for the AI assistant to use during the conversation.
        /// </summary>
        /// <param name="backstory">The backstory for the persona.</param>
        public AssistantBuilder SetBackstory(string backstory, string language)
        {
            // Null or empty leaves any earlier backstory unchanged rather than clearing it.
            if (string.IsNullOrEmpty(backstory))
            {
                return this;
            }
            
            // Add a period at the end of the backstory to make sure its a complete sentence
            if (!backstory.EndsWith('.'))
            {
                backstory += ".";
            }
            
            // Pass the language for consistency when speaking in different languages
            string instruction = $"Your backstory is as follows ({language}): " + "\"" + backstory + "\"";

            // Create the backstory node if it doesn't exist
            if (_backStoryNode == null)
            {
                _backStoryNode = new LinkedListNode<string>(instruction);

                // Add the backstory node after the name node (or after the base instructions if no name exists)
                if (_nameNode == null)
                {
                    _instructions.AddFirst(_backStoryNode);
                    return this;
                }
                
                _instructions.AddAfter(_nameNode, _backStoryNode);
                return this;
            }
            
            // Update the backstory node
            _backStoryNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Flags all possible action types.
        /// </summary>
        public AssistantBuilder SetAllActionTypes()
        {
            // Inverting NONE sets every bit, so every defined flag passes the HasFlag check in
            // GetActionString.
            return SetActionTypes(~AICharacterActionType.NONE);
        }

        /// <summary>
        /// Sets the types of actions the AI assistant is allowed to perform.
        /// </summary>
        /// <param name="actions">The action types the AI is allowed to perform.</param>
        public AssistantBuilder SetActionTypes(AICharacterActionType actions)
        {
            // Create the actions prefix node if it doesn't exist
            if (_actionTypePrefixNode == null)
            {
                // The prefix is added only once, at the end of the list as it stands at that
                // moment. Setters that append later place their text after it.
                string actionPrefix = string.Join(" ", ActionInstructionPrefixes);
                _actionTypePrefixNode = new LinkedListNode<string>(actionPrefix);

                _instructions.AddLast(_actionTypePrefixNode);
            }
            
            // If actions has no defined flags, this returns null and the instruction reads
            // "Actions you can perform: ."
            string actionString = GetActionString(actions);
            string instruction = $"Actions you can perform: {actionString}.";

            // Create the actions node if it doesn't exist
            if (_actionTypesNode == null)
            {
                _actionTypesNode = new LinkedListNode<string>(instruction);
                
                // Puts the action list directly after the prefix, so the two sentences always stay
                // together.
                _instructions.AddAfter(_actionTypePrefixNode, _actionTypesNode);
                return this;
            }
            
            // Update the actions node
            _actionTypesNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Sets the knowledge about the environment the AI assistant has.
        /// </summary>
        /// <param name="scenario">The scenario data containing additional environmental knowledge.</param>
        public AssistantBuilder SetScenarioKnowledge(ScenarioData scenario)
        {
            string instruction = AIInstruction.ScenarioKnowledge(scenario);
            
            // Create the scenario knowledge node if it doesn't exist
            if (_scenarioKnowledgeNode == null)
            {
                _scenarioKnowledgeNode = new LinkedListNode<string>(instruction);

                // Appended only on the first call; later calls replace the text but keep its
                // original position.
                _instructions.AddLast(_scenarioKnowledgeNode);
            }
            // Update the scenario knowledge node
            else
            {
                _scenarioKnowledgeNode.Value = instruction;
            }

            // Knowledge of the scenario implies additional knowledge about objects that can be interacted with
            SetActionObjectKnowledge(scenario.scenarioContent.interactables);
            
            return this;
        }

        /// <summary>
        /// Sets the objects that the AI assistant can perform actions on.
        /// </summary>
        /// <param name="scenarioInteractableData">The object names with their corresponding action types.</param>
        private void SetActionObjectKnowledge(List<InteractableData> scenarioInteractableData)
        {
            // Ensure that the action types have been set first, otherwise the instruction does not make much sense
            if (_actionTypesNode is null)
            {
                // Silently skipping this leaves the scenario knowledge in place without any object
                // list. Call SetActionTypes or SetAllActionTypes before SetScenarioKnowledge.
                Debug.LogError("You must add action types before adding action objects.");
                return;
            }
            
            List<string> objectActionData = new List<string>();
            
            if (scenarioInteractableData.Count > 0)
            {
                for (int i = 0; i < scenarioInteractableData.Count; i++)
                {
                    InteractableContent interactableData = scenarioInteractableData[i].interactableContent;
                    
                    // Retrieve the string names of the action types the object can be interacted with
                    string actionString = GetActionString(interactableData.meta.aiInteraction);

                    // Can not interact with this object at all
                    if (actionString is null)
                    {
                        continue;
                    }
                    // Format as [object title] ([actions])
                    string objectActionInstructionString = $"{interactableData.title} ({actionString})";
                        
                    objectActionData.Add(objectActionInstructionString);
                }
            }
            
            // At least one object can be interacted with
            string output;
            // An empty or fully non-interactive list still produces an explicit refusal
            // instruction instead of dropping the node.
            if (objectActionData.Count > 0)
            {
                output = $"The only objects you can perform actions on are: {string.Join(", ", objectActionData)}. " +
                         $"If an action is asked of you that is not possible, you will tell the user that you cannot perform that action.";
            }
            // No objects can be interacted with
            else
            {
                output = $"There are no objects you can perform actions on. " +
                         $"If an action is asked of you, you will tell the user that you cannot perform that action.";
            }

            // Set the object action node if it wasn't created before
            if (_actionObjectsNode == null)
            {
                _actionObjectsNode = new LinkedListNode<string>(output);

                // Placed after the action types node, so it follows the action list regardless of
                // what was appended in between.
                _instructions.AddAfter(_actionTypesNode, _actionObjectsNode);
                return;
            }
            
            // Update the object action node
            _actionObjectsNode.Value = output;
        }

        /// <summary>
        /// Sets knowledge about interactables in scenarios, the current scene, or all scenes.
        /// </summary>
        /// <param name="type">The type of knowledge the AI has.</param>
        /// <param name="interactableData">The data of interactable elements corresponding to the type of knowledge.</param>
        public AssistantBuilder SetInteractableKnowledge(InteractableKnowledgeType type, IEnumerable<InteractableData> interactableData)
        {
            string instructionPrefix = GetInteractableKnowledgeInstructionString(type);
            string interactableKnowledgeList = GetInteractableKnowledgeListString(interactableData);
            
            // Skip if no interactables were found
            if (interactableKnowledgeList is null)
            {
                return this;
            }
            
            // A null prefix from an unmatched enum value yields an instruction starting with ". ".
            string instruction = $"{instructionPrefix}. A list of the interactive elements with their description is: {interactableKnowledgeList}.";

            // Create the knowledge node if it doesn't exist
            if (_interactableKnowledgeNode == null)
            {
                _interactableKnowledgeNode = new LinkedListNode<string>(instruction);
                
                _instructions.AddLast(_interactableKnowledgeNode);
                return this;
            }
            
            // Update the knowledge node
            _interactableKnowledgeNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Sets the personality of the AI assistant.
        /// </summary>
        /// <param name="personality">The personality</param>
        public AssistantBuilder SetPersonality(AICharacterPersonality personality)
        {
            string instruction = AIInstruction.Personality(personality);

            // Create the personality node if it doesn't exist
            if (_personalityNode == null)
            {
                _personalityNode = new LinkedListNode<string>(instruction);
            
                _instructions.AddLast(_personalityNode);
                return this;
            }
            
            // Update the personality node
            _personalityNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Sets the instructions on how to use the knowledge present in the vector store.
        /// </summary>
        /// <param name="files">The filenames in the vector store</param>
        public AssistantBuilder SetVectorStoreUsage(string[] files)
        {
            string instruction = AIInstruction.VectorStoreUsage(files);
            
            // Create the vector store node if it doesn't exist
            if (_vectorStoreUsageNode == null)
            {
                _vectorStoreUsageNode = new LinkedListNode<string>(instruction);
            
                _instructions.AddLast(_vectorStoreUsageNode);
                return this;
            }
            
            // Update the vector store node
            _vectorStoreUsageNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Sets the language of the AI assistant.
        /// </summary>
        /// <param name="language">The language code retrieved from the application.</param>
        public AssistantBuilder SetLanguage(string language)
        {
            // Only these codes map to a language name; any other code, including null-safe lookups
            // of unknown keys, falls back to the generic phrase.
            Dictionary<string, string> languages = new Dictionary<string, string>
            {
                { "nl", "Dutch" },
                { "en", "English" }
            };

            string instruction = $"Answer in {languages.GetValueOrDefault(language, "your language of choice")} unless spoken to in another language.";
            
            // Create the language node if it doesn't exist
            if (_languageNode == null)
            {
                _languageNode = new LinkedListNode<string>(instruction);
                
                _instructions.AddLast(_languageNode);
                return this;
            }
            
            // Update the language node
            _languageNode.Value = instruction;
            return this;
        }

        /// <summary>
        /// Retrieves a string representation of the actions the AI assistant can perform.
        /// </summary>
        /// <param name="actions">The action types</param>
        private static string GetActionString(AICharacterActionType actions)
        {
            // Get all included action types and put them in a list
            List<string> aiAssistantActions = new List<string>();
            // Names are lowercased to match the "action" values the model is told to emit;
            // OnResponseActionProcessed uppercases them again to parse.
            foreach (AICharacterActionType type in Enum.GetValues(typeof(AICharacterActionType)))
            {
                // Skipped explicitly because HasFlag(NONE) is true for every value.
                if (type == AICharacterActionType.NONE)
                {
                    continue;
                }

                if (!actions.HasFlag(type))
                {
                    continue;
                }
                
                aiAssistantActions.Add(type.ToString().ToLowerInvariant());
            }

            if (aiAssistantActions.Count == 0)
            {
                // Callers treat null as "no actions" instead of an empty string.
                return null;
            }

            return string.Join(", ", aiAssistantActions);
        }

        /// <summary>
        /// Retrieves a string instruction corresponding to the type of knowledge the AI assistant has about interactables.
        /// </summary>
        /// <param name="knowledgeType">The type of knowledge the AI has.</param>
        private static string GetInteractableKnowledgeInstructionString(InteractableKnowledgeType knowledgeType)
        {
            return knowledgeType switch
            {
                InteractableKnowledgeType.SCENARIO => "You have knowledge about interactive elements in the scenario",
                InteractableKnowledgeType.MODEL => "You have knowledge about all interactive elements in the scene",
                InteractableKnowledgeType.ALL => "You have knowledge about all interactive elements in all scenarios",
                _ => null
            };
        }
        
        /// <summary>
        /// Retrieves a string representation of a list of interactable data describing their description.
        /// </summary>
        /// <param name="interactableData">The interactable data</param>
        private static string GetInteractableKnowledgeListString(IEnumerable<InteractableData> interactableData)
        {
            List<string> descriptions = new List<string>();

            foreach (InteractableData data in interactableData)
            {
                // Store the description if it exists
                string description = data.interactableContent.meta.description;
                if (string.IsNullOrEmpty(description))
                {
                    continue;
                }
                
                string info = $"{data.interactableContent.title}: {description}";
                
                descriptions.Add(info);
            }

            if (descriptions.Count == 0)
            {
                return null;
            }

            // Example: "Pump: moves water, Valve: controls flow". Commas inside a description
            // cannot be told apart from the separators.
            return string.Join(", ", descriptions);
        }

        /// <summary>
        /// Builds the assistant creation request.
        /// </summary>
        public CreateAssistantRequest Build()
        {
            // Concatenate all instructions
            string instructions = string.Join(" ", _instructions);
            
            string assistantName = _assistantName;
            return new CreateAssistantRequest(
                model: _model, 
                name: assistantName, 
                instructions: instructions
                );
        }
    }
}
