/*
 * Keeps an explore client's copy of a guide-run scenario in step over Photon. Initialize finds
 * every interactable in the scene, and the guide's network events then narrow them to the
 * scenario's set, apply the guide's parameter changes and move the client through start, pause,
 * continue, stop and reload. Local non-local-type changes go back to the guide as requests, and
 * user-value changes are also evaluated locally against the relations sent with the initializing
 * event. A ScenarioChangeReceiver, driven from Update, decides when a burst of incoming changes
 * has settled, which fades the screen back in after initialization or reload.
 */
using System;
using System.Collections.Generic;
using Echo.Scenario;
using Echo.Scenario.Extension;
using Echo.Shared;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;

namespace Echo.Networking
{
    public class ExploreScenarioSynchronizer : MonoBehaviour, IScenarioDataProvider
    {
        public event Action<SimulationType> ScenarioEvaluated;
        public event Action ScenarioReset;

        /// <summary>
        /// Subset of _allInteractableComponents whose identifiers the guide listed in its
        /// initialized event; refilled on each such event.
        /// </summary>
        private readonly List<InteractableComponent> _scenarioInteractableComponents = new List<InteractableComponent>();
        /// <summary>
        /// Every interactable component found in the scene by Initialize; network extensions search
        /// this list, not the scenario subset.
        /// </summary>
        private readonly List<InteractableComponent> _allInteractableComponents = new List<InteractableComponent>();
        /// <summary>
        /// One instance per component that InteractableInstance.FromComponent could build, so it
        /// may hold fewer entries than _allInteractableComponents.
        /// </summary>
        private readonly List<InteractableInstance> _allInteractableInstances = new List<InteractableInstance>();
        private readonly List<InteractableInstance> _scenarioInteractableInstances = new List<InteractableInstance>();
        /// <summary>
        /// Components that took a network extension; they are told when this client's scenario
        /// instance gains or loses focus.
        /// </summary>
        private readonly List<InteractableComponent> _extendedInteractableComponents = new List<InteractableComponent>();

        private ScenarioChangeReceiver _changeReceiver;

        /// <summary>
        /// Set by the guide's initialized event and -1 before it; incoming changes with another
        /// index are dropped, and outgoing requests are stamped with it.
        /// </summary>
        private int _sharedScenarioInstanceIndex = -1;
        /// <summary>
        /// Cache for GetControllerActorNumber; -1 means not read yet.
        /// </summary>
        private int _controllerActorNumber = -1;

        /// <summary>
        /// Null until the guide's initialized event creates it over the scenario instances.
        /// </summary>
        private ScenarioParticipantRelationEvaluator _relationEvaluator;
        /// <summary>
        /// Deserialized from the initialized event and handed to components on network extension;
        /// null before that event.
        /// </summary>
        private ScenarioLoadContext _sharedScenarioLoadContext;

        /// <summary>
        /// Gates Update, so the change receiver's timers do not run before the scenario scene is
        /// initialized or while paused or stopped, until the guide continues or reloads.
        /// </summary>
        private bool _isUpdateReady;
        /// <summary>
        /// True from this client's RequestReload until the receiver reports the reload settled; it
        /// blocks local condition evaluation meanwhile.
        /// </summary>
        private bool _isAwaitingReload;
        /// <summary>
        /// Written only from guide events in OnNetworkEventReceived; gates interaction, instance
        /// updates and outgoing change requests.
        /// </summary>
        private ScenarioState _scenarioState;

        /// <summary>
        /// Relations sent with the guide's initializing event, passed to every local evaluation and
        /// cancelation.
        /// </summary>
        private RelationData[] _userSimulatedRelations;

        #region Initialization

        private void Awake()
        {
            // Created in Awake so the receiver and its two subscriptions exist once, before
            // Initialize or any network event can use them.
            _changeReceiver = new ScenarioChangeReceiver();
            _changeReceiver.InitializedScenario += OnScenarioInitialized;
            _changeReceiver.ReloadedScenario += OnScenarioReloaded;
        }

        public void Initialize()
        {
            EchoExplore.MoveGameObjectToScene(gameObject);

            // Instances must exist before the event subscription below, because the guide's
            // initialized event filters them.
            LoadAllInteractableComponents();
            SharedCallbacks.AddCallbackProvider(this);
            PhotonNetwork.NetworkingClient.EventReceived += OnNetworkEventReceived;
        }

        #endregion

        #region IScenarioDataProvider

