/*
 * Turns a grabbed item touching this collider into a scenario interaction. The
 * CollisionStateProvider reports an item carrying a VRIFGrabbableCollisionInputPoint; its grabber,
 * hand, grab point and tracked device info are cached, and the ring is selected. A trigger press
 * on that same hand releases the item while keeping the hand graphics in place, forces the grab
 * point's hand pose and raises the started event. Update then raises performed each frame while
 * the grip is held, and EndInteraction re-grabs the item and raises ended. Leaving the collider
 * clears all cached state.
 */
using System;
using Echo.Scenario;
using Echo.Scenario.InputProviders;
using UnityEngine;
using UnityEngine.InputSystem;
using BNG;

namespace Echo.Shared.ThirdParty.VRIF
{
    /// <summary>
    /// A <see cref="XRInteractionInputProvider"/> for making an interaction when a SnapZone's Grabbable enters this Collider.
    /// Invokes with either <see cref="Echo.Scenario.ScenarioEvent.GrabbableCollisionStarted"/> or <see cref="Echo.Scenario.ScenarioEvent.GrabbableCollisionEnded"/> .
    /// </summary>
    public class VRIFGrabbableCollisionInputProvider : XRInteractionInputProvider
    {
        [Header("Interaction Settings")]
        [SerializeField] 
        private InputAction _leftHandTriggerAction;
        
        [SerializeField] 
        private InputAction _rightHandTriggerAction;
        
        [Header("References")]
        [SerializeField]
        private CollisionStateProvider _collisionStateProvider;
    
        [SerializeField] 
        private InteractableRingDisplay _ringDisplay;
        
        private Collider _enteredCollider;
        /// <summary>
        /// True from an accepted entry until the matching exit; only one collider is tracked at a
        /// time.
        /// </summary>
        private bool _hasEnteredCollider;
        /// <summary>
        /// Set at the end of a successful trigger start and cleared on trigger cancel; while true,
        /// Update runs and collider exits are ignored.
        /// </summary>
        private bool _isPerformingTriggerAction;
        /// <summary>
        /// Reset on entry and set by EndInteraction. Every caller of EndInteraction checks it, so
        /// an interaction ends at most once per entry.
        /// </summary>
        private bool _hasEndedInteraction;
        /// <summary>
        /// Cleared on trigger cancel and restored on exit, which allows one trigger press per stay
        /// inside the collider.
        /// </summary>
        private bool _canTriggerInteractionAfterCollisionExit = true;
        
        /// <summary>
        /// None means nothing has entered; the left and right trigger handlers compare against
        /// this, so the other hand's trigger is ignored.
        /// </summary>
        private ControllerHand _enteredHand = ControllerHand.None;
        private Grabber _enteredGrabber;
        private VRIFGrabbableCollisionOutline _enteredOutline;
        
        private VRIFGrabbableCollisionInputPoint _inputPoint;
        private VRIFTrackedDeviceInfo _enteredTrackedDeviceInfo;
        
        private HandPose _enteredGrabPointHandPose;
        private GrabPoint _enteredGrabbableGrabPoint;
        
        /// <summary>
        /// Grip bindings polled in Update to detect the hand letting go while the trigger is held.
        /// </summary>
        private const ControllerBinding LEFT_GRIP_BINDING = ControllerBinding.LeftGrip;
        private const ControllerBinding RIGHT_GRIP_BINDING = ControllerBinding.RightGrip;
        
        private void OnEnable()
        {
            // SubscribeToAction also enables each action; an unassigned action only logs a
            // warning.
            SubscribeToAction(_leftHandTriggerAction, OnLeftHandActionStarted, OnLeftHandActionCanceled);
            SubscribeToAction(_rightHandTriggerAction, OnRightHandActionStarted, OnRightHandActionCanceled);

            _collisionStateProvider.ColliderEntered += OnColliderEntered;
            _collisionStateProvider.ColliderExited += OnColliderExited;
        }

        private void OnDisable()
        {
            UnsubscribeFromAction(_leftHandTriggerAction, OnLeftHandActionStarted, OnLeftHandActionCanceled);
            UnsubscribeFromAction(_rightHandTriggerAction, OnRightHandActionStarted, OnRightHandActionCanceled);

            _collisionStateProvider.ColliderEntered -= OnColliderEntered;
            _collisionStateProvider.ColliderExited -= OnColliderExited;
        }

