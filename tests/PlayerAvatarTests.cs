/*
 * Tests how player avatars in an offline Photon room are found by actor, shown, hidden, made
 * transparent and kept in sync. StartInRoom must run first: it starts the app, creates the room
 * and registers an avatar prefab whose proxy holds the head, body and hand renderers, two views
 * and transparent materials. Avatars are then spawned locally through PhotonNetwork.Instantiate,
 * or for another actor number through SpawnRemote. Before spawning, the tests set the play mode or
 * the spectator focus, which decides how each new avatar is shown.
 */
using System.Linq;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Scenario;
using Echo.Shared.Player;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

namespace Echo.Tests
{
    public class PlayerAvatarTests : EngineTest
    {
        private const string AvatarKey = "PlayerAvatar";
        /// <summary>
        /// Named so the tests can tell by reference or by name whether a head shows the transparent
        /// material or an instance of its own.
        /// </summary>
        private readonly Material _glassHead = new Material { name = "Glass head" };

        /// <summary>The app in the session's room, with the avatar prefab (tagged Player, a second view on its hands) among the addressables.</summary>
        private void StartInRoom(EchoAppType appType)
        {
            StartApp(appType);
            // Offline mode lets the room be created without a server connection.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Session");
            EngineLoop.Step();
            GameObject prefab = NewObject(AvatarKey);
            prefab.tag = "Player";
            var view = prefab.AddComponent<PhotonView>();
            // Each part is an active child with its own named material, so a head's material name
            // shows whether its opaque material is in use.
            Renderer Part(string name)
            {
                GameObject part = NewObject(name, prefab.transform);
                part.SetActive(true);
                return Add<Renderer>(part, "m_Material", new Material { name = name });
            }

            Renderer head = Part("Head"), body = Part("Body"), left = Part("LeftHand"), right = Part("RightHand");
            var handsView = left.gameObject.AddComponent<PhotonView>();
            // The hand view gets a mode different from the root view's, so restoring
            // synchronisation can be checked view by view.
            handsView.Synchronization = ViewSynchronization.ReliableDeltaCompressed;
            Add<PlayerProxyBehaviour>(prefab, "_head", head.transform, "_body", body.transform, "_leftHand", left.transform, "_rightHand", right.transform,
                "_views", new[] { view, handsView }, "_headRenderer", head, "_bodyRenderer", body, "_handRenderers", new[] { left, right },
                "_transparentHeadMaterial", _glassHead, "_transparentBodyMaterial", new Material(), "_transparentHandMaterial", new Material());
            Addressables.RegisterAsset(AvatarKey, prefab);
        }

        /// <summary>
        /// Spawns the registered prefab as if another actor owned it; the local player is actor 1
        /// in these tests.
        /// </summary>
        private static PlayerProxyBehaviour SpawnRemote(int actorNumber) =>
            PhotonNetwork.InstantiateAsRemote(actorNumber, AvatarKey, Vector3.zero, Quaternion.identity).GetComponent<PlayerProxyBehaviour>();

