using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Echo.Scenario;

namespace Echo.Create.UI
{
	public class RelationListEntry : MonoBehaviour
	{
		public InteractableData[] RelationalInteractableData { get; private set; }
		public string RelationIdentifier { get; private set; }

		[Header("Components")]
		[SerializeField] private TMP_Text _titleText;

		[Header("Condition Prefabs")]
		[SerializeField] private GameObject _conditionEntry;

		[Header("Action Prefabs")]
		[SerializeField] private GameObject _actionEntry;

		[Header("List Objects")]
		[SerializeField] private Transform _conditionsList;
		[SerializeField] private Transform _actionsList;

		[Header("Default Entries")]
		[SerializeField] private RelationConditionListEntry _defaultConditionEntry;
		[SerializeField] private RelationActionListEntry _defaultActionEntry;

		private readonly List<RelationConditionListEntry> _conditions = new List<RelationConditionListEntry>();
		private readonly List<RelationConditionListEntry> _conditionPool = new List<RelationConditionListEntry>();

		private readonly List<RelationActionListEntry> _actions = new List<RelationActionListEntry>();
		private readonly List<RelationActionListEntry> _actionPool = new List<RelationActionListEntry>();

		public readonly CreateRelationBuilder builder = new CreateRelationBuilder();

		private LayoutElement _layoutElement;
		private float _defaultMinHeight;

		private ScenarioEditorUIManager _manager;

		private void Awake()
		{
			_layoutElement = GetComponent<LayoutElement>();

			// Add the default entry objects to the lists
			_conditions.Add(_defaultConditionEntry);
			_actions.Add(_defaultActionEntry);

			// Gather all the entries from the list transforms and add them to their respective pool
			TransformUtility.PopulateWithChildrenOf(_conditionPool, _conditionsList, 1, true);
			TransformUtility.PopulateWithChildrenOf(_actionPool, _actionsList, 1, true);
		}

		private void Start()
		{
			// This is read in Start, after the layout has its authored value, and used as the
			// lower bound in AdjustEntryHeight. Later changes to minHeight do not affect this
			// baseline.
			_defaultMinHeight = _layoutElement.minHeight;
			SetRelationTitle();
		}

		public void RemoveRelation()
			=> _manager.RelationEditor.RemoveRelation(this);

		public void Initialize(ScenarioEditorUIManager manager, RelationCreationData[] creationData, RelationData relationData)
		{
			_manager = manager;
			RelationIdentifier = relationData.relationIdentifier;
			RelationalInteractableData = EchoCreate.interactables.GetInteractablesForRelation(creationData);

			// Initialize the condition entry and its functionality
			_defaultConditionEntry.ContentChanged += OnConditionContentChanged;
			_defaultConditionEntry.OperatorChanged += OnConditionOperatorChanged;
			_defaultConditionEntry.Initialize(this);

			// Initialize the action entry and its functionality
			_defaultActionEntry.DataChanged += OnActionDataChanged;
			_defaultActionEntry.Initialize(this);

			// Initializes the relation with relation data, which can either be default or loaded from an existing storyline.
			InitializeFromRelationData(relationData);

			// Ensure the builder contains all the up to date data
			builder.Initialize(relationData);

			// Schedule a task in the next frame to adjust the relation entry height so that all the conditions and
			// actions initialized above fit properly.
			_manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
		}

		/// <summary>
		/// This writes the default rows' current data into the builder and the node, for a relation
		/// that starts from default data.
		/// </summary>
		public void AddDefaultEntryDataToBuilder()
		{
			builder.AddCondition(_defaultConditionEntry.Content);
			builder.AddAction(_defaultActionEntry.ActionData);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);
		}

		public void AddCondition()
		{
			var condition = CreateCondition();
			condition.ContentChanged += OnConditionContentChanged;
			condition.OperatorChanged += OnConditionOperatorChanged;

			condition.Initialize(this);
			// The operator toggle is only set to its default for rows the author adds. Loaded rows
			// get their operator from the stored data.
			condition.SetDefaultConditionalOperatorToggleValue();

			_conditions.Add(condition);
			builder.AddCondition(condition.Content);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);

