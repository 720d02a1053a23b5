/*
 * Runs on the guide, relaying the guide's scenario player to the explore clients. When the player
 * enters INITIALIZING_DEFAULT_VALUES, every loaded scenario instance's Changed event is subscribed
 * and each non-local change is put into a ScenarioChangeCache. FixedUpdate then sends at most one
 * cached batch every 0.1 seconds through EchoNetwork.RaiseScenarioChanged, until a STOPPED state
 * turns sending off and discards what is pending. The IScenarioDataProvider members read straight
 * from EchoGuide.scenarioPlaying, and the player's evaluation and reload states are forwarded as
 * this class's own events.
 */
using System;
using System.Linq;
using Echo.Scenario;
using Echo.Shared;
using Photon.Pun;
using UnityEngine;

namespace Echo.Networking
{
    public class GuideScenarioSynchronizer : MonoBehaviour, IScenarioDataProvider
    {
        public event Action<SimulationType> ScenarioEvaluated;
        public event Action ScenarioReset;

        private readonly ScenarioChangeCache _changeCache = new ScenarioChangeCache();
        /// <summary>
        /// Seconds between sends. With a fixedDeltaTime of 0.02, a send is tried every fifth fixed
        /// step.
        /// </summary>
        private readonly float _synchronizationInterval = 0.1f;

        private float _currentSynchronizationTime;
        /// <summary>
        /// Set when instance changes start being listened for, cleared on STOPPED; FixedUpdate does
        /// nothing while false.
        /// </summary>
        private bool _isSynchronizationReady;

        #region Initialization

        public void Initialize()
        {
            SharedCallbacks.AddCallbackProvider(this);
            EchoGuide.scenarioPlaying.ScenarioStateChanged += OnScenarioStateChanged;
            EchoGuide.scenarioPlaying.ScenarioEvaluated += OnScenarioEvaluated;
        }

        #endregion

        #region Frame Update

        private void FixedUpdate()
        {
            if (!_isSynchronizationReady)
            {
                return;
            }

            // Fixed time is used, so the send rate follows the physics step and not the frame
            // rate.
            _currentSynchronizationTime += Time.fixedDeltaTime;
            if (_currentSynchronizationTime < _synchronizationInterval)
            {
                return;
            }

            // Only one batch goes out per interval, so 120 cached changes take three intervals:
            // 50, 50, then 20.
            if (!_changeCache.IsEmpty)
            {
                SendChangesToExplores();
            }

            // The timer restarts even when nothing was sent.
            _currentSynchronizationTime = 0f;
        }

        private void OnDestroy()
        {
            EchoGuide.scenarioPlaying.ScenarioStateChanged -= OnScenarioStateChanged;
            EchoGuide.scenarioPlaying.ScenarioEvaluated -= OnScenarioEvaluated;
            // Each loaded instance was subscribed in ListenForScenarioInstanceChanges, so each is
            // unsubscribed here.
            foreach (var scenarioInstance in EchoGuide.scenarioPlaying.LoadedInstances)
            {
                scenarioInstance.Changed -= OnScenarioInstanceChangedForGuide;
            }
        }

        #endregion

        #region Networking Methods

        private void SendChangesToExplores()
        {
            EchoNetwork.RaiseScenarioChanged(_changeCache.GetChangeBytes());
        }

        #endregion

        #region Lifecycle Methods

        private void OnScenarioStateChanged(ScenarioState newScenarioState)
        {
            switch (newScenarioState)
            {
                case ScenarioState.INITIALIZING_DEFAULT_VALUES:
                    ListenForScenarioInstanceChanges();
                    break;
                case ScenarioState.STOPPED:
                    _isSynchronizationReady = false;
                    // Pending changes are discarded so a stopped scenario's updates never reach
                    // the clients.
                    _changeCache.Clear();
                    break;
                case ScenarioState.RELOADED:
                    ScenarioReset?.Invoke();
                    break;
            }
        }

        private void OnScenarioEvaluated(SimulationType type)
        {
            ScenarioEvaluated?.Invoke(type);
        }

        private void ListenForScenarioInstanceChanges()
        {
            foreach (var scenarioInstance in EchoGuide.scenarioPlaying.LoadedInstances)
            {
                scenarioInstance.Changed += OnScenarioInstanceChangedForGuide;
            }

            _isSynchronizationReady = true;
        }

        #endregion

        #region Synchronization

        private void OnScenarioInstanceChangedForGuide(Newtonsoft.Json.Linq.JObject change)
        {
            if (!PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom)
            {
                return;
            }

            // Non-local changes are cached in the order they arrive; the cache batches and sends
            // them later.
            var changeInfo = ChangeInfo.FromJToken(change);

            if (changeInfo.changeType.IsLocalChange())
            {
                return;
            }

            _changeCache.Add(changeInfo);
        }

        #endregion

        #region IScenarioDataProvider

        public ScenarioPlayerData GetPlayerData()
        {
            if (!PhotonNetwork.InRoom)
            {
                return ScenarioPlayerData.Empty;
            }

            // The guide's own actor number is the controller, with no caching.
            var controllerActorNumber = PhotonNetwork.LocalPlayer.ActorNumber;
            var actorNumber = PUNSession.GetNumberInRoom(PhotonNetwork.LocalPlayer);
            var participantCount = PhotonNetwork.CurrentRoom.PlayerCount;
            return new ScenarioPlayerData(controllerActorNumber, actorNumber, participantCount);
        }

        public void RequestReload(ScenarioReloadType reloadType)
        {
            // The guide reloads its scenario player directly; explore clients learn of it through
            // the guide's network events.
            EchoGuide.scenarioPlaying.ReloadScenario(reloadType);
        }

        public bool CanInteractWithScenario()
        {
            return EchoGuide.scenarioPlaying.CurrentState == ScenarioState.STARTED;
        }

        public bool CompareToScenarioValue(
            string interactableIdentifier,
            string parameterTitle,
            ComparisonOperator comparison,
            Newtonsoft.Json.Linq.JValue value)
        {
            var localParameter = GetParameter(interactableIdentifier, parameterTitle);

            if (localParameter == null)
            {
                return false;
            }

            return JValueUtility.CompareValues(localParameter.GetCurrentJValue(), value, comparison);
        }

        public ParameterInstance GetParameter(
            string interactableIdentifier,
            string parameterTitle)
        {
            var interactable = InteractableUtility.FindInteractableInstance(GetInteractables(), interactableIdentifier);

            if (interactable == null)
            {
                return null;
            }

            var parameterInstance = interactable.GetParameter(parameterTitle);

            if (parameterInstance == null)
            {
                Debug.LogError($"Parameter with title {parameterTitle} not found on interactable with identifier {interactableIdentifier}.");
                return null;
            }

            return parameterInstance;
        }

        public InteractableInstance[] GetInteractables()
        {
            var components = EchoGuide.scenarioPlaying.ScenarioInteractableComponents;
            // A new array is built on each call, and an empty one when the player has no component
            // list.
            return components != null ? components.Select(comp => comp.Instance)
                .ToArray() : Array.Empty<InteractableInstance>();
        }

        #endregion
    }
}
