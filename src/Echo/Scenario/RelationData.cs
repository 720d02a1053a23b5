using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A rule of a scenario: when its conditions hold, its actions run. The conditions are a flat
    /// array, or an object { "conditional": "AND" or "OR", "conditions": [...] } whose elements
    /// are conditions or such objects themselves.
    /// </summary>
    [Serializable]
    public class RelationData
    {
        public string relationIdentifier;
        public JToken conditions = new JArray();
        public List<ConditionActionData> actions = new();

        /// <summary>
        /// Whether a condition looks at the parameter.
        /// </summary>
        public bool DependsOn(ParameterInfo parameter)
        {
            return GetConditions(conditions).Any(condition =>
                condition.interactableIdentifier == parameter.interactableIdentifier && condition.parameterTitle == parameter.parameterTitle);
        }

        /// <summary>
        /// When the conditions hold on the instances' values (all of a flat array), sets the
        /// actions' values as changes of the given type. A condition or action on a parameter
        /// the instances lack fails or is skipped.
        /// </summary>
        /// <returns>Whether the conditions held.</returns>
        public bool Evaluate(IEnumerable<InteractableInstance> instances, ChangeType changeType)
        {
            ParameterInstance Find(string identifier, string title) => InteractableUtility.FindInteractableInstance(instances, identifier)?.GetParameter(title);
            bool Holds(ConditionContent condition) =>
                JValueUtility.CompareValues(Find(condition.interactableIdentifier, condition.parameterTitle)?.GetCurrentJValue(), new JValue(condition.value), condition.comparison);

            if (!IsMet(conditions, Holds))
            {
                return false;
            }

            foreach (ConditionActionData action in actions)
            {
                Find(action.interactableIdentifier, action.parameterTitle)?.SetValue(new JValue(action.value), changeType);
            }

            return true;
        }

        private static bool IsMet(JToken token, Func<ConditionContent, bool> holds)
        {
            if (token is JArray array)
            {
                return array.All(element => IsMet(element, holds));
            }

            if (token is JObject group && group.ContainsKey("conditional"))
            {
                IEnumerable<bool> results = group["conditions"].Select(element => IsMet(element, holds));
                return group["conditional"].ToString().ToConditionalOperator() == ConditionalOperator.OR ? results.Any(met => met) : results.All(met => met);
            }

            return holds(ConditionContent.FromJToken(token));
        }

        private static IEnumerable<ConditionContent> GetConditions(JToken token)
        {
            return token is JArray array ? array.SelectMany(GetConditions)
                : token is JObject group && group.ContainsKey("conditional") ? group["conditions"].SelectMany(GetConditions)
                : new[] { ConditionContent.FromJToken(token) };
        }
    }
}