			// Schedule a task in the next frame to adjust the relation entry height
			_manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
		}

		public void RemoveCondition(RelationConditionListEntry condition)
		{
			// The list index is also the builder index, so _conditions and the builder must be
			// kept in step. IndexOf returns -1 for an entry that is not in the list, and RemoveAt
			// then throws.
			var index = _conditions.IndexOf(condition);
			_conditions.RemoveAt(index);
			// The builder is updated before the row goes back to the pool, so the node data is
			// rebuilt from the new condition set.
			builder.RemoveCondition(index);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);

			DeleteCondition(condition);

			// Schedule a task in the next frame to adjust the relation entry height
			_manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
		}

		public void AddAction()
		{
			var action = CreateAction();
			action.DataChanged += OnActionDataChanged;
			action.Initialize(this);

			_actions.Add(action);
			builder.AddAction(action.ActionData);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);

			// Schedule a task in the next frame to adjust the relation entry height
			_manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
		}

		public void RemoveAction(RelationActionListEntry action)
		{
			// As with conditions, the position in _actions is the action index in the builder.
			var index = _actions.IndexOf(action);
			_actions.RemoveAt(index);
			builder.RemoveAction(index);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);

			DeleteAction(action);

			// Schedule a task in the next frame to adjust the relation entry height
			_manager.RelationEditor.ScheduleTaskAfterFrame(AdjustEntryHeight);
		}

		public void SetRelationTitle()
		{
			var prefix = EchoCreate.authentication.currentUser.language == "nl-NL" ? "Relatie " : "Relation ";
			// The count uses only active siblings, so hidden relation rows do not take a number.
			// The title number is 1-based.
			var idx = TransformUtility.GetActiveSiblingIndex(transform);
			_titleText.text = prefix + (idx + 1);
		}

		private void InitializeFromRelationData(RelationData data)
		{
			InitializeConditionsFromRelationData(data);
			InitializeActionsFromRelationData(data);
		}

		private void InitializeConditionsFromRelationData(RelationData data)
		{
			// Conditions may be stored as a flat array or as an operator object. Any other token
			// type loads nothing and leaves the default entry untouched.
			switch (data.conditions)
			{
				case JArray conditionsArray: InitializeConditionsFromArray(conditionsArray); break;
				case JObject conditionsObject: InitializeConditionsFromObject(conditionsObject); break;
			}
		}

		private void InitializeConditionsFromArray(JArray conditionsArray)
		{
			// An empty array leaves the default entry as it was. Otherwise element 0 fills the
			// default entry and each further element adds a pooled row.
			if (conditionsArray.Count == 0) return;

			// Enumerate over all the conditions, since these need to be linked as separate entries
			var condition = ConditionContent.FromJToken(conditionsArray[0]);
			_defaultConditionEntry.InitializeFromContent(condition);

			for (var index = 1; index < conditionsArray.Count; index++)
			{
				var newCondition = ConditionContent.FromJToken(conditionsArray[index]);
				AddConditionFromContent(newCondition);
			}
		}

		private void InitializeConditionsFromObject(JObject conditionsObject)
		{
			// Object form: a group with a "conditional" operator and a "conditions" array. Its
			// first element is either a single condition or a nested group that holds the default
			// entry and the conditions linked to it.
			var conditionalOperator = conditionsObject["conditional"].ToString().ToConditionalOperator();
			var conditionsArray = (JArray)conditionsObject["conditions"];
			var innerConditionsObject = (JObject)conditionsArray[0];

			// If two conditions are linked from the beginning, then initialize them in a seperate method since this needs
			// slightly different logic
			if (innerConditionsObject.TryGetValue("conditional", out var innerConditionalToken))
			{
				var innerConditionalOperator = innerConditionalToken.ToString().ToConditionalOperator();
				var innerConditionsArray = (JArray)innerConditionsObject["conditions"];

				var firstCondition = ConditionContent.FromJToken(innerConditionsArray[0]);
				_defaultConditionEntry.InitializeFromContent(firstCondition);

				// The actual main conditionalOperator is the first optional index, since the second condition belongs
				// to a group, being the default object
				InitializeConditionsFromDefaultConditionalObject(conditionsArray, innerConditionsArray, conditionalOperator, innerConditionalOperator);
			}
			else
			{
				// Otherwise there should only be 2 conditions in total, these are the default entry and this conditionalOperator object
				var firstCondition = ConditionContent.FromJToken(innerConditionsObject);
				_defaultConditionEntry.InitializeFromContent(firstCondition);

				InitializeConditionsFromDefaultObject(conditionsArray, conditionalOperator);
			}
		}

		private void InitializeConditionsFromDefaultConditionalObject(JArray conditionsArray, JArray innerConditionsArray, ConditionalOperator conditionalOperator, ConditionalOperator innerConditionalOperator)
		{
			// Enumerate over all the inner conditions, since these need to be linked to the default entry and each other
			for (var index = 1; index < innerConditionsArray.Count; index++)
			{
				var condition = ConditionContent.FromJToken((JObject)innerConditionsArray[index]);
				var conditionEntry = AddConditionFromContent(condition);

				conditionEntry.SetConditionalOperatorToggle(innerConditionalOperator);
			}

			// Initialize the rest of the conditions in a separate method, since these need some separate logic in order to 
			// link them together correctly
			InitializeConditionsFromDefaultObject(conditionsArray, conditionalOperator);
		}

		private void InitializeConditionsFromDefaultObject(JArray conditionsArray, ConditionalOperator conditionalOperator)
		{
			// Index 0 was used for the default entry or its group, so top-level items start at 1.
			for (var index = 1; index < conditionsArray.Count; index++)
			{
				var conditionObject = (JObject)conditionsArray[index];
				if (conditionObject.TryGetValue("conditional", out var innerConditionalToken))
				{
					var innerConditionalOperator = innerConditionalToken.Value<string>().ToConditionalOperator();
					var innerConditionsArray = (JArray)conditionObject["conditions"];

					for (var innerIndex = 0; innerIndex < innerConditionsArray.Count; innerIndex++)
					{
						var condition = ConditionContent.FromJToken((JObject)innerConditionsArray[innerIndex]);
						var conditionListEntry = AddConditionFromContent(condition);
						// The first row of a nested group is linked to the rows before it with the
						// outer operator. Its other rows use the group's own operator. For
						// example, with outer AND and inner OR over [c, d], row c gets AND and row
						// d gets OR.
						var cOperator = innerIndex == 0 ? conditionalOperator : innerConditionalOperator;

						conditionListEntry.SetConditionalOperatorToggle(cOperator);
					}

					continue;
				}

				var content = ConditionContent.FromJToken(conditionObject);
				var entry = AddConditionFromContent(content);

				// The default entry is initialized first, so the first and second condition are always linked with this operator
				entry.SetConditionalOperatorToggle(conditionalOperator);
			}
		}

		private void InitializeActionsFromRelationData(RelationData data)
		{
			// With no saved actions the default action row keeps its own data. Otherwise element 0
			// fills the default row.
			if (data.actions.Count == 0) return;

			var actionDatas = data.actions;
			var defaultActionData = actionDatas[0];
			_defaultActionEntry.InitializeFromActionData(defaultActionData);

			for (var index = 1; index < actionDatas.Count; index++)
			{
				var actionData = actionDatas[index];
				AddActionFromActionData(actionData);
			}
		}

		private RelationConditionListEntry AddConditionFromContent(ConditionContent content)
		{
			var entryObject = CreateCondition();
			entryObject.ContentChanged += OnConditionContentChanged;
			entryObject.OperatorChanged += OnConditionOperatorChanged;
			entryObject.Initialize(this);
			entryObject.InitializeFromContent(content);

			_conditions.Add(entryObject);
			return entryObject;
		}

		private void AddActionFromActionData(ConditionActionData actionData)
		{
			var entry = CreateAction();
			entry.DataChanged += OnActionDataChanged;
			entry.Initialize(this);
			entry.InitializeFromActionData(actionData);

			_actions.Add(entry);
		}

		/// <summary>
		/// This runs one frame after a change so that the rows have been activated or hidden first.
		/// Only active children with a LayoutElement are counted.
		/// </summary>
		private void AdjustEntryHeight()
		{
			var height = _defaultMinHeight;

			// Determine the total height of all the conditions
			var conditionsHeight = 0f;
			foreach (RectTransform condition in _conditionsList)
			{
				if (!condition.gameObject.activeSelf) continue;

				var layout = condition.GetComponent<LayoutElement>();
				if (layout == null) continue;

				conditionsHeight += layout.minHeight;
			}

			// Determine the total height of all the actions
			var actionsHeight = 0f;
			foreach (RectTransform action in _actionsList)
			{
				if (!action.gameObject.activeSelf) continue;

				var layout = action.GetComponent<LayoutElement>();
				if (layout == null) continue;

				actionsHeight += layout.minHeight;
			}

			// Set the new relations height based on the highest value of the conditions and actions, since they
			// are laid out horizontally with each other
			var newRelationHeight = Mathf.Max(conditionsHeight, actionsHeight);
			// The extra 64 makes room for the toggle button row below the lists; the default
			// already holds it.
			height = Mathf.Max(height, newRelationHeight + 64); // toggle-button layout element height

			// For example, rows of 80 and 80 conditions against one 120 action give max(160, 120) =
			// 160, then 160 + 64 = 224, if that is above the default.
			_layoutElement.minHeight = height;
		}

		// -- EVENT METHODS -- // 

		private void OnActionDataChanged(RelationActionListEntry entry)
		{
			var index = _actions.IndexOf(entry);
			var actionData = entry.ActionData;
			builder.UpdateAction(actionData, index);

			var newData = builder.Build();
			// The relation's position among its siblings picks which relation in the node builder
			// is replaced, so it is looked up on every change.
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);
		}

		private void OnConditionContentChanged(RelationConditionListEntry entry)
		{
			var index = _conditions.IndexOf(entry);
			var content = entry.Content;
			builder.UpdateCondition(content, index);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);
		}

		private void OnConditionOperatorChanged(RelationConditionListEntry entry, ConditionalOperator conditionalOperator)
		{
			var index = _conditions.IndexOf(entry);
			// The operator is stored at the row's own index, meaning it is the operator that links
			// this row to the rows before it.
			builder.UpdateConditionalOperator(conditionalOperator, index);

			var newData = builder.Build();
			var dataIndex = _manager.RelationEditor.GetNumberInSameRelationList(this);
			_manager.NodeEditor.builder.UpdateRelation(newData, dataIndex);
		}

		public void OpenMediaBrowser()
			=> _manager.OpenMediaBrowser();

		public void OnMediaBrowserExited()
		{
			// Inactive relations skip the media browser callback.
			if (!isActiveAndEnabled) return;

			foreach (var condition in _conditions)
				condition.OnMediaBrowserExited();

			foreach (var action in _actions)
				action.OnMediaBrowserExited();
		}

		public void Clear()
		{
			// Delete all conditions from the first index until the end
			for (var idx = _conditions.Count - 1; idx >= 1; idx--)
			{
				var condition = _conditions[idx];
				_conditions.RemoveAt(idx);
				DeleteCondition(condition);
			}

			// Delete all actions from the first index until the end
			for (var idx = _actions.Count - 1; idx >= 1; idx--)
			{
				var action = _actions[idx];
				_actions.RemoveAt(idx);
				DeleteAction(action);
			}
		}

		public InteractableData GetDefaultInteractableForCondition()
		{
			// With no relation interactables, the interactable found by RelationIdentifier is used
			// as the fallback.
			if (RelationalInteractableData.Length == 0)
			{
				var id = RelationIdentifier;
				return EchoCreate.interactables.GetInteractableByIdentifier(id);
			}

			// Conditions use the first interactable in the array as default
			return RelationalInteractableData[0];
		}

		public InteractableData GetDefaultInteractableForAction()
		{
			var count = RelationalInteractableData.Length;
			if (count == 0)
			{
				var id = RelationIdentifier;
				return EchoCreate.interactables.GetInteractableByIdentifier(id);
			}

			if (count == 1)
				return RelationalInteractableData[0];

			// Actions use the second configurable interactable as default
			return RelationalInteractableData.GetFirstConfigurableInteractable(1);
		}

		public ParameterData GetDefaultParameterForAction()
		{
			// Determine the default interactable and parameter index to use
			InteractableData interactable;
			var parameterIndex = 0;
			var count = RelationalInteractableData.Length;
			if (count == 0)
			{
				var id = RelationIdentifier;
				interactable = EchoCreate.interactables.GetInteractableByIdentifier(id);
				// When a single interactable is in play, the action starts on parameter index 1 if
				// there is more than one parameter, otherwise on 0.
				parameterIndex = interactable.interactableContent.parameters.Count > 1 ? 1 : 0;
			}
			else if (count == 1 || RelationalInteractableData.Count(data => data.IsConfigurable()) == 1)
			{
				interactable = RelationalInteractableData.GetFirstConfigurableInteractable(0);
				parameterIndex = interactable.interactableContent.parameters.Count > 1 ? 1 : 0;
			}
			else
			{
				// Here parameterIndex stays 0, because the action already uses a different
				// interactable from the condition.
				interactable = RelationalInteractableData.GetFirstConfigurableInteractable(1);
			}

			// Use the default parameter index to return the first configurable parameter
			return interactable.interactableContent.parameters.GetFirstConfigurableParameter(parameterIndex);
		}

		public InteractableData[] GetAvailableInteractables()
		{
			if (RelationalInteractableData.Length == 0)
			{
				// If no interactable data is available, return the one with the relation identifier
				var id = RelationIdentifier;
				var interactable = EchoCreate.interactables.GetInteractableByIdentifier(id);
				// Callers always get at least one element when the identifier lookup returns an
				// interactable.
				return new InteractableData[] { interactable };
			}
			return RelationalInteractableData;
		}

		// -- POOLING METHODS --

		private RelationConditionListEntry CreateCondition()
		{
			RelationConditionListEntry entry;
			if (_conditionPool.Count > 0)
			{
				entry = _conditionPool[0];
				_conditionPool.RemoveAt(0);
				entry.gameObject.SetActive(true);
			}
			else
			{
				entry = Instantiate(_conditionEntry, _conditionsList).GetComponent<RelationConditionListEntry>();
			}

			// Pooled or new entries go to childCount - 2, which keeps the last two children of the
			// list in place below the entries (e.g. the add button). Entries come back in the
			// order they are placed, so visual order matches _conditions order.
			entry.transform.SetSiblingIndex(_conditionsList.childCount - 2);
			return entry;
		}

		private void DeleteCondition(RelationConditionListEntry condition)
		{
			// Moving the entry to the end of the entry area before hiding it keeps the visible
			// rows contiguous and in the same order as _conditions, which the builder indices
			// depend on.
			condition.transform.SetSiblingIndex(_conditionsList.childCount - 2);
			condition.gameObject.SetActive(false);
			// A reused row subscribes again, so the pooled row keeps no handlers.
			condition.ContentChanged -= OnConditionContentChanged;
			condition.OperatorChanged -= OnConditionOperatorChanged;
			_conditionPool.Add(condition);
		}

		private RelationActionListEntry CreateAction()
		{
			RelationActionListEntry entry;
			if (_actionPool.Count > 0)
			{
				entry = _actionPool[0];
				_actionPool.RemoveAt(0);
				entry.gameObject.SetActive(true);
			}
			else
			{
				entry = Instantiate(_actionEntry, _actionsList).GetComponent<RelationActionListEntry>();
			}

			// Same placement rule as for conditions: the last two children of the actions list
			// always stay after the action rows.
			entry.transform.SetSiblingIndex(_actionsList.childCount - 2);
			return entry;
		}

		private void DeleteAction(RelationActionListEntry action)
		{
			// Hidden action rows are moved to the end of the entry area so that visible order
			// keeps matching _actions and the builder indices.
			action.transform.SetSiblingIndex(_actionsList.childCount - 2);
			action.gameObject.SetActive(false);
			action.DataChanged -= OnActionDataChanged;
			_actionPool.Add(action);
		}

		// -- EDITOR METHODS -- //

		[ContextMenu("Copy Relation Data To Clipboard")]
		public void CopyRelationDataToClipboard()
		{
			var json = Newtonsoft.Json.JsonConvert.SerializeObject(builder.Build());
			GUIUtility.systemCopyBuffer = json;
			Debug.Log($"Copied relation data to clipboard:\n{json}");
		}
	}
}
