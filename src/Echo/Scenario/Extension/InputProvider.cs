using System;
using Echo.Scenario.InputProviders;
using UnityEngine;

namespace Echo.Scenario.Extension
{
    /// <summary>
    /// A source of user input for an interactable: it reports each new state with where the input
    /// came from, and can be put into a state the scenario decides.
    /// </summary>
    public abstract class InputProvider<TState> : MonoBehaviour
    {
        public event Action<TState, ParameterInputSource> StateChanged;

        /// <summary>
        /// The objects the user handles to give this input.
        /// </summary>
        public virtual GameObject[] InputObjects => new[] { gameObject };

        public virtual void OverrideState(TState newValue) { }

        protected void InvokeStateChanged(TState state, ParameterInputSource source)
        {
            StateChanged?.Invoke(state, source);
        }
    }
}
