/*
 * Represents one player's avatar on the Photon network: each instance joins a static list in
 * Awake, where it can be found by controlling actor number, and leaves it on destroy. Each physics
 * step hangs the body below the head, and LateUpdate keeps it upright. Visibility modes combine
 * turning renderers on or off with swapping in transparent materials, and view synchronization can
 * be switched off and back to each view's original mode. On Photon instantiation the default
 * visibility follows ownership: the client's own avatar is hidden, while others are shown and then
 * adjusted for the current play mode.
 */
using System.Collections.Generic;
using Echo;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Player;
using Photon.Pun;
using UnityEngine;

#pragma warning disable CS0618
[RequireComponent(typeof(PhotonView))]
public sealed class PlayerProxyBehaviour : MonoBehaviour, IPunInstantiateMagicCallback, IPlayerProxy
{
    #region Static

    private static readonly List<PlayerProxyBehaviour> Proxies = new List<PlayerProxyBehaviour>();

    /// <summary>
    /// A linear scan that returns the first proxy whose view controller matches, or null when none
    /// does.
    /// </summary>
    public static PlayerProxyBehaviour Find(int actorNumber)
    {
        foreach (var proxy in Proxies)
        {
            if (proxy.ControllerActorNumber == actorNumber)
            {
                return proxy;
            }
        }
        return null;
    }
    
    #endregion

    #region Properties
    
    public Transform Head => _head;
    public Transform LeftHand => _leftHand;
    public Transform RightHand => _rightHand;
    public Transform Body => _body;
    public Transform Transform => transform;
    public int ControllerActorNumber => View.ControllerActorNr;
    public PhotonView View { get; private set; }

    public bool Rendered { get; private set; } = true;
    public bool Synchronized { get; private set; } = true;
    public bool Transparent { get; private set; }
    
    #endregion

    #region Inspector

    [Header("Body")]
    [SerializeField] private Transform _head;
    [SerializeField] private Transform _leftHand;
    [SerializeField] private Transform _rightHand;
    [SerializeField] private Transform _body;
    [SerializeField] private float _headBodyOffset = 0.75f;

    [Header("Synchronisation")]
    [SerializeField] private PhotonView[] _views;
    [SerializeField] private ObservableDataSynchronizer _dataSynchronizer;

    [Header("Graphics")]
    [SerializeField] private Renderer _headRenderer;
    [SerializeField] private Renderer _bodyRenderer;
    [SerializeField] private Renderer[] _handRenderers;
    [SerializeField] private Material _transparentHeadMaterial;
    [SerializeField] private Material _transparentBodyMaterial;
    [SerializeField] private Material _transparentHandMaterial;

    #endregion

    #region Runtime Variables

    private Material _headMaterial;
    private Material _bodyMaterial;
    private Material _handMaterial;
    
    private Renderer[] _renderers;
    private ViewSynchronization[] _viewSynchronisationMethods;

    private PlayerVisibility _runtimeVisibility;
    private PlayerVisibility _defaultVisibility;

    #endregion

    #region Lifecycle
    
    private void Awake()
    {
        View = GetComponent<PhotonView>();
        _renderers = GetComponentsInChildren<Renderer>();
        // The original materials are kept so SetTransparent(false) can restore them; every hand
        // gets the first hand renderer's material, so at least one hand renderer is required.
        _headMaterial = _headRenderer.material;
        _bodyMaterial = _bodyRenderer.material;
        _handMaterial = _handRenderers[0].material;
        _viewSynchronisationMethods = new ViewSynchronization[_views.Length];
        for (var i = 0; i < _views.Length; i++)
        {
            // Each view's configured mode is remembered for EnableSynchronization(true).
            _viewSynchronisationMethods[i] = _views[i].Synchronization;
        }
        Proxies.Add(this);
    }
    
    private void FixedUpdate()
    {
        var pos = _head.position;
        // With the default offset of 0.75, a head at y 1.7 puts the body at y 0.95, directly
        // beneath it.
        _body.position = new Vector3(pos.x, pos.y - _headBodyOffset, pos.z);
        _body.rotation = _head.rotation;
    }

    private void LateUpdate()
    {
        // Scaling by Vector3.up zeros the x and z Euler angles and keeps only yaw, so a copied
        // head rotation of (20, 90, 5) becomes (0, 90, 0).
        _body.localEulerAngles = Vector3.Scale(_body.localEulerAngles, Vector3.up);
    }

