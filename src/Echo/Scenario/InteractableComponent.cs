using Echo.Scenario.Extension;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// An interactable placed in a scenario's scene; its instance holds what the scenario knows of it.
    /// </summary>
    public class InteractableComponent : MonoBehaviour
    {
        [SerializeField] private string _interactableIdentifier;

        public string Identifier => _interactableIdentifier;

        public InteractableInstance Instance { get; set; }

        /// <summary>
        /// The scenario instance whose network extension this component follows; -1 until the guide
        /// extends it.
        /// </summary>
        public int ExtensionInstanceIndex { get; private set; } = -1;

        public ScenarioLoadContext ExtensionLoadContext { get; private set; }

        /// <summary>
        /// Whether the guide is on the extended scenario instance.
        /// </summary>
        public bool HasScenarioFocus { get; private set; }

        public ParameterInstance GetParameter(string title)
        {
            return Instance?.GetParameter(title);
        }

        public void AlignNetworkExtension(int scenarioInstanceIndex, ScenarioLoadContext loadContext)
        {
            ExtensionInstanceIndex = scenarioInstanceIndex;
            ExtensionLoadContext = loadContext;
        }

        public void AlignNetworkExtension(ParameterInstance parameter, int scenarioInstanceIndex, ScenarioLoadContext loadContext)
        {
            parameter.IsNetworkExtended = true;
            AlignNetworkExtension(scenarioInstanceIndex, loadContext);
        }

        public void OnScenarioFocusGained(int instanceIndex)
        {
            HasScenarioFocus = instanceIndex == ExtensionInstanceIndex;
        }

        public void OnScenarioFocusLost()
        {
            HasScenarioFocus = false;
        }
    }
}