        [Fact]
        public void M7_AnAvatarIsFoundByItsActorHiddenFromItsOwnerShownToOthersAndItsBodyHangsBelowTheHead()
        {
            StartInRoom(EchoAppType.EXPLORE);
            EchoExplore.multiplayer.RequestScenarioLoad(new ScenarioLoadInfo { playMode = ScenarioPlayMode.TEAM });
            var own = PhotonNetwork.Instantiate(AvatarKey, Vector3.zero, Quaternion.identity).GetComponent<PlayerProxyBehaviour>();
            PlayerProxyBehaviour other = SpawnRemote(2);

            Assert.Same(own, PlayerProxyBehaviour.Find(1));
            Assert.Same(other, PlayerProxyBehaviour.Find(2));
            Assert.All(own.GetComponentsInChildren<Renderer>(), renderer => Assert.False(renderer.enabled));
            Assert.All(other.GetComponentsInChildren<Renderer>(), renderer => Assert.True(renderer.enabled));
            Assert.False(other.Transparent);

            other.Head.SetPositionAndRotation(new Vector3(1, 1.7f, 2), Quaternion.Euler(30, 90, 0));
            EngineLoop.Step();
            // With the head at height 1.7, the body sits at 0.95 with the same x and z, and it
            // keeps only the head's yaw.
            Assert.True(Vector3.Distance(new Vector3(1, 0.95f, 2), other.Body.position) < 0.001f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), other.Body.rotation) < 0.1f);
        }

        [Fact]
        public void M7_WhenEachParticipantPlaysAloneAnotherPlayersNewAvatarStaysHidden()
        {
            StartInRoom(EchoAppType.EXPLORE);
            // In individual play each participant plays alone, so a remote avatar spawned
            // afterwards is neither rendered nor enabled.
            EchoExplore.multiplayer.RequestScenarioLoad(new ScenarioLoadInfo { playMode = ScenarioPlayMode.INDIVIDUAL });

            PlayerProxyBehaviour other = SpawnRemote(2);

            Assert.False(other.Rendered);
            Assert.All(other.GetComponentsInChildren<Renderer>(), renderer => Assert.False(renderer.enabled));
        }

        [Fact]
        public void M7_C8_ATeamParticipantLoadsTheScenarioTheGuideSharedAndSeesTheOtherPlayers()
        {
            StartInRoom(EchoAppType.EXPLORE);
            // Downloads the organisation data for a signed-in user, so the scenario the guide
            // shared can be loaded.
            Load(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(SignIn()));

            LoadGuidesScenario();

            Assert.Equal(("warehouse", "valve-check"), (SceneManager.GetSceneAt(0).name, EchoApp.GetCurrentSessionId()));
            Assert.True(SpawnRemote(2).Rendered);
        }

        [Fact]
        public void M7_TheGuideOfAnIndividualScenarioSeesOnlyTheFocusedOrFirstParticipantOpaque()
        {
            StartInRoom(EchoAppType.GUIDE);
            EchoGuide.scenarioPlaying.CurrentPlayMode = ScenarioPlayMode.INDIVIDUAL;

            PlayerProxyBehaviour first = SpawnRemote(2), second = SpawnRemote(3);
            Assert.False(first.Transparent);
            // In individual play the first participant is opaque and later ones are transparent,
            // with the glass material on the head.
            Assert.True(second.Transparent);
            Assert.Same(_glassHead, second.Head.GetComponent<Renderer>().material);

            EchoGuide.spectating.FocusedClientNr = 3;
            PlayerProxyBehaviour third = SpawnRemote(4);
            // Focusing actor 3 makes that avatar opaque and the others transparent, including the
            // new one; its head then shows an instance of its own material.
            Assert.Equal(new[] { true, false, true }, new[] { first, second, third }.Select(proxy => proxy.Transparent));
            Assert.Equal("Head (Instance)", second.Head.GetComponent<Renderer>().material.name);
        }

        [Fact]
        public void M7_SynchronizationResumesInEachViewsOwnModeAndAnOverriddenVisibilityResetsToTheDefault()
        {
            StartInRoom(EchoAppType.EXPLORE);
            PlayerProxyBehaviour other = SpawnRemote(2);
            PhotonView[] views = other.GetComponentsInChildren<PhotonView>();

            other.EnableSynchronization(false);
            Assert.All(views, view => Assert.Equal(ViewSynchronization.Off, view.Synchronization));
            other.EnableSynchronization(true);
            // Disabling turns every view off. Enabling restores each view's own mode:
            // unreliable-on-change for the root view and reliable delta-compressed for the hand
            // view.
            Assert.Equal(new[] { ViewSynchronization.UnreliableOnChange, ViewSynchronization.ReliableDeltaCompressed }, views.Select(view => view.Synchronization));

            other.OverrideVisibility(PlayerVisibility.TRANSPARENT);
            // A later override replaces an earlier one only partly: the avatar stays transparent
            // but is no longer rendered. ResetVisibility then returns it to the opaque, rendered
            // default.
            other.OverrideVisibility(PlayerVisibility.NONE);
            Assert.True(other.Transparent);
            Assert.False(other.Rendered);
            other.ResetVisibility();
            Assert.False(other.Transparent);
            Assert.True(other.Rendered);
        }
    }
}
