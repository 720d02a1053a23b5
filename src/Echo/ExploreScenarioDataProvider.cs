using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The scenario data of an individual session, where the player plays the scenario alone: the
    /// interactables of the loaded scenario scenes. In a team session the scene's
    /// ExploreScenarioSynchronizer provides them instead.
    /// </summary>
    public class ExploreScenarioDataProvider : MonoBehaviour, IScenarioDataProvider
    {
        public InteractableInstance[] GetInteractables()
        {
            var components = new List<InteractableComponent>();
            InteractableUtility.FindInteractableComponents(components);
            return components.Select(GetInstance).Where(instance => instance != null).ToArray();
        }

        /// <summary>
        /// An interactable keeps the instance it has; one without is given its own, played here.
        /// </summary>
        private static InteractableInstance GetInstance(InteractableComponent component)
        {
            if (component.Instance == null)
            {
                InteractableInstance.FromComponent(component)?.Link(ParameterController.EXPLORE);
            }
            return component.Instance;
        }
    }
}
