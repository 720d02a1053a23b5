using System.Collections.Generic;
using System.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// Simulates on a participant the relations the guide lets its users simulate: when a user's
    /// change makes a relation's conditions hold, its actions are set at once as local values,
    /// ahead of the guide's own evaluation. A canceled change takes back the actions of the
    /// relations that look at it.
    /// </summary>
    public class ScenarioParticipantRelationEvaluator
    {
        private readonly List<InteractableInstance> _scenarioInstances;

        /// <param name="controllerActorNumber">The participant whose user's changes are simulated.</param>
        public ScenarioParticipantRelationEvaluator(List<InteractableInstance> scenarioInstances, int controllerActorNumber)
        {
            _scenarioInstances = scenarioInstances;
        }

        /// <param name="relations">None before the guide sent them.</param>
        public void EvaluateConditionsForParameters(List<ParameterInfo> parameters, RelationData[] relations)
        {
            foreach (RelationData relation in GetDependingRelations(parameters, relations))
            {
                relation.Evaluate(_scenarioInstances, ChangeType.USER_SIMULATED_VALUE);
            }
        }

        public void EvaluateChangeCancelation(ChangeCancelationInfo cancelation, RelationData[] relations)
        {
            foreach (RelationData relation in GetDependingRelations(new List<ParameterInfo> { cancelation }, relations))
            {
                foreach (ConditionActionData action in relation.actions)
                {
                    InteractableUtility.FindInteractableInstance(_scenarioInstances, action.interactableIdentifier)?.GetParameter(action.parameterTitle)?.Revert();
                }
            }
        }

        private static IEnumerable<RelationData> GetDependingRelations(List<ParameterInfo> parameters, RelationData[] relations)
        {
            return (relations ?? new RelationData[0]).Where(relation => parameters.Any(relation.DependsOn));
        }
    }
}
