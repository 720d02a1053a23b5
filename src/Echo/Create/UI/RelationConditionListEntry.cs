/*
 * Adds a comparison operator to the base row's interactable, parameter and value, and reports two
 * kinds of change separately: ContentChanged for anything that alters the ConditionContent, and
 * OperatorChanged when the AND/OR toggle flips. Listeners are added in OnEnable and removed in
 * OnDisable, so a disabled row raises no events. Values set from code go through the WithoutNotify
 * setters, so loading stored data does not report a change back to the relation.
 */
using System;
using System.Linq;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A condition row of a relation: a parameter compared to a value, linked to the rows before
    /// it by its operator toggle (on: AND, off: OR).
    /// </summary>
    public class RelationConditionListEntry : RelationParameterListEntry
    {
        public event Action<RelationConditionListEntry> ContentChanged;
        public event Action<RelationConditionListEntry, ConditionalOperator> OperatorChanged;

        [SerializeField] private TMP_Dropdown _comparisonDropdown;
        [SerializeField] private Toggle _andToggle;

        /// <summary>
        /// Kept here because the comparison is not part of the base row's state; Content reads it.
        /// </summary>
        private ComparisonOperator _comparison;

        public ConditionContent Content => new ConditionContent
        {
            interactableIdentifier = InteractableIdentifier,
            parameterTitle = ParameterTitle,
            comparison = _comparison,
            value = Value,
        };

        private void Awake()
        {
            _comparisonDropdown.ClearOptions();
            // The options follow the enum's declaration order, so casting a dropdown index to
            // ComparisonOperator, and back in SetComparison, matches only while the enum's values
            // run consecutively from zero in that order.
            _comparisonDropdown.AddOptions(Enum.GetNames(typeof(ComparisonOperator)).ToList());
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _comparisonDropdown.onValueChanged.AddListener(OnComparisonChosen);
            _andToggle.onValueChanged.AddListener(OnOperatorToggled);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _comparisonDropdown.onValueChanged.RemoveListener(OnComparisonChosen);
            _andToggle.onValueChanged.RemoveListener(OnOperatorToggled);
        }

        /// <summary>
        /// Starts on the relation's default interactable and its first configurable parameter.
        /// </summary>
        public void Initialize(RelationListEntry relation)
        {
            InteractableData interactable = relation.GetDefaultInteractableForCondition();
            // Index 0 is passed to GetFirstConfigurableParameter; if it gives null, Show falls
            // back to the first configurable parameter it finds itself.
            Initialize(relation, interactable, interactable.interactableContent.parameters.GetFirstConfigurableParameter(0));
            SetComparison(ComparisonOperator.EQUAL);
        }

        public void InitializeFromContent(ConditionContent content)
        {
            Show(content.interactableIdentifier, content.parameterTitle, content.value);
            SetComparison(content.comparison);
        }

        private void SetComparison(ComparisonOperator comparison)
        {
            _comparison = comparison;
            _comparisonDropdown.SetValueWithoutNotify((int)comparison);
        }

        public void SetDefaultConditionalOperatorToggleValue()
        {
            SetConditionalOperatorToggle(ConditionalOperator.AND);
        }

        public void SetConditionalOperatorToggle(ConditionalOperator conditionalOperator)
        {
            // On means AND; with notification off, setting the toggle from stored data does not
            // raise OperatorChanged.
            _andToggle.SetIsOnWithoutNotify(conditionalOperator == ConditionalOperator.AND);
        }

        public void Remove()
        {
            Relation.RemoveCondition(this);
        }

        private void OnComparisonChosen(int index)
        {
            _comparison = (ComparisonOperator)index;
            OnChanged();
        }

        private void OnOperatorToggled(bool isAnd)
        {
            OperatorChanged?.Invoke(this, isAnd ? ConditionalOperator.AND : ConditionalOperator.OR);
        }

        protected override void OnChanged()
        {
            ContentChanged?.Invoke(this);
        }
    }
}