        public ScenarioPlayerData GetPlayerData()
        {
            if (!PhotonNetwork.InRoom)
            {
                return ScenarioPlayerData.Empty;
            }

            // The controller number is this client's own actor number, cached on first use.
            var controllerActorNumber = GetControllerActorNumber();
            var actorNumber = PUNSession.GetNumberInRoom(PhotonNetwork.LocalPlayer);
            var participantCount = PhotonNetwork.CurrentRoom.PlayerCount;
            return new ScenarioPlayerData(controllerActorNumber, actorNumber, participantCount);
        }

        public void RequestReload(ScenarioReloadType reloadType)
        {
            // The receiver is reset first so changes received before the request cannot count
            // toward settling this reload.
            _changeReceiver.ListenForReload(reloadType);
            EchoNetwork.RequestScenarioReload(reloadType);
            _isAwaitingReload = true;
        }

        public bool CanInteractWithScenario()
        {
            // Both conditions are needed: an explore build whose scenario is paused, stopped or
            // reloaded cannot be interacted with.
            return EchoExplore.IsExploreApplication && _scenarioState == ScenarioState.STARTED;
        }

        public bool CompareToScenarioValue(
            string interactableIdentifier,
            string parameterTitle,
            ComparisonOperator comparison,
            JValue value)
        {
            var localParameter = GetParameter(interactableIdentifier, parameterTitle);

            // A missing interactable or parameter makes every comparison false rather than
            // throwing.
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
            // Only the scenario subset is searched, so an interactable outside the loaded scenario
            // yields null without logging.
            var noun = InteractableUtility.FindInteractableInstance(_scenarioInteractableInstances, interactableIdentifier);
            if (noun == null)
            {
                return null;
            }

            var parameter = noun.GetParameter(parameterTitle);
            if (parameter == null)
            {
                Debug.LogError($"Failed to find parameter with title {parameterTitle} on interactable with identifier {interactableIdentifier}");
                return null;
            }

            return parameter;
        }

        public InteractableInstance[] GetInteractables()
        {
            // Returns a copy, so callers cannot change the list.
            return _scenarioInteractableInstances.ToArray();
        }

        #endregion

        #region Engine Methods

        private void Update()
        {
            if (!_isUpdateReady)
            {
                return;
            }

            // The receiver runs whenever updates are ready, even outside STARTED, so a reload can
            // settle while the state is RELOADED.
            _changeReceiver.Update();

            if (_scenarioState != ScenarioState.STARTED)
            {
                return;
            }

            // Instances tick only while the scenario is started.
            foreach (var scenarioInteractableInstance in _scenarioInteractableInstances)
            {
                scenarioInteractableInstance.Update();
            }
        }

        private void OnDestroy()
        {
            PhotonNetwork.NetworkingClient.EventReceived -= OnNetworkEventReceived;
        }

        #endregion

        #region Networking Methods

        private void OnNetworkEventReceived(EventData data)
        {
            // Event codes not listed below are ignored.
            switch ((MultiplayerEvent)data.Code)
            {
                case MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE:
                    OnScenarioSceneInitializing(data);
                    break;
                case MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE:
                    OnScenarioSceneInitialized(data);
                    break;
                case MultiplayerEvent.STARTED_SCENARIO:
                    // STARTED changes only the state; instances need no call here.
                    _scenarioState = ScenarioState.STARTED;
                    break;
                case MultiplayerEvent.PAUSED_SCENARIO:
                    _scenarioState = ScenarioState.PAUSED;
                    OnScenarioPaused();
                    break;
                case MultiplayerEvent.CONTINUED_SCENARIO:
                    _scenarioState = ScenarioState.STARTED;
                    OnScenarioContinued();
                    break;
                case MultiplayerEvent.STOPPED_SCENARIO:
                    _scenarioState = ScenarioState.STOPPED;
                    OnScenarioStopped();
                    break;
                case MultiplayerEvent.RELOADED_SCENARIO:
                    _scenarioState = ScenarioState.RELOADED;
                    OnScenarioReloading();
                    break;
                case MultiplayerEvent.SCENARIO_CHANGED:
                    var changeData = (byte[])data.CustomData;
                    SynchronizeChanges(changeData);
                    break;
                case MultiplayerEvent.SCENARIO_INSTANCE_CHANGE:
                    OnScenarioInstanceChange(data);
                    break;
                case MultiplayerEvent.PARAMETER_NETWORK_EXTENSION:
                    OnParameterNetworkExtension(data);
                    break;
            }
        }

