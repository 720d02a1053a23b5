/*
 * Moves the local desktop player: a PlayerInputDriver built for the active DesktopPlayerControls
 * scheme moves this transform every frame, and in team sessions a networked proxy eases after it.
 * Photon events, Explore state changes and room join and leave events switch the control scheme
 * for each scenario, track whether the player is in a session, and lock or unlock the cursor. In
 * schemes that are not mouse-only, holding Ctrl frees the cursor and pauses the driver, and the
 * menu action opens and closes the menu popup. The driver is first created in Start, so the public
 * calls that use it need Start to have run.
 */
using Echo;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared;
using Echo.Shared.Player;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

[SelectionBase]
public sealed class DesktopPlayerController : MonoBehaviour, IDesktopPlayerController
{       
    #region Inspector

    [Header("References")]
    [SerializeField] private Camera _camera;
    [SerializeField] private ExploreMainMenuPopup _menuPopup;
    [SerializeField] private PlayerConversationBehaviour _conversationBehaviour;
    [SerializeField] private DesktopPlayerInteractionDriver _interactionDriver;
    [SerializeField] private RectTransform _interactionCrosshair;

    [Header("Control Options")]
    [SerializeField] private DesktopPlayerControls _controls;
    [SerializeField] private PlayerInputControlOptions _options;
    
    [Header("Standalone")]
    [SerializeField] private StandalonePlayerProxy _standaloneProxy;
    
    #endregion
    
    #region Properties
    
    /// <summary>
    /// Ctrl is the hold-to-free-cursor key read by UpdateMouseCursorState.
    /// </summary>
    public static ButtonControl CursorControl => Keyboard.current.ctrlKey;

    /// <summary>
    /// Team sessions use the proxy spawned over Photon, which stays null until the instantiation
    /// event arrives; any other session type gets the inspector's standalone proxy.
    /// </summary>
    public IPlayerProxy Proxy => EchoExplore.SessionType == ExploreSessionType.TEAM 
        ? _proxy 
        : _standaloneProxy;
    
    public DesktopPlayerControls Controls => _runtimeControls;

    public Camera PlayerCamera => _camera;
    
    /// <summary>
    /// In these schemes the cursor is left free: LockCursor returns early, Ctrl is ignored, and an
    /// unlocked cursor does not pause the driver.
    /// </summary>
    private bool IsUsingMouseOnlyControls => _runtimeControls is 
        DesktopPlayerControls.MOUSE_CAMERA_DRAG 
        or DesktopPlayerControls.MOUSE 
        or DesktopPlayerControls.NONE;
    
    #endregion
    
    #region Runtime Variables
    
    private PlayerInputDriver _inputDriver;
    private PlayerProxyBehaviour _proxy;
    /// <summary>
    /// The pose captured in Awake; ResetPlayerPosition returns here when a session ends or the
    /// guide leaves.
    /// </summary>
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    
    /// <summary>
    /// The inspector's _controls after stepping down to a scheme whose devices are present, as done
    /// in DetermineDefaultControls.
    /// </summary>
    private DesktopPlayerControls _defaultControls;
    private DesktopPlayerControls _runtimeControls;
    private PlayerVisibility _defaultVisibility;
    private PlayerVisibility _runtimeVisibility;

    private InputAction _runtimeMenuAction;
    /// <summary>
    /// The options handed to each new driver in SetRuntimeControls.
    /// </summary>
    private PlayerInputControlOptions _runtimeControlOptions;

    /// <summary>
    /// True between OnJoinedSession and OnLeftSession; the menu paths lock or unlock the cursor
    /// only while it is set.
    /// </summary>
    private bool _inSession;
    /// <summary>
    /// Set by UnlockCursor and cleared by LockCursor; CantUpdateDriver reads it to freeze movement
    /// while the cursor is free.
    /// </summary>
    private bool _cursorUnlocked;

    private Collider[] _colliders;
    
    #endregion

    #region Boolean Helpers

