using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    public static class InteractableUtility
    {
        /// <summary>
        /// Pairs each creation data with the model of its interactable: which group can be used in
        /// which model. An empty model identifier means any model. None before the creation data
        /// is loaded.
        /// </summary>
        public static (string, int)[] ToModelIdentifierGroup(InteractableData[] interactables, InteractableCreateData[] createData)
        {
            return ToModelIdentifierCreateData(interactables, createData).Select(tuple => (tuple.Item1, tuple.Item2.interactableContent.groupId)).ToArray();
        }

        public static (string, InteractableCreateData)[] ToModelIdentifierCreateData(InteractableData[] interactables, InteractableCreateData[] createData)
        {
            return (createData ?? Array.Empty<InteractableCreateData>())
                .Select(data => (interactables.FirstOrDefault(i => i.interactableIdentifier == data.interactableIdentifier).modelIdentifier, data))
                .ToArray();
        }

        /// <summary>
        /// The first configurable interactable at or after the index; otherwise the first configurable one.
        /// </summary>
        public static InteractableData GetFirstConfigurableInteractable(this InteractableData[] interactables, int index)
        {
            return ParameterUtility.GetFirstFrom(interactables, index, interactable => interactable.IsConfigurable());
        }

        /// <returns>Null when none has the identifier.</returns>
        public static InteractableInstance FindInteractableInstance(IEnumerable<InteractableInstance> instances, string identifier)
        {
            return instances.FirstOrDefault(instance => instance.Identifier == identifier);
        }

        public static InteractableComponent FindInteractableComponent(List<InteractableComponent> components, string identifier)
        {
            return components.Find(component => component.Identifier == identifier);
        }

        /// <summary>
        /// Adds every interactable of the loaded scenes to the results.
        /// </summary>
        public static void FindInteractableComponents(List<InteractableComponent> results)
        {
            results.AddRange(UnityEngine.Object.FindObjectsByType<InteractableComponent>(FindObjectsSortMode.None));
        }

        /// <summary>
        /// Adds to the result those of all whose identifier is listed.
        /// </summary>
        public static void InitializeScenarioInteractableList(string[] identifiers, List<InteractableComponent> all, List<InteractableComponent> result)
        {
            result.AddRange(all.Where(component => identifiers.Contains(component.Identifier)));
        }

        public static void InitializeScenarioInteractableList(string[] identifiers, List<InteractableInstance> all, List<InteractableInstance> result)
        {
            result.AddRange(all.Where(instance => identifiers.Contains(instance.Identifier)));
        }
    }
}