    private void OnDestroy()
    {
        Proxies.Remove(this);
    }

    #endregion

    #region Visibility

    /// <summary>
    /// Rendered starts true, so a first call with true returns without touching any renderer.
    /// </summary>
    public void EnableRendering(bool value)
    {
        if (value == Rendered)
        {
            return;
        }
        foreach (var renderer in _renderers)
        {
            // Renderers destroyed since Awake are skipped.
            if (renderer != null)
            {
                renderer.enabled = value;
            }
        }
        Rendered = value;
    }

    public void EnableSynchronization(bool value)
    {
        if (value == Synchronized)
        {
            return;
        }
        for (var i = 0; i < _views.Length; i++)
        {
            // Off stops the view from synchronizing, and true restores the mode saved in Awake
            // rather than a fixed one.
            _views[i].Synchronization = value ? _viewSynchronisationMethods[i] : ViewSynchronization.Off;
        }
        Synchronized = value;
    }

    public void SetTransparent(bool value)
    {
        if (value == Transparent)
        {
            return;
        }
        _headRenderer.material = value ? _transparentHeadMaterial : _headMaterial;
        _bodyRenderer.material = value ? _transparentBodyMaterial : _bodyMaterial;
        foreach (var handRenderer in _handRenderers)
        {
            handRenderer.material = value ? _transparentHandMaterial : _handMaterial;
        }
        Transparent = value;
    }

    public void OverrideVisibility(PlayerVisibility visibility)
    {
        if (_runtimeVisibility == visibility)
        {
            return;
        }
        SetRuntimeVisibility(visibility);
    }

    public void ResetVisibility()
    {
        if (_runtimeVisibility == _defaultVisibility)
        {
            return;
        }
        SetRuntimeVisibility(_defaultVisibility);
    }

    /// <summary>
    /// NONE only turns renderers off and keeps the current material choice; TRANSPARENT and
    /// RENDERED set the material before turning rendering back on.
    /// </summary>
    private void SetRuntimeVisibility(PlayerVisibility visibility)
    {
        _runtimeVisibility = visibility;
        
        switch (_runtimeVisibility)
        {
            case PlayerVisibility.NONE:
            {
                EnableRendering(false);
                break;
            }
            case PlayerVisibility.TRANSPARENT:
            {
                SetTransparent(true);
                EnableRendering(true);
                break;
            }
            case PlayerVisibility.RENDERED:
            {
                SetTransparent(false);
                EnableRendering(true);
                break;
            }
        }
    }

    #endregion

    #region Photon

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        var view = info.photonView;
        // Objects without the "Player" tag keep their initial visibility.
        if (!view.gameObject.CompareTag("Player"))
        {
            return;
        }
        if (view.IsMine)
        {
            _defaultVisibility = PlayerVisibility.NONE;
        }
        else
        {
            _defaultVisibility = PlayerVisibility.RENDERED;
        }
        SetRuntimeVisibility(_defaultVisibility);
        // Only other players' proxies get the play-mode adjustment.
        if (!view.IsMine)
        {
            SetVisibilityBasedOnPlayMode();
        }
    }

    public void SynchronizeObservableData(ObservableDataProvider dataProvider)
    {
        if (_dataSynchronizer == null)
        {
            return;
        }
        var observableData = dataProvider.GetObservableData();
        // Nothing is sent when the provider returns no data.
        if (observableData == null || observableData.Count == 0)
        {
            return;
        }
        _dataSynchronizer.SynchronizeData(observableData);
    }
    
    #endregion
    
    #region Utility Methods
    
    private void SetVisibilityBasedOnPlayMode()
    {
        if (EchoExplore.IsExploreApplication)
        {
            EchoExplore.multiplayer.DisablePlayerEnabledStateIfIndividualPlayMode();
        }
        else if (EchoGuide.IsGuideApplication && EchoGuide.scenarioPlaying.CurrentPlayMode == ScenarioPlayMode.INDIVIDUAL)
        {
            var actorNumberToShow = EchoGuide.spectating.FocusedClientNr;
            // When FocusedClientNr is -1, the actor of the first occupied view is shown instead,
            // and all other players become transparent.
            if (actorNumberToShow == -1)
            {
                actorNumberToShow = EchoGuide.spectating.GetActorOfFirstOccupiedView();
            }
            EchoGuide.players.SetTransparencyForAllExceptPlayer(actorNumberToShow);
        }
    }
    
    #endregion
}
