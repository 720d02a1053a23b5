/*
 * Forwards a VRIF Button's down and up UnityEvents to the ButtonInputProvider's press, held and
 * release events, all marked as physical input. Listeners are added in OnEnable and removed in
 * OnDisable.
 */
using Echo.Scenario.Extension;
using Echo.Scenario.InputProviders;
using Echo.Scenario.State;
using UnityEngine;
using BNG;

namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// A <see cref="ButtonInputProvider"/> for interacting with VRIF buttons.
    /// Invokes with <see cref="Echo.Scenario.ScenarioEvent.ButtonPressed"/>.
    /// </summary>
    public class VRIFButtonInputProvider : ButtonInputProvider
    {
        [SerializeField] 
        private Button _button;

        private void OnEnable()
        {
            _button.onButtonUp.AddListener(OnButtonUp);
            _button.onButtonDown.AddListener(OnButtonDown);
        }

        private void OnDisable()
        {
            _button.onButtonUp.RemoveListener(OnButtonUp);
            _button.onButtonDown.RemoveListener(OnButtonDown);
        }
        
        private void OnButtonDown()
        {
            // Held is raised in the same call as press, right after it, not from any later
            // polling.
            InvokePressEvent(ParameterInputSource.PHYSICAL);
            InvokeHeldEvent(ParameterInputSource.PHYSICAL);
        }

        private void OnButtonUp()
        {
            InvokeReleaseEvent(ParameterInputSource.PHYSICAL);
        }
    }
}
