/*
 * Tests the desktop player of the Explore app by driving it as a user would. Enter edits the seed
 * before the backend starts, loads the organisation data, and builds the scene for one scenario.
 * Play then walks the app's state machine into the playing state. Input comes from setting
 * keyboard and mouse controls and advancing EngineLoop by frames or by seconds of engine time. The
 * assertions read back positions, angles, cursor state, crosshair visibility and the chosen
 * control scheme. The expected distances assume a walking speed of 2 units per second from the
 * origin.
 */
using Echo.Backend;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Scenario;
using Echo.Shared.Player;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class DesktopPlayerTests : EngineTest
    {
        /// <summary>
        /// The crosshair's anchored position whenever the cursor is locked, as P2 asserts after
        /// Ctrl is released.
        /// </summary>
        private static readonly Vector2 ScreenCentre = new Vector2(640, 360);

        /// <summary>The Explore scene of a signed-in player in an individual session; the first scenario, without AI characters, is of that interaction type.</summary>
        private ExploreScene Enter(string interactionType = "interactive")
        {
            JObject seed = BackendServer.LoadSeed();
            // The seed is edited before StartApp, so the backend serves the chosen interaction
            // type. The empty aiCharacters array keeps any AI character from spawning.
            seed["scenarios"][0]["scenarioContent"]["meta"]["interactionType"] = interactionType;
            seed["scenarios"][0]["scenarioContent"]["aiCharacters"] = new JArray();
            StartApp(EchoAppType.EXPLORE, seed);
            Load(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(SignIn()));
            EchoExplore.scenario.SelectedScenario = EchoExplore.scenario.GetLoadedScenarios()[0];
            EchoExplore.state.SessionType = ExploreSessionType.INDIVIDUAL;
            var scene = new ExploreScene(EchoExplore.aiChat);
            // One frame lets the scene's components start before the test changes state.
            EngineLoop.Step();
            return scene;
        }

        private static void Play()
        {
            // These are the same three states, in the same order, that the app passes through when
            // it finishes loading a scenario.
            EchoExplore.state.ChangeState(ExploreState.LOADED_SCENARIO);
            EchoExplore.state.ChangeState(ExploreState.FINISHED_LOADING_SCENARIO);
            EchoExplore.state.ChangeState(ExploreState.PLAYING_SCENARIO);
            EngineLoop.Step();
        }

        private static void Hold(UnityEngine.InputSystem.Controls.ButtonControl key, float seconds)
        {
            key.Press();
            EngineLoop.RunFor(seconds);
            key.Release();
            // The extra frame makes sure the release is processed before the test asserts
            // anything.
            EngineLoop.Step();
        }

        [Fact]
        public void P1_KeysWalkAndTheMouseLooksWhileTheScenarioPlays()
        {
            ExploreScene scene = Enter();
            Play();
            Transform player = scene.PlayerObject.transform;
            Assert.Equal(DesktopPlayerControls.KEYBOARD_AND_MOUSE, scene.Desktop.Controls);

            Hold(Keyboard.current.wKey, 1f);
            // One second of W at 2 units per second moves the player from the origin to z = 2.
            Assert.Equal(new Vector3(0, 0, 2), player.position);

            // A single frame with delta (450, -100) turns the player 90° in yaw and tilts the
            // camera 20° in pitch, which is 0.2° per unit. The delta is then reset to zero so
            // later frames stop turning.
            Mouse.current.delta.SetValue(new Vector2(450, -100));
            EngineLoop.Step();
            Mouse.current.delta.SetValue(Vector2.zero);
            Assert.Equal(90f, player.eulerAngles.y, 3);
            Assert.Equal(20f, scene.Desktop.PlayerCamera.transform.localEulerAngles.x, 3);

            Hold(Keyboard.current.aKey, 0.5f);
            // The player now faces +x, so A strafes towards +z: 0.5 s × 2 = 1 unit, taking z from
            // 2 to 3. AssertNear absorbs the rounding that the rotation introduces.
            AssertNear(new Vector3(0, 0, 3), player.position);
        }

        [Fact]
        public void P1_WithoutAMouseTheSchemeFallsToNoneAndLeavingStillResetsThePlayer()
        {
            // The mouse is removed before Enter, so the scheme is chosen when no mouse exists, and
            // it comes out as NONE.
            Mouse.current = null;
            ExploreScene scene = Enter("conversational");
            Assert.Equal(DesktopPlayerControls.NONE, scene.Desktop.Controls);
            Play();
            scene.PlayerObject.transform.position = new Vector3(3, 0, 3);

            // Returning to the lobby puts the player back at the origin even though the controls
            // were NONE.
            EchoExplore.state.ChangeState(ExploreState.LOADED_LOBBY);

            Assert.Equal(Vector3.zero, scene.PlayerObject.transform.position);
        }

        [Fact]
        public void P2_CtrlFreesTheCursorAndTheMenuPausesPlay()
        {
            ExploreScene scene = Enter();
            Play();
            Assert.True(scene.Crosshair.gameObject.activeSelf);

            // While Ctrl is held, the cursor is visible and free, the crosshair follows the mouse
            // position, and W moves nothing.
            Keyboard.current.ctrlKey.Press();
            Mouse.current.position.SetValue(new Vector2(100, 200));
            EngineLoop.Step();
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
            Assert.Equal(new Vector2(100, 200), scene.Crosshair.anchoredPosition);
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(Vector3.zero, scene.PlayerObject.transform.position);

            // Releasing Ctrl locks the cursor again and puts the crosshair back at the centre.
            Keyboard.current.ctrlKey.Release();
            EngineLoop.Step();
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
            Assert.Equal(ScreenCentre, scene.Crosshair.anchoredPosition);

            // An open menu blocks walking. Resume relocks the cursor, and after that 0.5 s of W
            // gives 1 unit.
            scene.MenuAction.Perform();
            Assert.True(scene.Menu.IsOpened);
            Assert.True(Cursor.visible);
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(Vector3.zero, scene.PlayerObject.transform.position);

            scene.Menu.transform.Find("Resume").GetComponent<Button>().onClick.Invoke();
            Assert.False(scene.Menu.IsOpened);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(new Vector3(0, 0, 1), scene.PlayerObject.transform.position);
        }

        [Fact]
        public void P2_TheCrosshairGivesWayToAnInteractableAndWalkingWaitsWhileItIsUsed()
        {
            ExploreScene scene = Enter();
            GameObject valve = NewObject("Valve");
            // The valve sits 3 units ahead at a height of 1.6. It stays inactive until after Play
            // and LockCursor, so it only appears once the cursor is locked.
            valve.transform.position = new Vector3(0, 1.6f, 3);
            valve.AddComponent<BoxCollider>();
            valve.AddComponent<InteractableComponent>();
            Play();
            scene.Desktop.LockCursor();
            valve.SetActive(true);
            EngineLoop.Step();
            Assert.False(scene.Crosshair.gameObject.activeSelf);

            // Holding the left button on the valve counts as using it, and W does nothing until
            // the button is released.
            Mouse.current.leftButton.Press();
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(Vector3.zero, scene.PlayerObject.transform.position);
            Mouse.current.leftButton.Release();
            EngineLoop.Step();
            Assert.True(scene.Crosshair.gameObject.activeSelf);

            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(new Vector3(0, 0, 1), scene.PlayerObject.transform.position);
        }

        [Fact]
        public void P3_ATeamMemberAdoptsItsAvatarWhichFollowsUntilTheRoomIsLeft()
        {
            ExploreScene scene = Enter();
            EchoExplore.state.SessionType = ExploreSessionType.TEAM;
            EchoExplore.multiplayer.RequestScenarioLoad(new ScenarioLoadInfo { interactionType = "interactive", model = EchoExplore.models.GetLoadedModelByIdentifier("warehouse") });
            // The avatar with view id 1001 is created before the room is joined, so it is already
            // in the scene when the instantiation event names that id.
            PlayerProxyBehaviour avatar = NewAvatar(1001);
            EchoExplore.screen.Fade.FadeScreen(false, true);
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.JoinRoom("team");
            EngineLoop.Step(2);
            // Once the room is joined, keyboard and mouse control and the cursor lock apply, but
            // no avatar has been adopted yet.
            EchoExplore.state.ChangeState(ExploreState.JOINED_ROOM);
            Assert.Equal(DesktopPlayerControls.KEYBOARD_AND_MOUSE, scene.Desktop.Controls);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Null(scene.Desktop.Proxy);

            var toAll = new RaiseEventOptions { Receivers = ReceiverGroup.All };
            // The INSTANTIATION event carrying view id 1001 makes that avatar the proxy.
            // STARTED_SCENARIO then shows the crosshair and fades the screen to clear within one
            // second.
            PhotonNetwork.RaiseEvent((byte)MultiplayerEvent.INSTANTIATION, new[] { 1001 }, toAll, SendOptions.SendReliable);
            PhotonNetwork.RaiseEvent((byte)MultiplayerEvent.STARTED_SCENARIO, null, toAll, SendOptions.SendReliable);
            EngineLoop.Step();
            Assert.Same(avatar, scene.Desktop.Proxy);
            Assert.True(scene.Crosshair.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.screen.Fade.Opacity == 0f, 1f));

            Hold(Keyboard.current.wKey, 1f);
            // The extra second lets the avatar reach the player's position; AssertNear allows for
            // the follow not landing exactly.
            EngineLoop.RunFor(1f);
            Assert.Equal(new Vector3(0, 0, 2), scene.PlayerObject.transform.position);
            AssertNear(scene.PlayerObject.transform.position, avatar.transform.position);

            // Leaving the room resets the player to the origin, unlocks the cursor and hides the
            // crosshair.
            PhotonNetwork.LeaveRoom();
            EngineLoop.Step();
            Assert.Equal(Vector3.zero, scene.PlayerObject.transform.position);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(scene.Crosshair.gameObject.activeSelf);
        }

        [Fact]
        public void P3_ASecondIndividualSessionLocksTheCursorAndWalks()
        {
            ExploreScene scene = Enter();
            Play();
            // Going back to the lobby ends the first session. The checks below show that a second
            // Play locks the cursor and walks again.
            EchoExplore.state.ChangeState(ExploreState.LOADED_LOBBY);

            Play();
            Hold(Keyboard.current.wKey, 0.5f);

            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal(new Vector3(0, 0, 1), scene.PlayerObject.transform.position);
        }

        [Fact]
        public void P3_AnInteractiveSessionAfterAConversationalOneLocksTheCursorAndWalks()
        {
            ExploreScene scene = Enter("conversational");
            Play();
            EchoExplore.state.ChangeState(ExploreState.LOADED_LOBBY);
            // The interaction type is changed on the already selected scenario between sessions,
            // and the second Play picks up the new value.
            EchoExplore.scenario.SelectedScenario.scenarioContent.meta.interactionType = "interactive";

            Play();
            Hold(Keyboard.current.wKey, 0.5f);

            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal(new Vector3(0, 0, 1), scene.PlayerObject.transform.position);
        }

        [Fact]
        public void P3_ATeamMemberJoiningTheGuidesConversationalScenarioStandsStill()
        {
            ExploreScene scene = Enter();
            EchoExplore.state.SessionType = ExploreSessionType.TEAM;
            var shared = new ScenarioLoadInfo { interactionType = "conversational", model = EchoExplore.models.GetLoadedModelByIdentifier("warehouse") };
            PhotonNetwork.OfflineMode = true;
            // The room's shared load info says conversational. That decides the scheme (NONE) even
            // though the seed's scenario is interactive.
            PhotonNetwork.CreateRoom("team", new RoomOptions { CustomRoomProperties = new Hashtable { [PUNSession.SCENARIO_LOAD_INFO_PROPERTY] = Newtonsoft.Json.JsonConvert.SerializeObject(shared) } });
            EngineLoop.Step(2);

            Assert.Equal(DesktopPlayerControls.NONE, scene.Desktop.Controls);
        }

        [Fact]
        public void P3_AConversationalScenarioHoldsTheIndividualPlayerStill()
        {
            ExploreScene scene = Enter("conversational");
            // During the loading states the player can still walk, covering 1 unit in 0.5 s.
            EchoExplore.state.ChangeState(ExploreState.LOADED_SCENARIO);
            EchoExplore.state.ChangeState(ExploreState.FINISHED_LOADING_SCENARIO);
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(new Vector3(0, 0, 1), scene.PlayerObject.transform.position);

            // Once a conversational scenario is playing, the scheme is NONE, W adds nothing beyond
            // the earlier 1 unit, and the crosshair is hidden.
            EchoExplore.state.ChangeState(ExploreState.PLAYING_SCENARIO);
            Hold(Keyboard.current.wKey, 0.5f);

            Assert.Equal(DesktopPlayerControls.NONE, scene.Desktop.Controls);
            Assert.Equal(new Vector3(0, 0, 1), scene.PlayerObject.transform.position);
            Assert.False(scene.Crosshair.gameObject.activeSelf);
        }

        [Fact]
        public void P4_OtherSystemsSwitchToClickToWalkPlaceThePlayerAndResetTheControls()
        {
            ExploreScene scene = Enter();
            GameObject floor = NewObject("Floor");
            floor.transform.position = new Vector3(0, -0.5f, 0);
            // The floor is centred at y = -0.5 with a height of 1, so its top lies at y = 0, which
            // is where the player stands and where the mouse click lands.
            floor.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
            floor.SetActive(true);
            Play();
            var player = Echo.Shared.TaggedGameObjects.Player.GetComponent<IDesktopPlayerController>(true);

            player.OverrideDesktopControls(DesktopPlayerControls.MOUSE);
            // In MOUSE mode, clicking the screen point of (0, 0, 3) makes the player walk there
            // within 2 seconds.
            Mouse.current.position.SetValue(player.PlayerCamera.WorldToScreenPoint(new Vector3(0, 0, 3)));
            Mouse.current.leftButton.Press();
            EngineLoop.Step();
            Mouse.current.leftButton.Release();
            EngineLoop.RunFor(2f);
            Assert.Equal(DesktopPlayerControls.MOUSE, player.Controls);
            AssertNear(new Vector3(0, 0, 3), scene.PlayerObject.transform.position);

            // The player is placed at (5, 0, 5) facing +x. After the reset to keyboard control,
            // 0.5 s of W moves it 1 unit to (6, 0, 5).
            player.SetPositionAndRotation(new Vector3(5, 0, 5), Quaternion.Euler(0, 90, 0));
            player.ResetDesktopControls();
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(DesktopPlayerControls.KEYBOARD_AND_MOUSE, player.Controls);
            AssertNear(new Vector3(6, 0, 5), scene.PlayerObject.transform.position);

            player.ResetPlayerPosition();
            Assert.Equal(Vector3.zero, scene.PlayerObject.transform.position);
        }

        [Fact]
        public void P4_OverriddenOptionsAndMenuActionHoldUntilReset()
        {
            ExploreScene scene = Enter();
            Play();
            IDesktopPlayerController player = scene.Desktop;
            var pause = new InputAction();
            // The override swaps the menu action for pause, disables the interaction driver and
            // sets the speed to 4, so 0.5 s of W covers 2 units.
            player.OverrideInputControlOptions(new PlayerInputControlOptions { menuAction = new InputActionProperty(pause), enableInteraction = false, movementSpeed = 4f });
            Assert.False(scene.PlayerObject.GetComponent<DesktopPlayerInteractionDriver>().enabled);
            Hold(Keyboard.current.wKey, 0.5f);
            Assert.Equal(new Vector3(0, 0, 2), scene.PlayerObject.transform.position);

            scene.MenuAction.Perform();
            Assert.False(scene.Menu.IsOpened);
            pause.Perform();
            Assert.True(scene.Menu.IsOpened);

            // Resetting closes the menu, re-enables interaction and gives the menu back to the
            // scene's own action; pause no longer opens it.
            player.ResetInputControlOptions();
            Assert.False(scene.Menu.IsOpened);
            Assert.True(scene.PlayerObject.GetComponent<DesktopPlayerInteractionDriver>().enabled);
            pause.Perform();
            Assert.False(scene.Menu.IsOpened);
            scene.MenuAction.Perform();
            Assert.True(scene.Menu.IsOpened);
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // The tolerance is a distance of 0.001 units between the two points.
            Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"Expected {expected}, was {actual}.");
        }

        /// <summary>A player avatar as its prefab holds it, placed in the scene with that view id.</summary>
        private static PlayerProxyBehaviour NewAvatar(int viewId)
        {
            // The avatar stays inactive until every serialized field is set, so
            // PlayerProxyBehaviour wakes with them filled. One hand renderer serves for both
            // hands.
            GameObject avatar = NewObject("Avatar");
            var view = avatar.AddComponent<PhotonView>();
            view.ViewID = viewId;
            Renderer Part(string name) => NewObject(name, avatar.transform).AddComponent<Renderer>();
            Renderer head = Part("Head"), body = Part("Body"), hand = Part("Hand");
            PlayerProxyBehaviour proxy = Add<PlayerProxyBehaviour>(avatar, "_head", head.transform, "_body", body.transform, "_leftHand", hand.transform,
                "_rightHand", hand.transform, "_views", new[] { view }, "_headRenderer", head, "_bodyRenderer", body, "_handRenderers", new[] { hand });
            avatar.SetActive(true);
            return proxy;
        }
    }
}
