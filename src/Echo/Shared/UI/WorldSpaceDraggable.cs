using Echo.Shared.Player;
using Echo.Shared.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Echo.Shared.UI
{
    /// <summary>
    /// Attach to an object with a <see cref="Selectable"/> component to make it draggable in world space UI. Supports interacting with <see cref="DraggableSnapZone"/> objects to snap into place.
    /// </summary>
    public class WorldSpaceDraggable : Selectable, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [Header("Settings")]
        [SerializeField]
        private VRUICanvas _canvas;
        [SerializeField, Tooltip("Use if you want the draggable object to scale up/down while being dragged. This can be useful if your raycast area is small.")] 
        private Optional<Vector2> _scaleOnDrag;
        
        /// <summary>
        /// Shared across every draggable, so only one item can be dragged at a time; OnPointerDown
        /// and OnBeginDrag both refuse to start while it holds a value.
        /// </summary>
        private static Optional<WorldSpaceDraggable> _draggedObject = Optional<WorldSpaceDraggable>.None();
        
        private RectTransform _rectTransform;
        private Camera _eventCamera;
        private Vector3 _dragOffset;
        private Plane _dragPlane;
        
        private Optional<DraggableSnapZone> _snapZoneInRange;
        
        private IPlayerController _playerController;
        

        /// <summary>
        /// Captured once in Awake so a drop outside any free snap zone can put the item back on its
        /// original parent and spot, even after it has been reparented to the canvas.
        /// </summary>
        private Vector2 _localPositionAtAwake;
        private Vector2 _sizeDeltaAtAwake;
        private Transform _parentOnAwake;
        
        /// <summary>
        /// Set only when the press began while nothing else was being dragged; OnBeginDrag requires
        /// it, so a drag that starts from another item's press is ignored.
        /// </summary>
        private bool _pointerDownOn;
        
        protected override void Awake()
        {
            base.Awake();
            
            // Selectable also runs in edit mode; the rect transform and start state are only
            // captured during play.
            if (!Application.isPlaying)
            {
                return;
            }
            
            _rectTransform = (RectTransform)transform;
            _sizeDeltaAtAwake = _rectTransform.sizeDelta;
            _localPositionAtAwake = _rectTransform.localPosition;
            _parentOnAwake = _rectTransform.parent;
        }

        protected override void Start()
        {
            base.Start();
            
            if (!Application.isPlaying)
            {
                return;
            }

            Initialize();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            
            if (_draggedObject.HasValue)
            {
                return;
            }

            _pointerDownOn = true;

            // VR uses a 3D UI and does not need the ray setup from the mouse click
            if (_playerController is IVRPlayerController)
            {
                return;
            }

            // Create a plane that the ray will interact with to calculate relative position
            _dragPlane = new Plane(-_eventCamera.transform.forward, _rectTransform.position);

            Vector2 screenPosition = eventData.position;
            Ray ray = _eventCamera.ScreenPointToRay(screenPosition);

            if (_dragPlane.Raycast(ray, out float distance))
            {
                Vector3 worldPosition = ray.GetPoint(distance);
                // Keeps the grab point under the pointer: clicking 0.1 to the left of the centre
                // moves the centre, not the click point, onto later hits.
                _dragOffset = _rectTransform.position - worldPosition;
                
                Debug.Log($"[DraggableUI] Pointer Down: Screen = {screenPosition}, World Hit = {worldPosition}, Offset = {_dragOffset}");
            }
            else
            {
                Debug.LogWarning("[DraggableUI] Raycast failed on pointer down.");
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _pointerDownOn = false;
        }

        //! Setup for the drag but allows the snap zone to perform actions
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_draggedObject.HasValue ||
                !_pointerDownOn)
            {
                return;
            }

            _draggedObject = this;
            
            // Scale the rect transform by the scale on drag value if it exists
            Vector2 sizeDelta = _rectTransform.sizeDelta * ( _scaleOnDrag.HasValue ? _scaleOnDrag.Value : Vector2.one);
            _rectTransform.sizeDelta = sizeDelta;

            // Reparenting to the canvas lets the item move freely over other panels during the
            // drag.
            _rectTransform.SetParent(_canvas.transform);
            
            // Leaving a zone at drag start frees it so this item or another can drop into it
            // again.
            if (_snapZoneInRange.HasValue)
            {
                _snapZoneInRange.Value.Release();
            }
        }
       
        public void OnDrag(PointerEventData eventData)
        {
            //! Ignore OnDrag if we aren't actually dragging the object
            if (_draggedObject.Value != this)
            {
                return;
            }
            
            UpdateDraggablePosition(eventData);
            DetectSnapZoneEnterOrExit(eventData);
        }
        
        //! Setup for the ending of the drag but allows the snap zone to perform actions
        public void OnEndDrag(PointerEventData eventData)
        {
            //! We never actually dragged this
            if (_draggedObject.Value != this)
            {
                return;
            }
            
            
            // Occupy may refuse the item; with no zone or a refused drop, the item goes back to
            // where it was at Awake and no longer counts as in that zone.
            if (!_snapZoneInRange.HasValue ||
                !_snapZoneInRange.Value.Occupy(_rectTransform))
            {
                ResetToStartingState();
                _snapZoneInRange = Optional<DraggableSnapZone>.None();
            }

            _rectTransform.sizeDelta = _sizeDeltaAtAwake;
            _draggedObject = Optional<WorldSpaceDraggable>.None();
        }
        
        private void UpdateDraggablePosition(PointerEventData eventData)
        {
            Vector3 worldPosition;
            
            if( _playerController is IVRPlayerController vrPlayerController)
            {
                worldPosition = vrPlayerController.GetUIPointer().CurrentCursorPosition;
            }
            // Use the standard desktop input
            else
            {
                Vector2 screenPosition = eventData.position;
                Ray ray = _eventCamera.ScreenPointToRay(screenPosition);
                
                // A ray parallel to the plane gives no hit; the item then stays where it was for
                // this frame.
                if (!_dragPlane.Raycast(ray, out float distance))
                {
                    return;
                }
                
                worldPosition = ray.GetPoint(distance) + _dragOffset;
            }
            
            _rectTransform.position = worldPosition;
            
            // Flattening local z keeps the item on the canvas plane whatever depth the world
            // cursor or ray hit had.
            var position = _rectTransform.localPosition;
            position.z = 0.0f;
            _rectTransform.localPosition = position;
        }
        
        private void ResetToStartingState()
        {
            _rectTransform.SetParent(_parentOnAwake);
            _rectTransform.localPosition = _localPositionAtAwake;
        }

        /// <summary>
        /// Snap zones test range in screen space, so a VR cursor world position is projected
        /// through the event camera to match desktop input.
        /// </summary>
        private Vector2 TransformEventDataPosition(PointerEventData eventData)
        {
            if (_playerController is IVRPlayerController vrPlayerController)
            {
                Vector3 worldPoint = vrPlayerController.GetUIPointer().CurrentCursorPosition;
                Vector2 screenPoint = _eventCamera.WorldToScreenPoint(worldPoint);
                
                return screenPoint;
            }
            else
            {
                return eventData.position;
            }
        }
        
        private void DetectSnapZoneEnterOrExit(PointerEventData eventData)
        {
            // If this is a VR controller we need to set the position the ray is pointing to since the event data is setup
            // for a desktop mouse click. Otherwise, the local position set by the event data is the correct position to use.
            var localPoint = TransformEventDataPosition(eventData);
           
            DraggableSnapZone[] snapZones = _canvas.GetSnapZones();
            
            // Check if still in range of current snap zone
            if (_snapZoneInRange.HasValue)
            {
                // If we are still within range or can regain our range, there is nothing else to do
                if (_snapZoneInRange.Value.CheckRange(_eventCamera, localPoint))
                {
                    return;
                }
                
                // Exit the current snap zone
                _snapZoneInRange.Value.OnSnapZoneExit();
                _snapZoneInRange = Optional<DraggableSnapZone>.None();

                return;
            }
            
            // Enter the first free snap zone that is in range
            foreach (var snapZone in snapZones)
            {
                if (snapZone.IsOccupied ||
                    !snapZone.CheckRange(_eventCamera, localPoint))
                {
                    continue;
                }

                snapZone.OnSnapZoneEnter();
                _snapZoneInRange = snapZone;
                
                break;
            }

            return;
        }
        
        /// <summary>
        /// Each missing piece falls back to Camera.main; VR uses the interaction camera rather than
        /// the display camera.
        /// </summary>
        private void Initialize()
        {
            _playerController = TaggedGameObjects.Player.GetComponent<IPlayerController>(true);
            if (_playerController == null)
            {
                Debug.LogWarning("No player controller found. Setting event camera to Camera.main.", this);
                _eventCamera = Camera.main;
                return;
            }

            // Get the camera from the player controller
            Camera cameraFromController = _playerController.PlayerCamera;
            if (cameraFromController == null)
            {
                Debug.LogWarning("No display camera found on controller. Setting event camera to Camera.main.", this);
                _eventCamera = Camera.main;
                return;
            }

            // Find the appropriate camera for the event system
            switch (_playerController)
            {
                case IVRPlayerController vrController:
                    _eventCamera = vrController.InteractionCamera;
                    break;
                case IDesktopPlayerController _:
                    _eventCamera = cameraFromController;
                    break;
                default:
                    _eventCamera = Camera.main;
                    break;
            }
        }
    }
}
