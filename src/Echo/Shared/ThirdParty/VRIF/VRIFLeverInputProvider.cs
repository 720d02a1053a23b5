/*
 * Connects a VRIF Lever to HandleInputProvider. Lever down raises the min event and lever up
 * raises the max event, both as physical input. OverrideState moves the lever to its minimum or
 * maximum X rotation. Listeners follow OnEnable and OnDisable.
 */
using Echo.Scenario;
using Echo.Scenario.InputProviders;
using BNG;
using UnityEngine;
using UnityEngine.Events;

namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// A <see cref="HandleInputProvider"/> for a VRIF <see cref="Lever"/>.
    /// Invoke with <see cref="Echo.Scenario.ScenarioEvent.LeverOnEvent"/> and <see cref="Echo.Scenario.ScenarioEvent.LeverOffEvent"/>.
    /// </summary>
    public class VRIFLeverInputProvider : HandleInputProvider
    {
        [SerializeField] 
        private Lever _lever;

        /// <summary>
        /// Builds a new array on every access.
        /// </summary>
        public override GameObject[] InputObjects => new[] { _lever.gameObject };
        
        private void OnEnable()
        {
            _lever.onLeverDown.AddListener(OnLeverDown);
            _lever.onLeverUp.AddListener(OnLeverUp);
        }

        private void OnDisable()
        {
            _lever.onLeverDown.RemoveListener(OnLeverDown);
            _lever.onLeverUp.RemoveListener(OnLeverUp);
        }

        public override void OverrideState(HandleState newValue)
        {
            // AtMax maps to MaximumXRotation; AtMin and any other state map to MinimumXRotation.
            var angle = GetAngleForHandleState(newValue);
            _lever.SetLeverAngle(angle);
        }

        private void OnLeverDown()
        {
            // Down maps to the handle's min and up to its max.
            InvokeOnMinEvent(ParameterInputSource.PHYSICAL);
        }

        private void OnLeverUp()
        {
            InvokeOnMaxEvent(ParameterInputSource.PHYSICAL);
        }
        
        private float GetAngleForHandleState(HandleState state)
        {
            return state switch
            {
                HandleState.AtMin => _lever.MinimumXRotation,
                HandleState.AtMax => _lever.MaximumXRotation,
                _ => _lever.MinimumXRotation
            };
        }
    }
}
