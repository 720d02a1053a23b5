/*
 * Decides when a stream of received scenario changes has gone quiet long enough to count as
 * settled. Receive records the type of each batch's last change and restarts a shared one-second
 * timer, which Update, called each frame, advances. InitializedScenario fires once after
 * ListenForInitialization, when the last change was an initialization or scenario value and no
 * batch arrived for a second. ReloadedScenario fires once per ListenForReload, when the last
 * change type fits the awaited reload type. Example: batches at 0 and 0.4 seconds settle at 1.4
 * seconds.
 */
using System;
using System.Collections.Generic;
using Echo.Scenario;

namespace Echo.Networking
{
    public class ScenarioChangeReceiver
    {
        public event Action InitializedScenario;
        public event Action ReloadedScenario;

        public bool FinishedInitialization { get; private set; }

        private bool IsInitializing =>
                _lastReceivedChangeType == ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE ||
                _lastReceivedChangeType == ChangeType.SCENARIO_VALUE;

        private bool _isReceivingChanges;
        private ChangeType _lastReceivedChangeType;

        private const float INITIALIZATION_TIMEOUT = 1f;
        private float _currentInitializationTimeout;

        private ScenarioReloadType? _awaitedReloadType;

        public void Receive(List<ChangeInfo> changes)
        {
            if (changes.Count == 0)
            {
                return;
            }

            var lastChange = changes[changes.Count - 1];
            // Only the batch's last change decides which settle checks apply.
            _lastReceivedChangeType = lastChange.changeType;
            // Any new batch restarts the quiet period for both initialization and reload.
            _currentInitializationTimeout = 0f;
            _isReceivingChanges = true;
        }

        public void Update()
        {
            CheckInitialization();
            CheckReload();
        }

        private void CheckInitialization()
        {
            if (!_isReceivingChanges || FinishedInitialization || !IsInitializing)
            {
                return;
            }

            _currentInitializationTimeout += UnityEngine.Time.deltaTime;
            if (_currentInitializationTimeout >= INITIALIZATION_TIMEOUT)
            {
                FinishedInitialization = true;
                // FinishedInitialization blocks further firing until ListenForInitialization
                // resets it.
                InitializedScenario.Invoke();
            }
        }

        private void CheckReload()
        {
            if (!_isReceivingChanges)
            {
                return;
            }

            if (_awaitedReloadType == null)
            {
                return;
            }

            var reloadType = _awaitedReloadType.Value;
            var isReloadingBasedOnType = GetIsReloadingBasedOnType(reloadType);
            if (!isReloadingBasedOnType)
            {
                return;
            }

            // Initialization and reload checks share the timer; while initialization is pending
            // its check has already advanced it this frame.
            if (FinishedInitialization || !IsInitializing)
            {
                _currentInitializationTimeout += UnityEngine.Time.deltaTime;
            }

            if (_currentInitializationTimeout >= INITIALIZATION_TIMEOUT)
            {
                // Clearing the awaited type makes each ListenForReload produce at most one
                // ReloadedScenario.
                _awaitedReloadType = null;
                ReloadedScenario.Invoke();
            }
        }

        private bool GetIsReloadingBasedOnType(ScenarioReloadType reloadType)
        {
            switch (reloadType)
            {
                // A default reload settles only on initialization or scenario values; a restart
                // also accepts scenario actions.
                case ScenarioReloadType.DEFAULT:
                    return IsInitializing;
                case ScenarioReloadType.RESTART:
                    return _lastReceivedChangeType == ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE ||
                        _lastReceivedChangeType == ChangeType.SCENARIO_VALUE ||
                        _lastReceivedChangeType == ChangeType.SCENARIO_ACTION;
                default:
                    return false;
            }
        }

        public void ListenForReload(ScenarioReloadType reloadType)
        {
            // Receiving is switched off until the next batch, so no timer runs on changes from
            // before this call.
            _isReceivingChanges = false;
            _currentInitializationTimeout = 0f;
            _awaitedReloadType = reloadType;
        }

        public void ListenForInitialization()
        {
            _isReceivingChanges = false;
            _currentInitializationTimeout = 0f;
            FinishedInitialization = false;
        }
    }
}
