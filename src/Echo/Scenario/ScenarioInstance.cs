/*
 * Builds, from the scene's components, the instances of the interactables that the loaded
 * catalogue holds, and hands each one to the guide. It then listens to their parameter changes. A
 * pending user input reaches this class when Update reaches the parameter; the change is tagged,
 * raised, and the relations that read that parameter are evaluated.
 */
using System;
using System.Collections.Generic;
using Echo.Shared;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A running copy of the scenario on the guide: the instances of its interactables and its
    /// relations, evaluated whenever a user changes a value. Every change is raised tagged with
    /// the copy's index.
    /// </summary>
    public class ScenarioInstance
    {
        public event Action<JObject> Changed;
        public event Action Evaluated;

        private readonly RelationData[] _relations;

        public ScenarioInstance(int index, IEnumerable<InteractableComponent> components, RelationData[] relations)
        {
            Index = index;
            // A null relation array becomes empty, so evaluation does nothing instead of failing.
            _relations = relations ?? Array.Empty<RelationData>();
            foreach (InteractableComponent component in components)
            {
                InteractableInstance instance = InteractableInstance.FromComponent(component);
                if (instance == null)
                {
                    continue;
                }

                instance.Link(ParameterController.GUIDE);
                instance.ParameterChanged += OnParameterChanged;
                Interactables.Add(instance);
            }
        }

        public int Index { get; }

        public List<InteractableInstance> Interactables { get; } = new List<InteractableInstance>();

        public void InitializeDefaultValues()
        {
            Interactables.ForEach(instance => instance.InitializeDefaultValues());
        }

        /// <summary>
        /// Runs the actions of every relation whose conditions hold.
        /// </summary>
        public void EvaluateRelations()
        {
            // Relations run in array order on the live values, so one relation's actions can
            // change what a later relation's conditions see.
            Array.ForEach(_relations, relation => relation.Evaluate(Interactables, ChangeType.SCENARIO_ACTION));
            Evaluated?.Invoke();
        }

        public void Update()
        {
            Interactables.ForEach(instance => instance.Update());
        }

        private void OnParameterChanged(JObject change)
        {
            // The index is written into the change before it is raised, so listeners receive it
            // already tagged.
            change["scenarioInstanceIndex"] = Index;
            Changed?.Invoke(change);
            // Values set by relation actions come back here as SCENARIO_ACTION and return early,
            // so actions never set off further evaluation.
            if (change["changeType"].EnumValue<ChangeType>() != ChangeType.USER_VALUE)
            {
                return;
            }

            var parameter = ParameterInfo.FromJObject(change);
            Array.ForEach(Array.FindAll(_relations, relation => relation.DependsOn(parameter)), relation => relation.Evaluate(Interactables, ChangeType.SCENARIO_ACTION));
            Evaluated?.Invoke();
        }
    }
}