        private void OnScenarioInstanceChange(EventData data)
        {
            // Payload is [new index, old index]. With this client at index 2, [2, 0] gains focus,
            // [1, 2] loses it and [3, 1] does nothing.
            var customDataArray = (object[])data.CustomData;
            var newInstanceIndex = (int)customDataArray[0];
            var oldInstanceIndex = (int)customDataArray[1];
            if (newInstanceIndex == _sharedScenarioInstanceIndex)
            {
                Debug.Log("Scenario instance changed. Gained focus.");
                foreach (var extendedComponent in _extendedInteractableComponents)
                {
                    extendedComponent.OnScenarioFocusGained(newInstanceIndex);
                }
            }
            else if (oldInstanceIndex == _sharedScenarioInstanceIndex)
            {
                Debug.Log("Scenario instance changed. Lost focus.");
                foreach (var extendedComponent in _extendedInteractableComponents)
                {
                    extendedComponent.OnScenarioFocusLost();
                }
            }
        }

        private void OnParameterNetworkExtension(EventData data)
        {
            // Payload is [interactable identifier, parameter title, scenario instance index].
            var customDataArray = (object[])data.CustomData;
            var interactableIdentifier = (string)customDataArray[0];
            var parameterTitle = (string)customDataArray[1];
            var scenarioInstanceIndex = (int)customDataArray[2];

            var interactableComponent = InteractableUtility.FindInteractableComponent(_allInteractableComponents, interactableIdentifier);
            if (interactableComponent == null)
            {
                Debug.LogWarning($"Could not find interactable component with id {interactableIdentifier} on explore parameter network extension.");
                return;
            }

            Debug.Log($"Extending interactable component {interactableComponent.name}.");
            // An empty title extends the whole component; otherwise the named parameter alone is
            // extended.
            if (parameterTitle == string.Empty)
            {
                interactableComponent.AlignNetworkExtension(scenarioInstanceIndex, _sharedScenarioLoadContext);
            }
            else
            {
                var parameter = interactableComponent.GetParameter(parameterTitle);

                if (parameter == null)
                {
                    Debug.LogWarning($"Could not find parameter component with title {parameterTitle} on interactable with id {interactableIdentifier} on explore parameter network extension.");
                    return;
                }

                interactableComponent.AlignNetworkExtension(parameter, scenarioInstanceIndex, _sharedScenarioLoadContext);
            }

            // Added only after a successful extension, so failed lookups never receive focus
            // calls.
            _extendedInteractableComponents.Add(interactableComponent);
        }

        #endregion

        #region Lifecycle Methods

        private void LoadAllInteractableComponents()
        {
            // Cleared first so a repeated load does not duplicate components or instances.
            _allInteractableComponents.Clear();
            _allInteractableInstances.Clear();

            InteractableUtility.FindInteractableComponents(_allInteractableComponents);

            // Parameters are set up for this client's own actor number, read directly rather than
            // through the cache.
            var controllerActorNumber = PhotonNetwork.LocalPlayer.ActorNumber;

            foreach (var interactableComponent in _allInteractableComponents)
            {
                var interactableInstance = InteractableInstance.FromComponent(interactableComponent);
                if (interactableInstance == null)
                {
                    continue;
                }

                // Every built instance reports changes and cancelations to this class, whether or
                // not it later joins the scenario subset.
                interactableInstance.ParameterChanged += OnInteractableChanged;
                interactableInstance.ParameterCanceledFieldChange += OnInteractableChangeCanceled;
                interactableInstance.Link(ParameterController.EXPLORE);
                interactableInstance.InitializeParametersForParticipant(controllerActorNumber);

                _allInteractableInstances.Add(interactableInstance);
            }

            LogState("Loaded interactable instances");
        }

        private void OnScenarioSceneInitializing(EventData eventData)
        {
            // The payload is a byte array deserialized into the relation list later given to the
            // evaluator.
            var userSimulatedRelations = ScenarioJsonUtility.DeserializeBytesTo<RelationData[]>((byte[])eventData.CustomData);
            _userSimulatedRelations = userSimulatedRelations;
        }