        private void Update()
        {
            // Polling only happens between a trigger start and the end of its interaction.
            if (!_hasEnteredCollider ||
                !_isPerformingTriggerAction ||
                _hasEndedInteraction)
            {
                return;
            }
            
            var inputBridge = InputBridge.Instance;

            var leftGripState = inputBridge.GetControllerBindingValue(LEFT_GRIP_BINDING);
            var rightGripState = inputBridge.GetControllerBindingValue(RIGHT_GRIP_BINDING);
            
            // Letting go of the grip on the entered hand ends the interaction; otherwise performed
            // is raised again this frame.
            if ((_enteredHand == ControllerHand.Left && !leftGripState) ||
                _enteredHand == ControllerHand.Right && !rightGripState)
            {
                EndInteraction();
            }
            else
            {
                OnInteractionPerformed(ParameterInputSource.PHYSICAL);
            }
        }

        private void OnLeftHandActionStarted(InputAction.CallbackContext context)
        {
            // A left trigger only counts when the item entered with the left grabber.
            if (_enteredHand != ControllerHand.Left)
            {
                return;
            }
            
            OnTriggerActionStarted(context);
        }

        private void OnLeftHandActionCanceled(InputAction.CallbackContext context)
        {
            if (_enteredHand != ControllerHand.Left)
            {
                return;
            }
            
            OnTriggerActionCanceled(context);
        }

        private void OnRightHandActionStarted(InputAction.CallbackContext context)
        {
            if (_enteredHand != ControllerHand.Right)
            {
                return;
            }
            
            OnTriggerActionStarted(context);
        }

        private void OnRightHandActionCanceled(InputAction.CallbackContext context)
        {
            if (_enteredHand != ControllerHand.Right)
            {
                return;
            }
            
            OnTriggerActionCanceled(context);
        }
        
        private void OnColliderEntered(Collider other)
        {
            // Ignore if we've already entered a collider
            if (_hasEnteredCollider)
            {
                return;
            }
            
            // Ensure we have an InputPoint
            _inputPoint = other.GetComponent<VRIFGrabbableCollisionInputPoint>();
            if (_inputPoint == null)
            {
                return;
            }
            
            // Ensure the grabbable and grabber are valid
            var enteredGrabbable = _inputPoint.Grabbable;
            if (enteredGrabbable == null)
            {
                return;
            }

            var enteredGrabber = _inputPoint.GetGrabber();
            if (enteredGrabber == null)
            {
                return;
            }
                
            // Only _inputPoint is written before the checks; the other fields are set once all
            // three checks pass.
            _enteredCollider = other;
            _enteredGrabber = enteredGrabber;
            // The grabber's hand side decides which trigger action is listened to and which grip
            // Update polls.
            _enteredHand = enteredGrabber.HandSide;
            
            //! Use the GrabPoint to set the correct pose on the player's controller after an input
            _enteredGrabbableGrabPoint = enteredGrabbable.GetClosestGrabPoint(enteredGrabber).GetComponent<GrabPoint>();
            
            // Found on the grabber's parents; used to start and stop the device interaction and to
            // override the hand pose.
            _enteredTrackedDeviceInfo = enteredGrabber.GetComponentInParent<VRIFTrackedDeviceInfo>();
            
            // Paired with DisconnectFromInput in OnColliderExited.
            _inputPoint.ConnectToInput(this);
            _enteredOutline = _inputPoint.Outline;
            
            _hasEnteredCollider = true;
            // Lets this new entry end its own interaction.
            _hasEndedInteraction = false;
            
            _ringDisplay.Select(true);
        }

        private void OnColliderExited(Collider other)
        {
            //! Can't exit a collider we never entered
            if (!_hasEnteredCollider)
            {
                return;
            }
            // Exits from any collider other than the entered one are ignored.
            if (other != _enteredCollider)
            {
                return;
            }
            // An exit while the trigger is held is dropped, not deferred; the entered state stays
            // until the same collider exits again after the trigger is released.
            if (_isPerformingTriggerAction)
            {
                return;
            }
            if (!_hasEndedInteraction)
            {
                EndInteraction();
            }
            
            _enteredGrabber = null;
            // Clears the hand pose override set at trigger start; it must happen before the
            // tracked device info is nulled below.
            _enteredTrackedDeviceInfo.Controller.HandPoseOverride = null;
            _enteredGrabbableGrabPoint = null;
            _enteredHand = ControllerHand.None;
            
            _enteredTrackedDeviceInfo = null;
            
            _inputPoint.DisconnectFromInput(this);
            _inputPoint = null;

            _enteredCollider = null;
            _enteredOutline = null;
            
            _hasEnteredCollider = false;
            // Re-arms triggering for the next entry.
            _canTriggerInteractionAfterCollisionExit = true;
            
            _ringDisplay.Select(false);
        }