    /// <summary>
    /// Checked in both Update and LateUpdate, and any true case skips the driver for that frame.
    /// The ExploreState comparisons rely on the enum's declaration order, so reordering that enum
    /// changes which states block movement.
    /// </summary>
    private bool CantUpdateDriver
    {
        get
        {
            if (_menuPopup.IsOpened)
            {
                return true;
            }

            if (_runtimeControlOptions.enableInteraction && _interactionDriver.Interacting)
            {
                return true;
            }

            var exploreState = EchoExplore.CurrentState;
            
            if (exploreState == ExploreState.LOADING_SCENARIO || exploreState <= ExploreState.INITIALIZING)
            {
                return true;
            }
            
            // Sessions that are not individual cannot move until the player's own proxy has been
            // adopted in OnProxyInstantiated.
            if (EchoExplore.SessionType != ExploreSessionType.INDIVIDUAL && _proxy == null)
            {
                return true;
            }

            if (EchoExplore.SessionType == ExploreSessionType.INDIVIDUAL)
            {
                // Individual sessions move only from FINISHED_LOADING_SCENARIO up to, but not
                // including, ZETHER.
                if (exploreState is < ExploreState.FINISHED_LOADING_SCENARIO or >= ExploreState.ZETHER)
                {
                    return true;
                }
            }

            if (_conversationBehaviour.IsInputtingText)
            {
                return true;
            }

            if (!IsUsingMouseOnlyControls && _cursorUnlocked)
            {
                return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Session type NONE never locks; individual sessions lock from FINISHED_LOADING_SCENARIO and
    /// team sessions from JOINED_ROOM, both stopping before ZETHER.
    /// </summary>
    private bool CantLockCursor
    {
        get
        {
            if (_menuPopup.IsOpened)
            {
                return true;
            }

            if (EchoExplore.multiplayer.IsLeavingGuide)
            {
                return true;
            }

            var state = EchoExplore.CurrentState;
            
            switch (EchoExplore.SessionType)
            {
                case ExploreSessionType.NONE:
                    return true;
                case ExploreSessionType.INDIVIDUAL:
                {
                    if (state is < ExploreState.FINISHED_LOADING_SCENARIO  or >= ExploreState.ZETHER)
                    {
                        return true;
                    }
                    break;
                }
                case ExploreSessionType.TEAM:
                {
                    if (state is < ExploreState.JOINED_ROOM or >= ExploreState.ZETHER)
                    {
                        return true;
                    }
                    break;
                }
            }
            
            return false;
        }
    }
    
    /// <summary>
    /// The same gates as CantLockCursor but with no upper ZETHER bound, so the cursor can still be
    /// freed in those late states.
    /// </summary>
    private bool CantUnlockCursor
    {
        get
        {
            if (_menuPopup.IsOpened)
            {
                return true;
            }

            if (EchoExplore.multiplayer.IsLeavingGuide)
            {
                return true;
            }
            
            var state = EchoExplore.CurrentState;
            
            switch (EchoExplore.SessionType)
            {
                case ExploreSessionType.NONE:
                    return true;
                case ExploreSessionType.INDIVIDUAL:
                {
                    if (state < ExploreState.FINISHED_LOADING_SCENARIO)
                    {
                        return true;
                    }
                    break;
                }
                case ExploreSessionType.TEAM:
                {
                    if (state < ExploreState.JOINED_ROOM)
                    {
                        return true;
                    }
                    break;
                }
            }
            
            return false;
        }
    }

    #endregion
    
    #region Initialization / Deinitialization
    
    private void Awake()
    {
        _startPosition = transform.position;
        _startRotation = transform.rotation;

        // Gathered once here; EnableCollision does not reach colliders on children that are
        // inactive at this point, since GetComponentsInChildren skips them by default.
        _colliders = GetComponentsInChildren<Collider>();
    }

    private void OnEnable()
    {
        // On the first enable the driver does not exist yet, because Unity calls OnEnable before
        // Start, which creates it.
        _inputDriver?.OnEnable();
        SetRuntimeMenuAction(_options.menuAction.action);
    }

    private void OnDisable()
    {
        _inputDriver?.OnDisable();

        if (_runtimeMenuAction is not null)
        {
            _runtimeMenuAction.performed -= OnMenuActionPerformed;
            _runtimeMenuAction.Disable();
        }
    }

    private void Start()
    {
        // The options must be set before SetRuntimeControls, which passes them to the new driver.
        SetRuntimeOptions(_options);

        _menuPopup.Resumed += OnResumedFromMenuPopup;
        _interactionDriver.StartedSelecting += OnStartedSelecting;
        _interactionDriver.StoppedSelecting += OnStoppedSelecting;
        _interactionDriver.StoppedInteracting += OnStoppedInteracting;
        
        // The default scheme is fixed once here, and ResetDesktopControls returns to it.
        DetermineDefaultControls();
        SetRuntimeControls(_defaultControls);

        EchoExplore.ExploreStateChanged += OnExploreStateChanged;
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
        EchoExplore.multiplayer.JoinedRoom += OnJoinedSession;
        EchoExplore.multiplayer.LeftRoom += OnLeftSession;
        EchoExplore.multiplayer.GuideLeftRoom += ResetPlayerPosition;
    }

    #endregion
    
    private void Update()
    {
        // Cursor state is handled first, so a Ctrl press or release in this frame already affects
        // CantUpdateDriver.
        UpdateMouseCursorState();
        if (CantUpdateDriver)
        {
            return;
        }
        _inputDriver.OnUpdate(transform);
    }

    private void LateUpdate()
    {
        if (CantUpdateDriver)
        {
            return;
        }
        _inputDriver.OnLateUpdate(transform);
        // The proxy is eased after the driver's late update, so it follows this frame's final
        // pose.
        if (EchoExplore.SessionType == ExploreSessionType.TEAM)
        {
            SynchronizeProxy();
        }
    }

    private void UpdateMouseCursorState()
    {
        if (IsUsingMouseOnlyControls)
        {
            return;
        }
        
        // A press unlocks and a release relocks, so the cursor is free only while Ctrl is held.
        if (CursorControl.wasPressedThisFrame && !CantUnlockCursor)
        {
            UnlockCursor();
        }
        else if (CursorControl.wasReleasedThisFrame && !CantLockCursor)
        {
            LockCursor();
            // Recentres the crosshair, which tracked the mouse while the cursor was visible.
            ResetCrosshairPosition();
        }

        if (Cursor.visible)
        {
            // The crosshair follows the pointer, using the mouse's screen-pixel position as its
            // anchored position.
            _interactionCrosshair.anchoredPosition = Mouse.current.position.ReadValue();
        }
    }

    public void OverrideDesktopControls(DesktopPlayerControls controls)
    {
        if (controls == _runtimeControls)
        {
            return;
        }
        // This only warns; the scheme is applied even without its devices.
        if (!PlayerInputDriver.HasRequiredDevices(controls))
        {
            Debug.LogWarning($"Controls {controls} does not have required devices. This might cause problems.");
        }
        SetRuntimeControls(controls);
    }

    public void ResetDesktopControls()
    {
        if (_runtimeControls == _defaultControls)
        {
            return;
        }
        SetRuntimeControls(_defaultControls);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        _inputDriver.SetPositionAndRotation(position, rotation);
    }

    public void ResetFromScenarioReload()
    {
        _inputDriver.Reset();
    }

    public void EnableCollision(bool value)
    {
        foreach (var col in _colliders)
        {
            col.enabled = value;
        }
    }

    public void OverrideMenuAction(InputAction action)
    {
        // A null action detaches and disables the current action and leaves no menu binding until
        // ResetMenuAction or another override.
        if (action is null)
        {
            _runtimeMenuAction.performed -= OnMenuActionPerformed;
            _runtimeMenuAction.Disable();
            _runtimeMenuAction = null;
            return;
        }
        SetRuntimeMenuAction(action);
    }
    
    public void OverrideInputControlOptions(PlayerInputControlOptions options)
    {
        SetRuntimeOptions(options);
        _inputDriver.OverrideInputControlOptions(options);
        // The options' own menu action also replaces the menu binding, and a null action there
        // removes it.
        OverrideMenuAction(options.menuAction.action);
    }

    public void ResetMenuAction()
    {
        SetRuntimeMenuAction(_options.menuAction.action);
    }
    
    public void ResetInputControlOptions()
    {
        SetRuntimeOptions(_options);
        _inputDriver.OverrideInputControlOptions(_options);
        ResetMenuAction();
    }

    private void OnStartedSelecting()
    {
        _interactionCrosshair.gameObject.SetActive(false);
    }

    private void OnStoppedSelecting()
    {
        if (_interactionDriver.Interacting)
        {
            return;
        }
        _interactionCrosshair.gameObject.SetActive(true);
    }

    private void OnStoppedInteracting()
    {
        _interactionCrosshair.gameObject.SetActive(true);
    }

    private void ResetCrosshairPosition()
    {
        _interactionCrosshair.anchoredPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    }

    private void SetRuntimeMenuAction(InputAction action)
    {
        if (_runtimeMenuAction is not null)
        {
            _runtimeMenuAction.performed -= OnMenuActionPerformed;
            _runtimeMenuAction.Disable();
        }
        // An open menu is closed when the binding changes, and in a session the cursor is relocked
        // as if the player had resumed.
        if (_menuPopup.IsOpened)
        {
            _menuPopup.Close();
            if (_inSession)
            {
                LockCursor();
            }
        }
        _runtimeMenuAction = action;
        // The previous action was detached above, so each call leaves a single handler on the
        // current action, even when the same action is passed again.
        _runtimeMenuAction.Enable();
        _runtimeMenuAction.performed += OnMenuActionPerformed;
    }
    
    /// <summary>
    /// Toggles the menu: closing goes through ResetState, while opening frees the cursor in a
    /// session and routes the popup's cancel button to ResetState.
    /// </summary>
    private void OnMenuActionPerformed(InputAction.CallbackContext context)
    {
        if (_menuPopup.IsOpened)
        {
            _menuPopup.Close();
            ResetState();
            return;
        }
        _menuPopup.Open();
        _menuPopup.onButtonCancel += ResetState;
        if (_inSession)
        {
            UnlockCursor();
        }

        // Relocks through OnResumedFromMenuPopup, which still respects CantLockCursor; outside a
        // session nothing happens.
        void ResetState()
        {
            if (_inSession)
            {
                OnResumedFromMenuPopup();
            }
        }
    }

    private void OnResumedFromMenuPopup()
    {
        if (CantLockCursor)
        {
            return;
        }
        LockCursor();
    }

    #region Player Proxy Instantiation

    private void OnEvent(EventData data)
    {
        // Photon event codes are read as MultiplayerEvent, and codes the switch does not list are
        // ignored.
        var code = (MultiplayerEvent) data.Code;

        switch (code)
        {
            case MultiplayerEvent.STARTED_SCENARIO:
            {
                OnScenarioStarted();
                break;
            }
            case MultiplayerEvent.INSTANTIATION:
            {
                OnMultiplayerInstantiationEvent(data);
                break;
            }
        }
    }
    
    private void OnMultiplayerInstantiationEvent(EventData data)
    {
        // The payload must be an int array; its first element goes to PhotonView.Find, which looks
        // views up by view ID.
        var data0 = (int[]) data.CustomData;
        var actorNumber = data0[0];
        var view = PhotonView.Find(actorNumber);
        if (view == null)
        {
            return;
        }
        if (view.TryGetComponent(out PlayerProxyBehaviour proxy))
        {
            // Only the proxy owned by this client is adopted; other players' proxies are ignored
            // here.
            if (proxy.View.IsMine)
            {
                OnProxyInstantiated(proxy);
            }
        }
    }

    private void OnProxyInstantiated(PlayerProxyBehaviour proxy)
    {
        _proxy = proxy;
        EchoExplore.screen.Fade.FadeScreen(true);
    }
    
    /// <summary>
    /// Each frame closes a fraction deltaTime*10 of the remaining gap: at 60 fps that is about
    /// 0.17, so the proxy trails smoothly, and a frame longer than 0.1 s gives a factor above 1,
    /// which Lerp and Slerp clamp to a snap. The head follows the camera's rotation, not this
    /// transform's.
    /// </summary>
    private void SynchronizeProxy()
    {
        _proxy.transform.position = 
            Vector3.Lerp(_proxy.transform.position, transform.position, Time.deltaTime * 10);
        _proxy.transform.rotation = 
            Quaternion.Slerp(_proxy.transform.rotation, transform.rotation, Time.deltaTime * 10);
        _proxy.Head.transform.rotation = 
            Quaternion.Slerp(_proxy.Head.transform.rotation, _camera.transform.rotation, Time.deltaTime * 10);
    }

    #endregion

    /// <summary>
    /// Returns to the pose captured in Awake and resets the driver; it also runs when the guide
    /// leaves the room.
    /// </summary>
    public void ResetPlayerPosition() 
    { 
        _inputDriver.SetPositionAndRotation(_startPosition, _startRotation);
        _inputDriver.Reset();
    }

    #region Lifecycle Callbacks

    private void OnExploreStateChanged(ExploreState newState)
    {
        // Team sessions get the same transitions through the room events and the STARTED_SCENARIO
        // Photon event subscribed in Start.
        if (EchoExplore.SessionType != ExploreSessionType.INDIVIDUAL)
        {
            return;
        }
        
        switch (newState)
        {
            case ExploreState.LOADED_LOBBY:
            {
                OnLeftSession();
                break;
            }
            case ExploreState.LOADED_SCENARIO:
            {
                OnJoinedSession();
                break;
            }
            case ExploreState.PLAYING_SCENARIO:
            {
                OnScenarioStarted();
                break;
            }
        }
    }

    private void OnScenarioStarted()
    {
        if (EchoExplore.SessionType == ExploreSessionType.INDIVIDUAL)
        {
            SetRuntimeControlsForIndividualSession();
        }
        if (_runtimeControls == DesktopPlayerControls.KEYBOARD_AND_MOUSE)
        {
            _interactionCrosshair.gameObject.SetActive(true);
            // The controls may only now have left the previous session's mouse-only scheme.
            if (!CantLockCursor)
                LockCursor();
        }
        // This runs for every scheme, so the crosshair starts centred even where it stays hidden.
        ResetCrosshairPosition();
    }

    private void OnJoinedSession()
    {
        // Set before locking, so later menu toggles know to manage the cursor.
        _inSession = true;
        if (EchoExplore.SessionType == ExploreSessionType.TEAM)
        {
            SetRuntimeControlsForTeamSession();
        }
        // For mouse-only schemes LockCursor does nothing, so the cursor stays free.
        LockCursor();
    }
    
    private void OnLeftSession()
    {
        _inSession = false;
        _interactionCrosshair.gameObject.SetActive(false);
        UnlockCursor();
        ResetPlayerPosition();
    }

    #endregion
    
    #region Runtime Control Management

    private void SetRuntimeControlsForIndividualSession()
    {
        var scenarioData = EchoExplore.scenario.SelectedScenario;
        var modelData = EchoExplore.models.GetLoadedModelByIdentifier(scenarioData.modelIdentifier);
        // Conversational scenarios and 2D models get NONE, a mouse-only scheme with a free cursor;
        // everything else uses the inspector's _controls, not the device-checked default.
        var controls = scenarioData.IsConversational() || modelData.Is2D() 
            ? DesktopPlayerControls.NONE 
            : _controls;
        SetRuntimeControls(controls);
    }
    
    private void SetRuntimeControlsForTeamSession()
    {
        // Team sessions make the same choice from the shared load info instead of the locally
        // selected scenario.
        var loadInfo = EchoExplore.multiplayer.SharedScenarioLoadInfo;
        var modelData = loadInfo.model;
        var controls = loadInfo.IsConversational() || modelData.Is2D()
            ? DesktopPlayerControls.NONE 
            : _controls;
        SetRuntimeControls(controls);
    }

    private void SetRuntimeControls(DesktopPlayerControls controls)
    {
        // The first call always builds a driver because none exists yet; later calls with an
        // unchanged scheme keep the current driver.
        if (controls == _runtimeControls && _inputDriver != null)
        {
            return;
        }
        
        _runtimeControls = controls;
        // The old driver is destroyed before its replacement is created, awakened and enabled, in
        // that order.
        _inputDriver?.OnDestroy();
        _inputDriver = PlayerInputDriver.Create(controls, _runtimeControlOptions);
        _inputDriver.OnAwake(transform, _camera);
        _inputDriver.OnEnable();
    }

    private void SetRuntimeOptions(PlayerInputControlOptions options)
    {
        _runtimeControlOptions = options;
        // Interaction is switched together with the options, and CantUpdateDriver reads
        // enableInteraction from them.
        _interactionDriver.Enable(options.enableInteraction);
    }

    private void DetermineDefaultControls()
    {
        _defaultControls = _controls;
        // Steps to lower DesktopPlayerControls values one at a time until HasRequiredDevices
        // accepts one, so the enum's declaration order sets the fallback chain.
        while (!PlayerInputDriver.HasRequiredDevices(_defaultControls))
        {
            _defaultControls--;
        }
    }

    #endregion

    public void LockCursor()
    {
        if (IsUsingMouseOnlyControls)
        {
            return;
        }
        Debug.Log("[DesktopPlayerController] Locking cursor.");
        CursorUtility.LockCursor();
        // Clearing the flag lets CantUpdateDriver resume the driver.
        _cursorUnlocked = false;
    }

    private void UnlockCursor()
    {
        Debug.Log("[DesktopPlayerController] Unlocking cursor.");
        CursorUtility.UnlockCursor();
        // In schemes that are not mouse-only, this pauses the driver until LockCursor runs.
        _cursorUnlocked = true;
    }
}