        private void OnScenarioSceneInitialized(EventData data)
        {
            // Payload is [loaded identifiers, scenario instance index, whether the guide listened
            // for changes, load context as JSON].
            var customDataArray = (object[])data.CustomData;
            var loadedInteractableIdentifiers = (string[])customDataArray[0];
            var scenarioInstanceIndex = (int)customDataArray[1];
            var hasListenedForChanges = (bool)customDataArray[2];
            var scenarioLoadContextSerialized = (string)customDataArray[3];
            _sharedScenarioInstanceIndex = scenarioInstanceIndex;

            _scenarioInteractableComponents.Clear();
            _scenarioInteractableInstances.Clear();
            // Components and instances are filtered by the same identifier list so the two
            // scenario subsets match.
            InteractableUtility.InitializeScenarioInteractableList(loadedInteractableIdentifiers, _allInteractableComponents, _scenarioInteractableComponents);
            InteractableUtility.InitializeScenarioInteractableList(loadedInteractableIdentifiers, _allInteractableInstances, _scenarioInteractableInstances);

            var controllerActorNumber = GetControllerActorNumber();
            _relationEvaluator = new ScenarioParticipantRelationEvaluator(_scenarioInteractableInstances, controllerActorNumber);

            // Resets the receiver's timer and initialization flag, and enabling updates lets that
            // timer run from here on.
            _changeReceiver.ListenForInitialization();
            _isUpdateReady = true;
            _sharedScenarioLoadContext = JsonConvert.DeserializeObject<ScenarioLoadContext>(scenarioLoadContextSerialized);
            // When the flag is false the receiver's timed settle is bypassed and initialization is
            // reported at once; otherwise OnScenarioInitialized runs when the receiver raises
            // InitializedScenario.
            if (!hasListenedForChanges)
            {
                OnScenarioInitialized();
            }

            LogState("Loaded scenario interactable instances");
        }

        private void OnScenarioPaused()
        {
            foreach (var scenarioInteractableInstance in _scenarioInteractableInstances)
            {
                scenarioInteractableInstance.PauseParameters();
            }

            // Halts Update, so receiver timers and instance ticks stop until the guide continues
            // or reloads.
            _isUpdateReady = false;

            LogState("Paused scenario interactable instances");
        }

        private void OnScenarioContinued()
        {
            foreach (var scenarioInteractableInstance in _scenarioInteractableInstances)
            {
                scenarioInteractableInstance.ContinueParameters();
            }

            _isUpdateReady = true;

            LogState("Continued scenario interactable instances");
        }

        private void OnScenarioStopped()
        {
            foreach (var scenarioInteractableInstance in _scenarioInteractableInstances)
            {
                scenarioInteractableInstance.StopParameters();
            }

            // As on pause, Update is halted until a continue or reload enables it.
            _isUpdateReady = false;

            LogState("Stopped scenario interactable instances");
        }

        /// <summary>
        /// The screen fades out here and fades back in only when the receiver reports the reload
        /// settled. A reload this client did not ask for is listened for here; a restart settles
        /// on the changes of either reload type.
        /// </summary>
        private void OnScenarioReloading()
        {
            EchoExplore.screen.Fade.FadeScreen(false);
            // A reload after a pause or stop must still settle, so updates are ready again.
            _isUpdateReady = true;
            if (!_isAwaitingReload)
            {
                _changeReceiver.ListenForReload(ScenarioReloadType.RESTART);
            }

            // Parameters are reset for the participant before listeners hear ScenarioReset, so
            // they see the reset values.
            foreach (var scenarioInteractableInstance in _scenarioInteractableInstances)
            {
                scenarioInteractableInstance.ReInitializeParametersForParticipant();
            }

            ScenarioReset?.Invoke();

            LogState("Reloading scenario interactable instances");
        }

        #endregion

        #region Synchronization

        private void SynchronizeChanges(byte[] changeBytes)
        {
            var changes = ScenarioJsonUtility.DeserializeBytesTo<List<ChangeInfo>>(changeBytes);
            var controllerActorNumber = GetControllerActorNumber();

            // Walks backward so RemoveAt does not skip the element after a removed one.
            for (var i = changes.Count - 1; i >= 0; i--)
            {
                var change = changes[i];
                // Changes for another scenario instance and changes owned by this client's own
                // actor number are dropped. Example: of three changes, one from index 1 while this
                // client is at 0 and one owned locally leave one to apply.
                if (change.scenarioInstanceIndex != _sharedScenarioInstanceIndex || change.ownerActorNumber == controllerActorNumber)
                {
                    changes.RemoveAt(i);
                    continue;
                }
            }

            // One default-value initialization change switches the lookup to all instances, since
            // those defaults can target interactables outside the scenario subset.
            var interactableList = GetInteractableListForReceivingChanges(changes);
            for (int i = 0; i < changes.Count; i++)
            {
                SynchronizeChange(changes[i], interactableList);
            }

            // The filtered list goes to the receiver; an empty one leaves its timer untouched, so
            // a batch with nothing for this client does not delay settling.
            _changeReceiver.Receive(changes);

            // Raised for every received batch, even when filtering left nothing to apply.
            ScenarioEvaluated?.Invoke(SimulationType.SCENARIO_SIMULATED);
        }

