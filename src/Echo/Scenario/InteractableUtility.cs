using System;
using System.Linq;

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
    }
}
