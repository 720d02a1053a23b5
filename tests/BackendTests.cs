/*
 * Tests the interactable catalogue and the request layer against the test Backend, whose Data
 * holds what it serves and whose Received list records each request body. Await turns each
 * callback-style InteractableSystem call into a blocking step by pumping EngineLoop frames until
 * the callback fires. Each D1 test starts the app and signs in, then asserts on the callback
 * result and on what the system keeps loaded afterwards. The D2 tests build raw UnityWebRequests
 * with AzureFunctionsRequest and check the body the backend recorded, not the reply.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Echo.Tests
{
    public class BackendTests : EngineTest
    {
        /// <summary>
        /// Hands start a callback that stores its argument, then pumps frames until that value is
        /// non-null. T must be a class because null means "not answered yet". A callback that
        /// delivers null leaves RunUntil waiting until it returns false, and the assertion then
        /// fails.
        /// </summary>
        private static T Await<T>(System.Action<System.Action<T>> start) where T : class
        {
            T result = null;
            start(r => result = r);
            Assert.True(EngineLoop.RunUntil(() => result != null));
            return result;
        }

        [Fact]
        public void D1_CatalogueDownloadsIsCachedAndLoadsBack()
        {
            StartApp(EchoAppType.CREATE);
            UserInOrganization user = SignIn();
            var interactables = EchoApp.GetSharedSystem<InteractableSystem>();

            // The three downloads run one after another, and each waits for its callback before
            // the next one starts.
            var list = Await<DataRequestResult<InteractableData[]>>(cb => interactables.DownloadInteractables(user, cb));
            var groups = Await<DataRequestResult<InteractableGroup[]>>(cb => interactables.DownloadGroups(user, cb));
            var createData = Await<DataRequestResult<InteractableCreateData[]>>(cb => interactables.DownloadCreateData(user, cb));

            // The list must keep the backend's order: valve, lamp, poster.
            Assert.Equal(new[] { "valve-01", "lamp-01", "poster-01" }, list.data.Select(i => i.interactableIdentifier));
            // Single() also checks that exactly one group was loaded.
            Assert.Equal("Process", interactables.GetLoadedInteractableGroups().Single().groupContent.name);
            Assert.Equal(1, interactables.GetLoadedCreationData()[0].interactableContent.groupId);
            Assert.Equal(2, createData.data.Length);
            Assert.True(groups.success);

            // Saves the downloaded JSON to the file cache. Backend.Data is emptied right after, so
            // the three items read next can only have come from that cache.
            interactables.LoadAndSaveInteractableDataFromDownloadedJson(user);
            Backend.Data["interactables"] = new JArray();
            var cached = Await<DataRequestResult<InteractableData[]>>(cb => interactables.LoadInteractableListFromFileCache(user, cb));
            Assert.Equal(3, cached.data.Length);
            DataRequestResult<InteractableData[]> cachedAsync = null;
            // The returned task is discarded. The callback alone signals completion, and RunUntil
            // polls for it.
            _ = interactables.LoadInteractableListFromFileCacheAsync(user, r => cachedAsync = r);
            Assert.True(EngineLoop.RunUntil(() => cachedAsync != null));
            // Index 1 is lamp-01, following the order asserted above.
            Assert.Equal("Warning lamp", cachedAsync.data[1].interactableContent.title);
        }

        [Fact]
        public void D1_LookupsSkipUnknownAndParameterlessInteractables()
        {
            StartApp(EchoAppType.CREATE);
            UserInOrganization user = SignIn();
            var interactables = EchoApp.GetSharedSystem<InteractableSystem>();
            Await<DataRequestResult<InteractableData[]>>(cb => interactables.DownloadInteractables(user, cb));
            // Builds a parent-to-child relation that sets only the two identifiers.
            RelationCreationData Link(string parent, string child) => new RelationCreationData { parentIdentifier = parent, childIdentifier = child };

            Assert.Equal("Valve", interactables.GetInteractableByIdentifier("valve-01").interactableContent.title);
            Assert.False(interactables.GetInteractableByIdentifier("ghost").IsValid());
            // Expected result: lamp-01 and valve-01, each once. poster-01 and ghost drop out, and
            // valve-01 is not repeated even though it is the parent of two relations.
            InteractableData[] linked = interactables.GetInteractablesForRelation(new[] { Link("valve-01", "lamp-01"), Link("valve-01", "poster-01"), Link("ghost", "lamp-01") });
            // Sorting before the comparison makes the check independent of the order the system
            // returns.
            Assert.Equal(new[] { "lamp-01", "valve-01" }, linked.Select(i => i.interactableIdentifier).OrderBy(i => i));
            // A relation counts only when its other end is a known interactable, so ghost to
            // lamp-01 does not count.
            Assert.True(interactables.ContainsRelationsWithOtherInteractables("lamp-01", new[] { Link("valve-01", "lamp-01") }));
            Assert.False(interactables.ContainsRelationsWithOtherInteractables("lamp-01", new[] { Link("ghost", "lamp-01") }));
        }

        [Fact]
        public void D1_FailuresReachTheCallerAndKeepTheLoadedList()
        {
            StartApp(EchoAppType.CREATE);
            UserInOrganization user = SignIn();
            var interactables = EchoApp.GetSharedSystem<InteractableSystem>();

            // Runs before any download or save, so there is no cached list and the fixed error
            // text is returned.
            var missing = Await<DataRequestResult<InteractableData[]>>(cb => interactables.LoadInteractableListFromFileCache(user, cb));
            Assert.False(missing.success);
            Assert.Equal("No interactable list in cache", missing.error);

            Await<DataRequestResult<InteractableData[]>>(cb => interactables.DownloadInteractables(user, cb));
            // Spoiling the token after a good download checks two things: the refusal reports the
            // HTTP status in error, and the three interactables loaded earlier stay in place.
            user.api_access_token = "not-a-token";
            var refused = Await<DataRequestResult<InteractableData[]>>(cb => interactables.DownloadInteractables(user, cb));
            Assert.False(refused.success);
            Assert.Contains("401", refused.error);
            Assert.Equal(3, interactables.GetLoadedInteractables().Length);
        }

        /// <summary>
        /// Sends one request and pumps frames until it is done. It then checks that the request
        /// succeeded and reached Backend exactly once. The encrypted response must decrypt to a
        /// three-element JSON array. The returned value is the body Backend recorded for this
        /// request, so callers assert on what was actually sent.
        /// </summary>
        private JObject Send(UnityWebRequest request)
        {
            int before = Backend.Received.Count;
            UnityWebRequestAsyncOperation operation = request.SendWebRequest();
            Assert.True(EngineLoop.RunUntil(() => operation.isDone));
            Assert.Equal(UnityWebRequest.Result.Success, request.result);
            Assert.Equal(before + 1, Backend.Received.Count);
            JArray answer = JArray.Parse(EncryptionUtility.DecryptString(request.downloadHandler.text));
            Assert.Equal(3, answer.Count);
            return Backend.Received.Last().body;
        }

        [Fact]
        public void D2_EveryRequestFormIsAnEncryptedPostTheBackendAccepts()
        {
            StartApp(EchoAppType.CREATE);
            UserInOrganization user = SignIn();
            const string function = "GetInteractableList";

            // With private storage the body names the organization and carries no user_login.
            JObject connection = Send(AzureFunctionsRequest.Get(user, function));
            Assert.Equal(("demo-organisation", null), ((string)connection["organization"], (string)connection["user_login"]));
            // The remaining request forms each round-trip one body field. They are: Get with extra
            // parameters merged into the body, Get from raw JSON with an explicit URL and key, and
            // Post with a token and raw JSON.
            Assert.Equal(7, (int)Send(AzureFunctionsRequest.Get(user, new Dictionary<string, object> { ["count"] = 7 }, function))["count"]);
            Assert.Equal("x", (string)Send(AzureFunctionsRequest.Get("{\"a\":\"x\"}", user.api_url + function, "demo-subscription-key"))["a"]);
            Assert.Equal("y", (string)Send(AzureFunctionsRequest.Post(user.api_url + function, user.api_access_token, "{\"b\":\"y\"}"))["b"]);

            // With public storage, both Get and Post add the user's email as user_login. The last
            // check shows that Post writes it into the caller's own JObject.
            user.uses_public_storage = true;
            Assert.Equal(user.email, (string)Send(AzureFunctionsRequest.Get(user, function))["user_login"]);
            var parameters = new JObject { ["scenario"] = "s1" };
            Assert.Equal(user.email, (string)Send(AzureFunctionsRequest.Post(user, parameters, function))["user_login"]);
            Assert.Equal(user.email, (string)parameters["user_login"]);
        }

        [Fact]
        public void D2_RequestsWithoutAValidKeyAreRefused()
        {
            StartApp(EchoAppType.CREATE);
            // There is no sign-in here: the request goes straight to Backend.ApiUrl with a wrong
            // key, so the backend answers 401 and Unity reports a protocol error.
            UnityWebRequest request = AzureFunctionsRequest.Get("{}", Backend.ApiUrl + "GetInteractableList", "wrong-key");
            UnityWebRequestAsyncOperation operation = request.SendWebRequest();
            Assert.True(EngineLoop.RunUntil(() => operation.isDone));
            Assert.Equal((UnityWebRequest.Result.ProtocolError, 401L), (request.result, request.responseCode));
        }
    }
}