        private void OnTriggerActionStarted(InputAction.CallbackContext context)
        {
            // Ignored when nothing has entered, or when the trigger was already used during this
            // stay.
            if (!_hasEnteredCollider ||
                !_canTriggerInteractionAfterCollisionExit)
            {
                return;
            }
            _ringDisplay.Interact(true);
            
            // Disable the outline
            _enteredOutline.Enable(false);
            _enteredTrackedDeviceInfo.StartInteraction(TrackedDeviceInteraction.HELD_ITEM_INTERACTION);
            
            // Ensure that the grabber's position is not affected by the release and then the new grab
            var previousHandRotation = _enteredGrabber.HandsGraphics.rotation;
            var previousHandPosition = _enteredGrabber.HandsGraphics.position;

            _enteredGrabber.TryRelease();

            _enteredGrabber.HandsGraphics.rotation = previousHandRotation;
            _enteredGrabber.HandsGraphics.position = previousHandPosition;
            
            // Ensure the grab pose is correct prior to the interaction taking place
            _enteredTrackedDeviceInfo.Controller.HandPoseOverride = _enteredGrabbableGrabPoint.SelectedHandPose;
            // Applies the overridden pose now, not on the controller's next pose update.
            _enteredTrackedDeviceInfo.Controller.UpdateCurrentHandPose();
            
            OnInteractionStarted(ParameterInputSource.PHYSICAL);
            // Set last, so Update only starts raising performed after the started event has gone
            // out.
            _isPerformingTriggerAction = true;
        }
        
        private void OnTriggerActionCanceled(InputAction.CallbackContext context)
        {
            //! There is no collider to perform the action on
            if (!_hasEnteredCollider)
            {
                return;
            }

            //! We need to release the item if we haven't actually been released
            if (!_hasEndedInteraction)
            {
                EndInteraction();
            }

            _isPerformingTriggerAction = false;
            // Blocks a second trigger press until the collider is exited and entered again.
            _canTriggerInteractionAfterCollisionExit = false;
        }

        /// <summary>
        /// Undoes the trigger start: ring interaction off, outline back on, device interaction
        /// stopped, the grabber grabs again, then the ended event fires.
        /// </summary>
        private void EndInteraction()
        {
            _ringDisplay.Interact(false);
            
            // Re-enable the outline
            _enteredOutline.Enable(true);
            _enteredTrackedDeviceInfo.StopInteraction();
            
            //! Only works for original grabbables and not a grabbables that was dropped and repositioned without being re-parented
            _enteredGrabber.TryGrab();
            
            OnInteractionEnded(ParameterInputSource.PHYSICAL);
            _hasEndedInteraction = true;
        }

        /// <summary>
        /// Enables the action before adding handlers; UnsubscribeFromAction does the reverse,
        /// removing handlers before disabling.
        /// </summary>
        private void SubscribeToAction(InputAction action, Action<InputAction.CallbackContext> started, Action<InputAction.CallbackContext> canceled)
        {
            if (action == null)
            {
                Debug.LogWarning("Action is null. Please assign a valid InputAction.");
                return;
            }

            action.Enable();
            action.started += started;
            action.canceled += canceled;
        }

        private void UnsubscribeFromAction(InputAction action, Action<InputAction.CallbackContext> started, Action<InputAction.CallbackContext> canceled)
        {
            if (action == null)
            {
                Debug.LogWarning("Action of is null. Please assign a valid InputAction.");
                return;
            }

            action.started -= started;
            action.canceled -= canceled;
            action.Disable();
        }

        /// <summary>
        /// Only changes the ring display, not grab state or flags; values other than NotStarted and
        /// Started do nothing.
        /// </summary>
        public override void OverrideState(XRInteractionState newValue)
        {
            switch (newValue)
            {
                case XRInteractionState.NotStarted:
                    // Only deselects; an interact state left on by Started is not turned off here.
                    _ringDisplay.Select(false);
                    break;
                
                case XRInteractionState.Started:
                    // This will ensure the ring stays on even after the controller has left the range
                    _ringDisplay.Select(true);
                    
                    _ringDisplay.Interact(true);
                    break;
            }
        }
    }
}
