/*
 * Tests for the VR and desktop input pieces, using engine objects built in code. Snap zones are
 * tied to a platform and react when a platform data provider is registered through
 * SharedCallbacks. Lever, button and rotary knob providers turn hardware events into StateChanged
 * reports. A held item can be used as an input while the grip stays down. World-space draggable
 * cards drop into snap zones or return to their panel. Objects get their components and field
 * values first and are switched active afterwards, and the engine loop is stepped wherever a
 * result depends on frames passing.
 */
using System.Collections.Generic;
using System.Linq;
using BNG;
using Echo.Scenario.InputProviders;
using Echo.Scenario.State;
using Echo.Shared;
using Echo.Shared.ThirdParty;
using Echo.Shared.ThirdParty.VRIF;
using Echo.Shared.UI;
using Echo.Shared.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Echo.Tests
{
    public class VRInputTests : EngineTest
    {
        /// <summary>The provider a loaded scenario hands on: it tells the running app's type.</summary>
        private sealed class RunningApp : IPlatformDataProvider { }

        /// <summary>
        /// Reports a fixed app type, so a test can choose which platform the registered provider
        /// claims.
        /// </summary>
        private sealed class Platform : IPlatformDataProvider
        {
            private readonly EchoAppType _type;

            public Platform(EchoAppType type) => _type = type;

            public EchoAppType GetAppType() => _type;
        }

        /// <summary>A snap zone that is only in use on that platform, with a starting item.</summary>
        private static (SnapZone zone, Grabbable item) NewZone(EchoAppType platform)
        {
            // The starting item is activated on its own before the zone exists.
            Grabbable item = Add<Grabbable>(NewObject("Item"));
            item.gameObject.SetActive(true);
            GameObject zoneObject = NewObject("Zone");
            var zone = Add<SnapZone>(zoneObject);
            // EnableSnapZoneOnPlatform sits on the same object as the SnapZone and is given its
            // platform and its item wrapped in Optional. The zone object is activated only after
            // that.
            Add<EnableSnapZoneOnPlatform>(zoneObject, "_platform", platform, "_startingItem", new Optional<Grabbable>(item));
            zoneObject.SetActive(true);
            return (zone, item);
        }

        [Fact]
        public void P5_ALoadedScenarioKeepsOnlyTheSnapZonesOfTheRunningApp()
        {
            // The app type is set to EXPLORE before any zone is built.
            StartApp(EchoAppType.EXPLORE);
            (SnapZone explore, Grabbable exploreItem) = NewZone(EchoAppType.EXPLORE);
            (SnapZone guide, _) = NewZone(EchoAppType.GUIDE);

            // Registering the provider is expected to settle every zone at once, with no engine
            // step. The EXPLORE zone stays enabled and holds its item, while the GUIDE zone is
            // disabled and empty.
            SharedCallbacks.AddCallbackProvider(new RunningApp());

            Assert.True(explore.enabled);
            Assert.Same(exploreItem, explore.HeldItem);
            Assert.False(guide.enabled);
            Assert.Null(guide.HeldItem);
        }

        [Fact]
        public void P5_TheDevEnvironmentKeepsEveryZoneAndAnUnknownAppLeavesThemAlone()
        {
            (SnapZone guide, Grabbable item) = NewZone(EchoAppType.GUIDE);

            // An UNKNOWN app type is expected not to hand the GUIDE zone its item.
            SharedCallbacks.AddCallbackProvider(new Platform(EchoAppType.UNKNOWN));
            Assert.Null(guide.HeldItem);

            // DEV_ENVIRONMENT is expected to enable the GUIDE zone and give it its starting item
            // anyway.
            SharedCallbacks.AddCallbackProvider(new Platform(EchoAppType.DEV_ENVIRONMENT));
            Assert.True(guide.enabled);
            Assert.Same(item, guide.HeldItem);
        }

        [Fact]
        public void P6_LeverAndButtonReportTheirStatesAsPhysicalInput()
        {
            GameObject leverObject = NewObject("Lever");
            var lever = Add<Lever>(leverObject);
            var leverInput = Add<VRIFLeverInputProvider>(leverObject, "_lever", lever);
            GameObject buttonObject = NewObject("Button");
            var button = Add<BNG.Button>(buttonObject);
            var buttonInput = Add<VRIFButtonInputProvider>(buttonObject, "_button", button);
            var reported = new List<string>();
            // Both providers append "state source" strings to one list, so the final assertion
            // also checks the order across the two.
            leverInput.StateChanged += (state, source) => reported.Add($"{state} {source}");
            buttonInput.StateChanged += (state, source) => reported.Add($"{state} {source}");
            leverObject.SetActive(true);
            buttonObject.SetActive(true);

            lever.onLeverUp.Invoke();
            lever.onLeverDown.Invoke();
            button.onButtonDown.Invoke();
            button.onButtonUp.Invoke();

            // One button press gives two reports, Pressed then Held, before Released. Every report
            // carries the PHYSICAL source.
            Assert.Equal(new[] { "AtMax PHYSICAL", "AtMin PHYSICAL", "Pressed PHYSICAL", "Held PHYSICAL", "Released PHYSICAL" }, reported);
            Assert.Equal(new[] { leverObject }, leverInput.InputObjects);
            // Overriding to AtMax is expected to rotate the lever to 45° about local X.
            leverInput.OverrideState(HandleState.AtMax);
            Assert.Equal(45f, lever.transform.localEulerAngles.x, 3);
        }

        [Fact]
        public void P6_ASnappingKnobFoldsItsAngleAndDoesNotReportItsOwnOverride()
        {
            GameObject knobObject = NewObject("Knob");
            // Snapping is every 45°, and the hinge limits below allow -90..90.
            var hinge = Add<HingeHelper>(knobObject, "SnapToDegrees", true, "SnapDegrees", 45f);
            HingeJoint joint = knobObject.AddComponent<HingeJoint>();
            joint.useLimits = true;
            joint.limits = new JointLimits { min = -90, max = 90 };
            var knob = Add<VRIFRotaryKnobInputProvider>(knobObject, "_hingeHelper", hinge);
            var angles = new List<float>();
            knob.StateChanged += (angle, _) => angles.Add(angle);
            knobObject.SetActive(true);

            // 270° is expected to be folded to -90° (270 - 360), which lies within the limits.
            hinge.onHingeSnapChange.Invoke(270f);
            // A smooth change of 10° is not expected in the reported list, because the knob snaps.
            hinge.onHingeChange.Invoke(10f);
            // The override itself is expected to produce no report.
            knob.OverrideState(-45f);
            hinge.OnSnapChange(90f);

            Assert.False(knob.IsSmooth);
            Assert.Equal(new[] { -90f, 90f }, angles);
            // Steps of 45° from -90 to 90 give five snap angles.
            Assert.Equal(new[] { -90f, -45f, 0f, 45f, 90f }, knob.GetAngleSnapValues().Select(value => value.Angle));
        }

        [Fact]
        public void P6_TheTriggerUsesAHeldItemInTheInputUntilTheGripIsLetGo()
        {
            // The right hand holds a wrench whose collider is an input point.
            GameObject hand = NewObject("RightHand");
            // The tracked device info wraps a HandController on the hand, which is later checked
            // for its interaction state and hand pose.
            var device = Add<VRIFTrackedDeviceInfo>(hand, "_controller", hand.AddComponent<HandController>());
            GameObject grabberObject = NewObject("Grabber", hand.transform);
            grabberObject.AddComponent<SphereCollider>().radius = 0.05f;
            var grabber = Add<Grabber>(grabberObject, "HandSide", ControllerHand.Right, "HandsGraphics", NewObject("Graphics", hand.transform).transform);
            GameObject wrench = NewObject("Wrench", hand.transform);
            wrench.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            // The grab point's hand pose is later expected on the controller while the held item
            // is in use.
            var grabPoint = Add<GrabPoint>(NewObject("GrabPoint", wrench.transform), "SelectedHandPose", ScriptableObject.CreateInstance<HandPose>());
            grabPoint.gameObject.SetActive(true);
            var grabbable = Add<Grabbable>(wrench);
            grabbable.GrabPoints.Add(grabPoint.transform);
            var outline = Add<Outline>(wrench);
            // The input point links the wrench's grabbable with an outline wrapper around its
            // Outline, which is switched off while the item is in use.
            Add<VRIFGrabbableCollisionInputPoint>(wrench, "_grabbable", grabbable, "_outline", Add<VRIFGrabbableCollisionOutline>(wrench, "_outline", outline));
            grabberObject.SetActive(true);
            wrench.SetActive(true);
            hand.SetActive(true);
            // The grabber and wrench both sit at the hand's origin, so the grabber's sphere
            // touches the wrench's box and TryGrab succeeds.
            grabber.TryGrab();
            Assert.Same(grabbable, grabber.HeldGrabbable);

            // The bolt's input, one metre ahead, with its ring.
            GameObject bolt = NewObject("Bolt");
            // The bolt's trigger box is one metre ahead, where the hand will be moved.
            bolt.transform.position = new Vector3(0, 0, 1);
            var trigger = bolt.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            GameObject selectionRing = NewObject("SelectionRing", bolt.transform), interactionRing = NewObject("InteractionRing", bolt.transform);
            var ring = Add<InteractableRingDisplay>(bolt, "_selectionRing", selectionRing, "_interactionRing", interactionRing);
            var rightTrigger = new InputAction();
            // The left and right triggers are separate actions, and only the right one is pressed,
            // matching the grabber's hand side.
            var input = Add<VRIFGrabbableCollisionInputProvider>(bolt, "_leftHandTriggerAction", new InputAction(), "_rightHandTriggerAction", rightTrigger,
                "_collisionStateProvider", Add<CollisionStateProvider>(bolt), "_ringDisplay", ring);
            var reported = new List<XRInteractionState>();
            input.StateChanged += (state, _) => reported.Add(state);
            bolt.SetActive(true);

            hand.transform.position = new Vector3(0, 0, 1);
            // One step lets the trigger register the wrench's collider, so the selection ring is
            // shown.
            EngineLoop.Step();
            Assert.True(selectionRing.activeSelf);

            InputBridge.Instance.SetControllerBindingValue(ControllerBinding.RightGrip, true);
            // With the grip held, pressing the trigger is expected to take the wrench out of the
            // grabber, hide its outline and show the interaction ring. The device should switch to
            // HELD_ITEM_INTERACTION and apply the grab point's hand pose.
            rightTrigger.Press();
            Assert.Null(grabber.HeldGrabbable);
            Assert.False(outline.enabled);
            Assert.True(interactionRing.activeSelf);
            Assert.Equal(TrackedDeviceInteraction.HELD_ITEM_INTERACTION, device.CurrentInteraction);
            Assert.Same(grabPoint.SelectedHandPose, device.Controller.CurrentHandPose);
            // Each of these two frames with the grip still down is expected to add one Performed
            // report.
            EngineLoop.Step(2);

            // Letting go of the grip is expected to end the interaction. The wrench goes back into
            // the grabber and its outline, ring and device state return.
            InputBridge.Instance.SetControllerBindingValue(ControllerBinding.RightGrip, false);
            EngineLoop.Step(2);

            Assert.Equal(new[] { XRInteractionState.Started, XRInteractionState.Performed, XRInteractionState.Performed, XRInteractionState.Ended }, reported);
            Assert.Same(grabbable, grabber.HeldGrabbable);
            Assert.True(outline.enabled);
            Assert.False(interactionRing.activeSelf);
            Assert.Equal(TrackedDeviceInteraction.NONE, device.CurrentInteraction);
        }

        /// <summary>The desktop player before a world-space canvas with a card on a panel and an empty snap zone; the card's pointer position is given.</summary>
        private (ExploreScene scene, WorldSpaceDraggable card, DraggableSnapZone zone, GameObject highlight) NewBoard()
        {
            // EXPLORE is started first so the scene's desktop player camera exists.
            StartApp(EchoAppType.EXPLORE);
            var scene = new ExploreScene(EchoExplore.aiChat);
            GameObject canvas = NewObject("Canvas");
            canvas.AddComponent<RectTransform>();
            // The canvas sits 2 m ahead at eye height. The zone is at local x 0.5 and the panel
            // holding the card at -0.5, so the card starts away from the zone.
            canvas.transform.position = new Vector3(0, 1.6f, 2);
            Add<VRUICanvas>(canvas);
            GameObject zoneObject = NewObject("Zone", canvas.transform);
            zoneObject.AddComponent<RectTransform>().localPosition = new Vector3(0.5f, 0, 0);
            GameObject highlight = NewObject("Highlight", zoneObject.transform);
            var zone = Add<DraggableSnapZone>(zoneObject, "_highlight", highlight);
            zoneObject.SetActive(true);
            GameObject panel = NewObject("Panel", canvas.transform);
            panel.AddComponent<RectTransform>().localPosition = new Vector3(-0.5f, 0, 0);
            panel.SetActive(true);
            GameObject cardObject = NewObject("Card", panel.transform);
            cardObject.AddComponent<RectTransform>();
            var card = Add<WorldSpaceDraggable>(cardObject, "_canvas", canvas.GetComponent<VRUICanvas>());
            cardObject.SetActive(true);
            canvas.SetActive(true);
            // One step lets the newly active canvas objects start before the test drags anything.
            EngineLoop.Step();
            return (scene, card, zone, highlight);
        }

        /// <summary>
        /// Turns a world point into the screen position a pointer at that spot would report to the
        /// card.
        /// </summary>
        private static PointerEventData PointerAt(Camera camera, Vector3 worldPosition) => new PointerEventData { position = camera.WorldToScreenPoint(worldPosition) };

        [Fact]
        public void P7_ACardDraggedOntoAFreeSnapZoneStaysInIt()
        {
            (ExploreScene scene, WorldSpaceDraggable card, DraggableSnapZone zone, GameObject highlight) = NewBoard();
            Camera camera = scene.Desktop.PlayerCamera;

            // Each drag starts with a pointer down and a begin drag at the card's current
            // position.
            card.OnPointerDown(PointerAt(camera, card.transform.position));
            card.OnBeginDrag(PointerAt(camera, card.transform.position));
            PointerEventData overZone = PointerAt(camera, zone.transform.position);
            // While hovering over the free zone, the card is expected to highlight it and already
            // sit on the zone's position, within 1 mm.
            card.OnDrag(overZone);
            Assert.True(highlight.activeSelf);
            Assert.True(Vector3.Distance(zone.transform.position, card.transform.position) < 0.001f);
            // Dropping is expected to parent the card to the zone at its local origin, mark the
            // zone occupied and clear the highlight.
            card.OnEndDrag(overZone);
            card.OnPointerUp(overZone);

            Assert.Same(zone.transform, card.transform.parent);
            Assert.Equal(Vector3.zero, card.transform.localPosition);
            Assert.True(zone.IsOccupied);
            Assert.False(highlight.activeSelf);
        }

        [Fact]
        public void P7_ACardDroppedAwayFromAnyZoneGoesBackToItsPanel()
        {
            (ExploreScene scene, WorldSpaceDraggable card, DraggableSnapZone zone, _) = NewBoard();
            Camera camera = scene.Desktop.PlayerCamera;
            Transform panel = card.transform.parent;

            card.OnPointerDown(PointerAt(camera, card.transform.position));
            card.OnBeginDrag(PointerAt(camera, card.transform.position));
            // (0, 1, 2) lies below the canvas centre and away from the zone. OnPointerUp is not
            // sent in this test.
            PointerEventData below = PointerAt(camera, new Vector3(0, 1, 2));
            card.OnDrag(below);
            card.OnEndDrag(below);

            // The card is expected back on its panel at the local origin, with the zone still
            // free.
            Assert.Same(panel, card.transform.parent);
            Assert.Equal(Vector3.zero, card.transform.localPosition);
            Assert.False(zone.IsOccupied);
        }

        [Fact]
        public void P7_ACardRefusedByAZoneLeavesThatZonesNewItemInItWhenDraggedAgain()
        {
            (ExploreScene scene, WorldSpaceDraggable card, DraggableSnapZone zone, _) = NewBoard();
            Camera camera = scene.Desktop.PlayerCamera;
            Transform panel = card.transform.parent;
            Grab(card, camera);
            PointerEventData overZone = PointerAt(camera, zone.transform.position);
            card.OnDrag(overZone);
            // Another item takes the zone before the card is dropped.
            zone.Occupy(NewObject("Other", zone.transform).AddComponent<RectTransform>());
            card.OnEndDrag(overZone);
            card.OnPointerUp(overZone);
            // The refused card is expected to return to its panel.
            Assert.Same(panel, card.transform.parent);

            Grab(card, camera);

            // Picking the card up again must not free the zone, because its occupant is the other
            // item.
            Assert.True(zone.IsOccupied);
        }

        /// <summary>
        /// Sends pointer down, then begin drag, at the card's current position, in the same order
        /// as the other tests.
        /// </summary>
        private static void Grab(WorldSpaceDraggable card, Camera camera)
        {
            card.OnPointerDown(PointerAt(camera, card.transform.position));
            card.OnBeginDrag(PointerAt(camera, card.transform.position));
        }
    }
}
