using System;
using Echo.Scenario;

namespace Echo
{
    /// <summary>
    /// The state of the scenario being played.
    /// </summary>
    public class ScenarioPlayingSystem : EchoSystem
    {
        public event Action<ScenarioState> ScenarioStateChanged;

        public ScenarioState CurrentState { get; private set; }

        /// <summary>
        /// Whether the participants play the scenario together or each on their own.
        /// </summary>
        public ScenarioPlayMode CurrentPlayMode { get; set; }

        public void SetState(ScenarioState state)
        {
            CurrentState = state;
            ScenarioStateChanged?.Invoke(state);
        }
    }
}
