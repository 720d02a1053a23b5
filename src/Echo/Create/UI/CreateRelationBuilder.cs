using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using Newtonsoft.Json.Linq;

namespace Echo.Create.UI
{
    /// <summary>
    /// Keeps one relation's rows (conditions, each with the operator that links it to the rows
    /// before it, and actions) and builds its RelationData. AND binds closer than OR: with any OR,
    /// the conditions are an OR object whose elements are the rows or the AND groups between the
    /// ORs; otherwise an AND object of the rows; a single condition is a flat array.
    /// </summary>
    public class CreateRelationBuilder
    {
        private readonly List<ConditionContent> _conditions = new List<ConditionContent>();
        private readonly List<ConditionalOperator> _operators = new List<ConditionalOperator>();
        private readonly List<ConditionActionData> _actions = new List<ConditionActionData>();
        private string _relationIdentifier;

        public void Initialize(RelationData data)
        {
            _relationIdentifier = data.relationIdentifier;
            _conditions.Clear();
            _operators.Clear();
            _actions.Clear();
            _actions.AddRange(data.actions);

            if (data.conditions is JArray array)
            {
                foreach (JToken condition in array) AddCondition(ConditionContent.FromJToken(condition));
            }
            else if (data.conditions is JObject group)
            {
                AddGroup(group, ConditionalOperator.AND);
            }
        }

        /// <summary>
        /// The first row of a group is linked by the operator of the group around it, the others by
        /// the group's own.
        /// </summary>
        private void AddGroup(JObject group, ConditionalOperator outerOperator)
        {
            ConditionalOperator groupOperator = group["conditional"].ToString().ToConditionalOperator();
            JToken[] elements = group["conditions"].ToArray();
            for (int i = 0; i < elements.Length; i++)
            {
                ConditionalOperator linkOperator = i == 0 ? outerOperator : groupOperator;
                if (elements[i] is JObject inner && inner.ContainsKey("conditional"))
                {
                    AddGroup(inner, linkOperator);
                }
                else
                {
                    AddCondition(ConditionContent.FromJToken(elements[i]));
                    UpdateConditionalOperator(linkOperator, _conditions.Count - 1);
                }
            }
        }

        public void AddCondition(ConditionContent content)
        {
            _conditions.Add(content);
            _operators.Add(ConditionalOperator.AND);
        }

        public void RemoveCondition(int index)
        {
            _conditions.RemoveAt(index);
            _operators.RemoveAt(index);
        }

        public void UpdateCondition(ConditionContent content, int index)
        {
            _conditions[index] = content;
        }

        public void UpdateConditionalOperator(ConditionalOperator conditionalOperator, int index)
        {
            _operators[index] = conditionalOperator;
        }

        public void AddAction(ConditionActionData action)
        {
            _actions.Add(action);
        }

        public void RemoveAction(int index)
        {
            _actions.RemoveAt(index);
        }

        public void UpdateAction(ConditionActionData action, int index)
        {
            _actions[index] = action;
        }

        public RelationData Build()
        {
            return new RelationData
            {
                relationIdentifier = _relationIdentifier,
                conditions = _conditions.Count <= 1 ? new JArray(_conditions.Select(c => c.ToJObject())) : BuildConditionsObject(),
                actions = new List<ConditionActionData>(_actions),
            };
        }

        private JObject BuildConditionsObject()
        {
            bool anyOr = _operators.Skip(1).Contains(ConditionalOperator.OR);
            var groups = new List<List<JObject>>();
            for (int i = 0; i < _conditions.Count; i++)
            {
                if (i == 0 || !anyOr || _operators[i] == ConditionalOperator.OR) groups.Add(new List<JObject>());
                groups[^1].Add(_conditions[i].ToJObject());
            }

            return new JObject
            {
                ["conditional"] = (anyOr ? ConditionalOperator.OR : ConditionalOperator.AND).ToString(),
                ["conditions"] = new JArray(groups.Select(g => g.Count == 1 ? g[0]
                    : new JObject { ["conditional"] = ConditionalOperator.AND.ToString(), ["conditions"] = new JArray(g) })),
            };
        }
    }
}
