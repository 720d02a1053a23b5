using System;
using Echo.Scenario;

namespace Echo.Create.UI
{
    /// <summary>
    /// An action row of a relation: the parameter to set and its value.
    /// </summary>
    public class RelationActionListEntry : RelationParameterListEntry
    {
        public event Action<RelationActionListEntry> DataChanged;

        public ConditionActionData ActionData => new ConditionActionData
        {
            interactableIdentifier = InteractableIdentifier,
            parameterTitle = ParameterTitle,
            value = Value,
        };

        /// <summary>
        /// Starts on the relation's default interactable and parameter for actions.
        /// </summary>
        public void Initialize(RelationListEntry relation)
        {
            Initialize(relation, relation.GetDefaultInteractableForAction(), relation.GetDefaultParameterForAction());
        }

        public void InitializeFromActionData(ConditionActionData actionData)
        {
            Show(actionData.interactableIdentifier, actionData.parameterTitle, actionData.value);
        }

        public void Remove()
        {
            Relation.RemoveAction(this);
        }

        protected override void OnChanged()
        {
            DataChanged?.Invoke(this);
        }
    }
}
