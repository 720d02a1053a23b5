using System;
using System.Collections.Generic;
using Echo.Scenario;

namespace Echo
{
    /// <summary>
    /// The state of the scenario being played. Where the scenario is played here (the Guide), it
    /// holds the running copy of the scenario on the interactables of its scene, and ticks it while
    /// started.
    /// </summary>
    public class ScenarioPlayingSystem : EchoSystem
    {
        public event Action<ScenarioState> ScenarioStateChanged;
        public event Action<SimulationType> ScenarioEvaluated;

        public ScenarioState CurrentState { get; private set; }

        /// <summary>
        /// Whether the participants play the scenario together or each on their own.
        /// </summary>
        public ScenarioPlayMode CurrentPlayMode { get; set; }

        /// <summary>
        /// The interactables found in the played scenario's scene; null before one is played.
        /// </summary>
        public List<InteractableComponent> ScenarioInteractableComponents { get; private set; }

        public List<ScenarioInstance> LoadedInstances { get; } = new List<ScenarioInstance>();

        private RelationData[] _relations;

        public void SetState(ScenarioState state)
        {
            CurrentState = state;
            ScenarioStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Plays the scenario with these relations on the interactables of the loaded scenes: its
        /// defaults are set and its relations run once, then it is started.
        /// </summary>
        public void PlayScenario(RelationData[] relations)
        {
            _relations = relations;
            LoadScenario(true);
        }

        /// <summary>
        /// Plays the scenario again from fresh instances.
        /// </summary>
        public void ReloadScenario(ScenarioReloadType reloadType)
        {
            SetState(ScenarioState.RELOADED);
            LoadScenario(reloadType == ScenarioReloadType.RESTART);
        }

        private void LoadScenario(bool runRelations)
        {
            ScenarioInteractableComponents = new List<InteractableComponent>();
            InteractableUtility.FindInteractableComponents(ScenarioInteractableComponents);
            var instance = new ScenarioInstance(0, ScenarioInteractableComponents, _relations);
            instance.Evaluated += () => ScenarioEvaluated?.Invoke(SimulationType.SCENARIO_SIMULATED);
            LoadedInstances.Clear();
            LoadedInstances.Add(instance);

            SetState(ScenarioState.INITIALIZING_DEFAULT_VALUES);
            instance.InitializeDefaultValues();
            if (runRelations)
            {
                instance.EvaluateRelations();
            }

            SetState(ScenarioState.STARTED);
        }

        private void Update()
        {
            if (CurrentState == ScenarioState.STARTED)
            {
                LoadedInstances.ForEach(instance => instance.Update());
            }
        }
    }
}