        private void SynchronizeChange(ChangeInfo changeInfo, List<InteractableInstance> instances)
        {
            var id = changeInfo.interactableIdentifier;
            var interactableInstance = InteractableUtility.FindInteractableInstance(instances, id);

            if (interactableInstance == null)
            {
                // After initialization has finished, missing interactables are skipped without a
                // warning.
                if (!_changeReceiver.FinishedInitialization)
                {
                    Debug.LogWarning($"Could not find interactable component with id {id} on explore during initialization.");
                }
                return;
            }

            interactableInstance.OnParameterUpdateReceivedForParticipant(changeInfo);
        }

        private void OnInteractableChanged(JObject change)
        {
            if (!PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom)
            {
                return;
            }

            // Changes made while the scenario is not started are neither sent nor evaluated.
            if (_scenarioState != ScenarioState.STARTED)
            {
                return;
            }

            var changeType = change["changeType"].EnumValue<ChangeType>();

            if (changeType.IsLocalChange())
            {
                return;
            }

            // Every non-local change goes to the guide; only user-value changes are also evaluated
            // locally.
            RequestParameterUpdate(change);

            if (changeType == ChangeType.USER_VALUE)
            {
                EvaluateConditions(change);
            }
        }

        private void RequestParameterUpdate(JObject change)
        {
            // Writes the index into the caller's JObject so receiving clients can filter by
            // scenario instance.
            change["scenarioInstanceIndex"] = _sharedScenarioInstanceIndex;
            Debug.Log($"[Scenario] Making request for change: {change}");

            EchoNetwork.RequestParameterUpdate(change);
        }

        private void EvaluateConditions(JObject change)
        {
            // While this client awaits its own reload, values are about to be reset, so conditions
            // are not evaluated.
            if (_isAwaitingReload)
            {
                return;
            }
            
            // The single change is wrapped in a list because the evaluator takes a batch.
            var changes = new List<ParameterInfo>() { ParameterInfo.FromJObject(change) };
            _relationEvaluator.EvaluateConditionsForParameters(changes, _userSimulatedRelations);
            ScenarioEvaluated?.Invoke(SimulationType.USER_SIMULATED);
        }

        /// <summary>
        /// Unlike OnInteractableChanged, cancelations are sent whatever the scenario state.
        /// </summary>
        private void OnInteractableChangeCanceled(JObject info)
        {
            if (!PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom)
            {
                return;
            }

            var cancelationInfo = ChangeCancelationInfo.FromJObject(info);
            // Before the guide's initialized event there are no scenario relations to take back.
            _relationEvaluator?.EvaluateChangeCancelation(cancelationInfo, _userSimulatedRelations);

            info["scenarioInstanceIndex"] = _sharedScenarioInstanceIndex;
            Debug.Log($"[Scenario] Making request for cancel: {info}");

            EchoNetwork.RequestParameterUpdateCancel(info);
        }

        private void OnScenarioInitialized()
        {
            // Fades the screen back in and tells the network this client finished initializing.
            EchoExplore.screen.Fade.FadeScreen(true);
            EchoNetwork.RaiseScenarioInitialized();
        }

        private void OnScenarioReloaded()
        {
            EchoExplore.screen.Fade.FadeScreen(true);
            // Clearing the flag re-enables local evaluation and lets a later guide reload fall
            // back to listening for a restart.
            _isAwaitingReload = false;
        }

        private List<InteractableInstance> GetInteractableListForReceivingChanges(List<ChangeInfo> changes)
        {
            for (var i = 0; i < changes.Count; i++)
            {
                if (changes[i].changeType == ChangeType.SCENARIO_INITIALIZED_DEFAULT_VALUE)
                {
                    // Returns the list itself, not a copy.
                    return _allInteractableInstances;
                }
            }

            return _scenarioInteractableInstances;
        }

        #endregion

        private int GetControllerActorNumber()
        {
            // Outside a room -1 is returned and nothing is cached.
            if (!PhotonNetwork.InRoom)
            {
                return -1;
            }

            if (_controllerActorNumber == -1)
            {
                // The first value read in a room is kept; later calls return the cached field.
                _controllerActorNumber = PhotonNetwork.LocalPlayer.ActorNumber;
            }

            return _controllerActorNumber;
        }

        private static void LogState(string state)
        {
            Debug.Log($"[ScenarioPlayer] Scenario is - {state}");
        }
    }
}
