/*
 * Tests of content loading. A signed-in app asks the shared ContentSystem for a
 * ContentLoadOperation, and the Start helper attaches a Run recorder to its events, localizes it,
 * starts it and pumps the engine loop until it finishes or fails. Each test then checks the
 * recorded operation names, step statuses and percentages against the backend's seed data. Other
 * tests call the image, video and addressable systems directly and pump the loop until their
 * callbacks have delivered a result. Backend.Data is the data the backend serves, so tests edit it
 * before a load to make a step fail or a catalog change, and they compare Backend.Received counts
 * to show a load sent no requests.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Echo.AI;
using Echo.Networking;
using Echo.Platform.Systems;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Networking;
using Xunit;

namespace Echo.Tests
{
    /// <summary>
    /// Test names start with the C-numbered requirement they cover, and every test starts an app
    /// and signs in before touching any shared system.
    /// </summary>
    public class ContentTests : EngineTest
    {
        /// <summary>What a content load reported: operation names, step statuses, percentages and the end.</summary>
        private sealed class Run
        {
            /// <summary>
            /// Each name raised by OperationChanged, in order; a load made of two phases yields two
            /// entries.
            /// </summary>
            public readonly List<string> Operations = new();
            /// <summary>
            /// Every step status, including counted ones such as "echo_operation_media_modelimages
            /// 1/2", which contain a space.
            /// </summary>
            public readonly List<string> Statuses = new();
            /// <summary>
            /// Every reported percentage, kept in order so a test can check the sequence never goes
            /// down and ends at 1.
            /// </summary>
            public readonly List<float> Percentages = new();
            /// <summary>
            /// Set by Finished; it stays false when the run fails.
            /// </summary>
            public bool Finished;
            /// <summary>
            /// Null until Failed fires, then the reason, which is a status key or a fixed message.
            /// </summary>
            public string Failure;
        }

        /// <summary>
        /// Wires a fresh Run to the operation, runs it and waits up to 30 seconds. A failed load
        /// still returns normally, so callers must check Failure themselves. A null table name asks
        /// for a string table that cannot load, which is how one test makes the run fail.
        /// </summary>
        private static Run Start(ContentLoadOperation operation, string table = "Content")
        {
            var run = new Run();
            // Handlers are attached before Localize and Start, so any event raised while starting
            // is recorded as well.
            operation.OperationChanged += run.Operations.Add;
            operation.OperationStatusChanged += run.Statuses.Add;
            operation.PercentageChanged += run.Percentages.Add;
            operation.Finished += () => run.Finished = true;
            operation.Failed += reason => run.Failure = reason;
            operation.Localize(new LocalizedStringTable(table));
            operation.Start();
            // The wait stops on either outcome; the assertion fails the test only when neither
            // happens within 30 seconds.
            Assert.True(EngineLoop.RunUntil(() => run.Finished || run.Failure != null, 30f));
            return run;
        }

        /// <summary>
        /// Passes data straight to StartApp and returns the user that SignIn produced, which the
        /// content systems take as their argument.
        /// </summary>
        private UserInOrganization SignedInApp(EchoAppType appType, JObject data = null)
        {
            StartApp(appType, data);
            return SignIn();
        }

        [Fact]
        public void C1_QueuedOperationsReportNamesStepsProgressAndFinish()
        {
            // EXPLORE is used because its load has a model image step with two files, which yields
            // the "1/2" status checked below.
            UserInOrganization user = SignedInApp(EchoAppType.EXPLORE);
            ContentLoadOperation operation = EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user);

            Run run = Start(operation);

            Assert.Null(run.Failure);
            // The organisation data phase comes first and the media phase second, with nothing
            // else reported as an operation.
            Assert.Equal(new[] { "echo_operation_organisation_data", "echo_operation_media" }, run.Operations);
            Assert.Equal("echo_operation_models", run.Statuses[0]);
            Assert.Contains("echo_operation_media_modelimages 1/2", run.Statuses);
            Assert.Equal(1f, run.Percentages.Last());
            // Comparing the list with a sorted copy allows repeated values but fails on any drop
            // in progress.
            Assert.Equal(run.Percentages.OrderBy(p => p), run.Percentages);
            Assert.True(operation.IsDone);
            // keepWaiting is false once done, matching the coroutine test below, where yielding
            // the operation lets the coroutine resume.
            Assert.False(operation.keepWaiting);
        }

        [Fact]
        public void C1_AFailedStepOrStringTableEndsTheRun()
        {
            UserInOrganization user = SignedInApp(EchoAppType.EXPLORE);
            var content = EchoApp.GetSharedSystem<ContentSystem>();

            // With no string table the run fails with this plain message rather than a status key.
            Run noTable = Start(content.DownloadOrganisationData(user), table: null);
            Assert.Equal("Failed to load the string table.", noTable.Failure);

            // The indexer returns the file's value, so Parent is its property in the files object;
            // removing that property drops the whole entry, and the model image download then
            // cannot be served.
            Backend.Data["files"]["demo-organisation/images/ModelImage/warehouse-2d.png"].Parent.Remove();
            ContentLoadOperation operation = content.DownloadOrganisationData(user);
            Run missingImage = Start(operation);
            Assert.Equal("echo_operation_media_modelimages_error", missingImage.Failure);
            // A failed run is neither finished nor done, and it also does not keep a waiting
            // coroutine suspended.
            Assert.False(missingImage.Finished || operation.IsDone || operation.keepWaiting);
        }

        /// <summary>
        /// A component is needed only so the test has something to run StartCoroutine on.
        /// </summary>
        private sealed class Waiter : MonoBehaviour
        {
            public bool Done;

            public IEnumerator WaitFor(ContentLoadOperation operation)
            {
                // Yielding the operation itself suspends the coroutine until Unity lets it resume;
                // Done is set only after that.
                yield return operation;
                Done = true;
            }
        }

        [Fact]
        public void C1_ACoroutineCanWaitForTheLoad()
        {
            UserInOrganization user = SignedInApp(EchoAppType.GUIDE);
            ContentLoadOperation operation = EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user);
            // Localize is called before Start, in the same order the Start helper uses.
            operation.Localize(new LocalizedStringTable("Content"));
            var waiter = new GameObject("Waiter").AddComponent<Waiter>();

            operation.Start();
            // The coroutine starts after the operation has started, so it waits on a load already
            // running.
            waiter.StartCoroutine(waiter.WaitFor(operation));

            Assert.True(EngineLoop.RunUntil(() => waiter.Done, 30f));
            Assert.True(operation.IsDone);
        }

        /// <summary>
        /// Each steps string lists, separated by commas, the organisation data statuses, then a
        /// bar, then the media statuses, in the order they are reported.
        /// </summary>
        [Theory]
        [InlineData(EchoAppType.CREATE, "echo_operation_models,echo_operation_scenarios,echo_operation_scenario_creation_data,echo_operation_templates,echo_operation_interactables,echo_operation_interactable_groups,echo_operation_interactable_create_data,echo_operation_ai_chat_initialize,echo_operation_ai_voice_data,echo_operation_ai_assistant_data|echo_operation_media_userimages,echo_operation_media_interactableimages,echo_operation_media_interactablegroupimages,echo_operation_media_modelimages,echo_operation_media_uservideos")]
        [InlineData(EchoAppType.EXPLORE, "echo_operation_models,echo_operation_scenarios,echo_operation_interactables,echo_operation_logbook,echo_operation_ai_voice_data,echo_operation_ai_chat_initialize,echo_operation_ai_voice_initialize,echo_operation_ai_assistant_data|echo_operation_media_userimages,echo_operation_media_interactableimages,echo_operation_media_modelimages,echo_operation_media_uservideos")]
        [InlineData(EchoAppType.GUIDE, "echo_operation_models,echo_operation_scenarios,echo_operation_interactables,echo_operation_ai_voice_data,echo_operation_ai_chat_initialize,echo_operation_ai_voice_initialize,echo_operation_ai_assistant_data|echo_operation_media_userimages,echo_operation_media_interactableimages,echo_operation_media_modelimages,echo_operation_media_uservideos")]
        [InlineData(EchoAppType.MY_ECHO, "echo_operation_models,echo_operation_scenarios,echo_operation_ai_voice_data,echo_operation_ai_chat_initialize,echo_operation_ai_voice_initialize,echo_operation_ai_assistant_data,echo_operation_ai_assistant_files|echo_operation_media_modelimages")]
        public void C2_C3_EachAppDownloadsItsOrganisationDataInItsSteps(EchoAppType appType, string steps)
        {
            UserInOrganization user = SignedInApp(appType);

            Run run = Start(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user));

            Assert.Null(run.Failure);
            // The bar becomes a comma, and counted statuses, the only ones with a space, are
            // dropped, so "echo_operation_media_modelimages 1/2" is left out while
            // "echo_operation_media_modelimages" is kept.
            Assert.Equal(steps.Replace('|', ','), string.Join(",", run.Statuses.Where(s => !s.Contains(' '))));
            Assert.Equal("warehouse-2d", EchoApp.GetSharedSystem<ModelSystem>().GetLoadedModelByIdentifier("warehouse").modelContent.variants[0].modelIdentifier);
            // EXPLORE and GUIDE load one scenario from the seed, while CREATE and MY_ECHO load
            // two.
            Assert.Equal(appType is EchoAppType.EXPLORE or EchoAppType.GUIDE ? 1 : 2, EchoApp.GetSharedSystem<ScenarioSystem>().GetLoadedScenarios().Length);
            var ai = EchoApp.GetSharedSystem<AISystem>();
            Assert.Equal(new[] { "Sam", "Alex" }, ai.LoadedVoiceData.Select(v => v.name));
            Assert.True(ai.InitializedOpenAI);
            // CREATE is the one app whose step list has no echo_operation_ai_voice_initialize, and
            // it is the only one expected to leave ElevenLabs uninitialized.
            Assert.Equal(appType != EchoAppType.CREATE, ai.InitializedElevenLabs);
        }

        [Fact]
        public void C3_GuideWithoutAIFeaturesSkipsTheAISteps()
        {
            JObject data = Echo.Backend.BackendServer.LoadSeed();
            // Blanking the first user's AI chat claim should remove every AI step from a GUIDE
            // load.
            data["users"][0]["claims"]["ai_chat_feature_key"] = "";
            UserInOrganization user = SignedInApp(EchoAppType.GUIDE, data);

            Run run = Start(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user));

            Assert.DoesNotContain(run.Statuses, s => s.StartsWith("echo_operation_ai"));
            Assert.False(EchoApp.GetSharedSystem<AISystem>().InitializedOpenAI);
        }

        [Theory]
        [InlineData(EchoAppType.EXPLORE)]
        [InlineData(EchoAppType.GUIDE)]
        public void C4_OrganisationDataLoadsBackFromTheCache(EchoAppType appType)
        {
            UserInOrganization user = SignedInApp(appType);
            // The first download fills the cache that the reload below reads.
            Start(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user));
            Object.Destroy(Object.FindObjectsByType<EchoApp>(FindObjectsSortMode.None)[0].gameObject);
            // Unity destroys objects at the end of a frame, so one step is needed before a new
            // EchoApp is created.
            EngineLoop.Step();
            GameObject app = NewObject("EchoApp");
            // The replacement app keeps the same app type so it reads the cache written for that
            // type.
            Add<EchoApp>(app, "_appType", appType);
            app.SetActive(true);
            // The request count is taken after the new app is up, so only requests made by the
            // load itself can change it.
            int requests = Backend.Received.Count;

            Run run = Start(EchoApp.GetSharedSystem<ContentSystem>().LoadOrganisationData(user));

            Assert.Null(run.Failure);
            Assert.Equal(new[] { "echo_operation_organisation_data_load" }, run.Operations);
            Assert.Equal(2, EchoApp.GetSharedSystem<ModelSystem>().loadedModels.Length);
            Assert.Equal("Valve check", EchoApp.GetSharedSystem<ScenarioSystem>().GetLoadedScenarios()[0].scenarioContent.meta.title);
            Assert.Equal(3, EchoApp.GetSharedSystem<InteractableSystem>().GetLoadedInteractables().Length);
            // An unchanged count shows the cached load made no backend requests.
            Assert.Equal(requests, Backend.Received.Count);
        }

        [Fact]
        public void C4_NothingCachedFailsTheLoad()
        {
            UserInOrganization user = SignedInApp(EchoAppType.EXPLORE);

            Run run = Start(EchoApp.GetSharedSystem<ContentSystem>().LoadOrganisationData(user));

            // Without a prior download there is nothing cached, and the load fails at its first
            // step, models.
            Assert.Equal("echo_operation_models_load_error", run.Failure);
        }

        [Fact]
        public void C5_MediaFilesOfEachTypeLandInTheCache()
        {
            UserInOrganization user = SignedInApp(EchoAppType.CREATE);
            var images = EchoApp.GetSharedSystem<ImageFileSystem>();
            var statuses = new List<FileDownloadStatus>();

            // The callback receives every progress status, so the list holds one entry per update
            // up to the final one.
            images.DownloadImages(user, ImageType.InteractableImage, statuses.Add);
            Assert.True(EngineLoop.RunUntil(() => statuses.Any(s => s.isDone)));
            FileDownloadStatus done = default;
            // Only the latest video status is kept, because the wait below needs just the final
            // one.
            EchoApp.GetSharedSystem<VideoFileSystem>().DownloadVideos(user, VideoType.UserUploadedVideo, s => done = s);
            Assert.True(EngineLoop.RunUntil(() => done.isDone));

            // Two interactable images give progress (0, 2) and then (1, 2) before the final
            // status.
            Assert.Equal(new[] { (0, 2), (1, 2) }, statuses.Where(s => !s.isDone).Select(s => (s.resultCount, s.totalCount)));
            Assert.True(statuses.Last().result.success);
            // The cached files must have the byte sizes the backend serves, 70 for the image and
            // 256 for the video.
            Assert.Equal(70, new FileInfo(images.GetCachePath(user, "InteractableImage", "lamp.png")).Length);
            Assert.Equal(256, new FileInfo(EchoApp.GetSharedSystem<VideoFileSystem>().GetCachePath(user, "UserUploadedVideo", "welcome.mp4")).Length);
        }

        [Fact]
        public void C5_StorageRefusesRequestsWithoutTheToken()
        {
            UserInOrganization user = SignedInApp(EchoAppType.CREATE);
            // With the storage token blanked, storage answers with HTTP 403 and the download
            // reports failure with that code in its error.
            user.blob_storage_sas_token = "";
            FileDownloadStatus done = default;

            EchoApp.GetSharedSystem<ImageFileSystem>().DownloadImages(user, ImageType.ModelImage, s => done = s);

            Assert.True(EngineLoop.RunUntil(() => done.isDone));
            Assert.False(done.result.success);
            Assert.Contains("403", done.result.error);
        }

        [Fact]
        public void C6_AddressableContentDownloadsWithProgressThenLoadsOffline()
        {
            UserInOrganization user = SignedInApp(EchoAppType.EXPLORE);
            var addressables = EchoApp.GetSharedSystem<AddressableContentSystem>();
            var content = EchoApp.GetSharedSystem<ContentSystem>();

            Run download = Start(content.DownloadAddressableContent(user));

            Assert.Null(download.Failure);
            // Both phases of the addressable load report the same operation name.
            Assert.Equal(new[] { "echo_operation_addressables", "echo_operation_addressables" }, download.Operations);
            // Nothing remains to download, so the status reports 0.00 of 0.00 MB.
            Assert.Contains("echo_operation_addressables_content_download 0.00 / 0.00 MB", download.Statuses);
            Assert.True(addressables.CacheExistsForLoadedCatalogs());
            DataRequestResult<long?> size = null;
            addressables.GetDownloadSize(r => size = r);
            Assert.True(EngineLoop.RunUntil(() => size != null));
            // After the full download, the size query with no keys answers with null data.
            Assert.Null(size.data);
            Assert.Contains("warehouse_interactables", addressables.GetLoadedCatalogKeys().Cast<object>());

            // The runtime cache is cleared and the backend disposed, so the second load can only
            // succeed from what was saved on disk.
            addressables.ClearRuntimeCache();
            Backend.Dispose();
            Run offline = Start(content.LoadAddressableContent(user));
            Assert.Null(offline.Failure);
            Assert.True(addressables.HasLoadedCatalogs);
        }

        [Fact]
        public void C6_ACatalogLoadedAgainIsNotAddedTwice()
        {
            UserInOrganization user = SignedInApp(EchoAppType.EXPLORE);
            var content = EchoApp.GetSharedSystem<ContentSystem>();
            Start(content.DownloadAddressableContent(user));
            // The count is taken after the first download, so the two loads below must add no
            // keys.
            int keys = EchoExplore.addressables.GetLoadedCatalogKeys().Cast<object>().Count();

            Assert.Null(Start(content.LoadAddressableContent(user)).Failure);
            Assert.Null(Start(content.LoadAddressableContent(user)).Failure);

            Assert.Equal(keys, EchoExplore.addressables.GetLoadedCatalogKeys().Cast<object>().Count());
        }

        [Fact]
        public void C6_CatalogUpdatesAndSizeFollowTheStorage()
        {
            UserInOrganization user = SignedInApp(EchoAppType.GUIDE);
            var addressables = EchoApp.GetSharedSystem<AddressableContentSystem>();
            RequestResult loaded = null;
            addressables.DownloadContentCatalog(user, r => loaded = r);
            Assert.True(EngineLoop.RunUntil(() => loaded != null));
            // A second catalog download returns false; the null callback is never used.
            Assert.False(addressables.DownloadContentCatalog(user, null));

            DataRequestResult<long?> size = null;
            addressables.GetDownloadSize(new[] { "warehouse-2d" }, r => size = r);
            Assert.True(EngineLoop.RunUntil(() => size != null));
            // The size for warehouse-2d follows the number in the served catalog, here 1024 bytes.
            Assert.Equal(1024, size.data);

            DataRequestResult<string[]> updates = null;
            addressables.GetUpdatedCatalogs(r => updates = r);
            Assert.True(EngineLoop.RunUntil(() => updates != null));
            Assert.Empty(updates.data);
            JToken catalog = Backend.Data["files"]["demo-organisation/standalonewindows64/catalog.json"];
            // Changing 1024 to 2048 in the served catalog text makes the stored catalog differ
            // from the one already loaded, so demo-organisation is reported as updated.
            catalog["text"] = ((string)catalog["text"]).Replace("1024", "2048");
            // The result is reset before each query because the waits check for a non-null value.
            updates = null;
            addressables.GetUpdatedCatalogs(r => updates = r);
            Assert.True(EngineLoop.RunUntil(() => updates != null));
            Assert.Equal(new[] { "demo-organisation" }, updates.data);
            RequestResult updated = null;
            addressables.DownloadUpdatedCatalogs(updates.data, r => updated = r);
            Assert.True(EngineLoop.RunUntil(() => updated != null));
            size = null;
            addressables.GetDownloadSize(new[] { "warehouse-2d" }, r => size = r);
            Assert.True(EngineLoop.RunUntil(() => size != null));
            // After the updated catalog is downloaded, the size follows the new catalog's 2048.
            Assert.Equal(2048, size.data);
        }

        [Fact]
        public void C6_ContentRequestsCarryTheStorageTokenOfWhoeverPlays()
        {
            UserInOrganization user = SignedInApp(EchoAppType.EXPLORE);
            var request = UnityWebRequest.Get(user.blob_storage_url + "/demo-organisation/standalonewindows64/catalog.json");

            // For the signed-in user, the override appends the user's storage token to the request
            // URL.
            AddressableWebRequestTransformer.WebRequestOverrideFunc(request);
            Assert.EndsWith("catalog.json?sv=demo", request.url);

            // After logout there is no user token, so the token must come from the shared
            // multiplayer info.
            EchoApp.GetSharedSystem<AuthenticationSystem>().Logout();
            // A guest's request carries the host's catalog token taken from SharedAddressableInfo;
            // the catalog list is empty because only the token matters here.
            EchoExplore.multiplayer.SharedAddressableInfo = new AddressableContentInfo(user, new string[0]) { catalogStorageSasToken = "?sv=host" };
            var guestRequest = UnityWebRequest.Get(user.blob_storage_url + "/x.bundle");
            AddressableWebRequestTransformer.WebRequestOverrideFunc(guestRequest);
            Assert.EndsWith("x.bundle?sv=host", guestRequest.url);
        }
    }
}
