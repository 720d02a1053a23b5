// Stand-in for the project's backend (the functions the code posts to at user.api_url): an HTTP server on 127.0.0.1 that decrypts request bodies, keeps its data in memory and answers from it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Auth0.AuthenticationApi;
using Echo.Shared.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Echo.Backend
{
    public sealed class BackendServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<JObject, JToken>> _functions;

        /// <summary>Functions opened by a feature key (sent as the subscription key) instead of a sign-in.</summary>
        private static readonly Dictionary<string, string> FeatureKeys = new Dictionary<string, string>
        {
            ["GetAIChatCredentials"] = "aiChatFeatureKey",
            ["GetAIVoiceCredentials"] = "aiVoiceFeatureKey",
        };

        private BackendServer(JObject data)
        {
            Data = data;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _functions = new Dictionary<string, Func<JObject, JToken>>
            {
                ["GetInteractableList"] = _ => Data["interactables"],
                ["GetInteractableGroupList"] = _ => Data["interactableGroups"],
                ["GetInteractableCreateDataList"] = _ => Data["interactableCreateData"],
                ["GetModelList"] = _ => Data["models"],
                ["GetScenarioList"] = body => new JArray(Data["scenarios"].Where(s => !(bool)body["onlyPublished"] || (bool)s["published"])),
                ["GetTemplateList"] = _ => Data["templates"],
                ["GetScenarioCreationDataList"] = _ => Data["scenarioCreationData"],
                ["GetImageList"] = body => Data["images"][(string)body["type"]],
                ["GetVideoList"] = body => Data["videos"][(string)body["type"]],
                ["GetPlayThroughList"] = _ => Data["playThroughs"],
                ["GetAIVoiceList"] = _ => Data["aiVoices"],
                ["GetAIAssistantList"] = _ => Data["aiAssistants"],
                ["GetAIAssistantFileList"] = body => new JObject(((JObject)Data["aiAssistantFiles"]).Properties().Where(p => body["characterIdentifiers"].Any(c => (string)c == p.Name))),
                ["UploadAIAssistantFile"] = body => Data["aiAssistantFiles"][(string)body["characterIdentifier"]] = body["fileName"],
                ["DeleteAIAssistantFile"] = body => ((JObject)Data["aiAssistantFiles"]).Remove((string)body["characterIdentifier"]),
                ["GetAIChatCredentials"] = _ => Data["aiChatCredentials"],
                ["GetAIVoiceCredentials"] = _ => Data["aiVoiceCredentials"],
                ["IncrementAIInteraction"] = _ =>
                {
                    Data["aiInteractionsToday"] = (int?)Data["aiInteractionsToday"] + 1 ?? 1;
                    return new JObject { ["hasReachedDailyLimit"] = (int)Data["aiInteractionsToday"] >= (int)Data["dailyAIInteractionLimit"] };
                },
                ["ExportChatTranscript"] = body =>
                {
                    ((JArray)(Data["chatTranscripts"] ??= new JArray())).Add(body);
                    return new JObject();
                },
                ["UploadScenario"] = body => Put("scenarios", body["scenario"]),
                ["UploadTemplate"] = body => Put("templates", body["scenario"]),
                ["UploadScenarioCreationData"] = body => Put("scenarioCreationData", body["creationData"]),
                ["PublishScenario"] = body => Find("scenarios", body)["published"] = true,
                ["UnPublishScenario"] = body => Find("scenarios", body)["published"] = false,
                ["DeleteScenario"] = body => Remove("scenarios", body),
                ["DeleteTemplate"] = body => Remove("templates", body),
                ["DeleteScenarioCreationData"] = body => Remove("scenarioCreationData", body),
                ["UploadUserImage"] = body => PutFile(body, "UserUploadedImage"),
                ["UploadUserImageThumbnail"] = body => PutFile(body, "UserUploadedImage/Thumbnails"),
                ["DeleteUserImage"] = body => new JArray(DeleteFile(body, "UserUploadedImage"), DeleteFile(body, "UserUploadedImage/Thumbnails")),
            };
        }

        /// <summary>Adds the item to the list, in place of the one with its scenarioIdentifier.</summary>
        private JToken Put(string list, JToken item)
        {
            Remove(list, (JObject)item);
            ((JArray)Data[list]).Add(item.DeepClone());
            return item;
        }

        private JObject Find(string list, JObject body) => (JObject)Data[list].First(i => (string)i["scenarioIdentifier"] == (string)body["scenarioIdentifier"]);

        private JToken Remove(string list, JObject body)
        {
            foreach (JToken item in Data[list].Where(i => (string)i["scenarioIdentifier"] == (string)body["scenarioIdentifier"]).ToArray()) item.Remove();
            return body["scenarioIdentifier"];
        }

        /// <summary>Keeps an uploaded file in the organisation's storage and lists it under its image type.</summary>
        private JToken PutFile(JObject body, string type)
        {
            Data["files"][$"{body["storage"]}/images/{type}/{body["fileName"]}"] = new JObject { ["base64"] = body["data"] };
            var names = (JArray)(Data["images"][type] ??= new JArray());
            if (!names.Any(n => (string)n == (string)body["fileName"])) names.Add(body["fileName"]);
            return body["fileName"];
        }

        /// <summary>Deletes the file of that name before its extension (an image and its thumbnail differ in it).</summary>
        private JToken DeleteFile(JObject body, string type)
        {
            string baseName = Path.GetFileNameWithoutExtension((string)body["fileName"]);
            JToken name = Data["images"][type]?.FirstOrDefault(n => Path.GetFileNameWithoutExtension((string)n) == baseName);
            name?.Remove();
            ((JObject)Data["files"]).Remove($"{body["storage"]}/images/{type}/{name}");
            return name;
        }

        /// <summary>Everything the backend holds; requests read and change it.</summary>
        public JObject Data { get; }

        public string BaseUrl { get; }

        /// <summary>Where the functions are: the api_url of the users it serves.</summary>
        public string ApiUrl => BaseUrl + "api/";

        /// <summary>The decrypted body of each function call received, with the function's name.</summary>
        public ConcurrentQueue<(string function, JObject body)> Received { get; } = new ConcurrentQueue<(string, JObject)>();

        /// <summary>The data shipped for the example: an organisation, its users and its catalogue.</summary>
        public static JObject LoadSeed()
        {
            using Stream stream = typeof(BackendServer).Assembly.GetManifestResourceStream("seed.json");
            using var reader = new StreamReader(stream);
            return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>Starts serving the data and registers its users with the sign-in, their api_url pointing here; requests to its storage URL come here too.</summary>
        public static BackendServer Start(JObject data)
        {
            var server = new BackendServer(data);
            foreach (JObject user in (JArray)data["users"] ?? new JArray())
            {
                var claims = (JObject)user["claims"].DeepClone();
                claims["api_url"] = server.ApiUrl;
                claims["blob_storage_sas_token"] = data["storageToken"];
                AuthenticationApiClient.RegisterUser((string)user["email"], (string)user["password"], (string)user["name"], claims);
            }

            UnityWebRequest.Redirect((string)data["storageUrl"] + "/", server.BaseUrl + "storage/");
            server._listener.Start();
            Task.Run(server.Serve);
            return server;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Respond(context, 500, e.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            if (path.StartsWith("storage/"))
            {
                ServeFile(context, Uri.UnescapeDataString(path.Substring("storage/".Length)));
                return;
            }

            if (!path.StartsWith("api/"))
            {
                Respond(context, 404, "Not found");
                return;
            }

            string function = path.Substring("api/".Length);
            if (context.Request.HttpMethod == "GET")
            {
                if (function == string.Empty) Respond(context, 200, "ok");
                else if (function == "GetAppVersion") Respond(context, 200, (string)Data["appVersion"]);
                else Respond(context, 404, "Not found");
                return;
            }

            string token = context.Request.Headers["Auth0-Token"];
            string key = context.Request.Headers["Ocp-Apim-Subscription-Key"];
            bool allowed = FeatureKeys.TryGetValue(function, out string featureKey)
                ? key != null && key == (string)Data[featureKey]
                : AuthenticationApiClient.IsValidToken(token) || key != null && key == (string)Data["subscriptionKey"];
            if (!allowed)
            {
                Respond(context, 401, "Unauthorized");
                return;
            }

            if (!_functions.TryGetValue(function, out Func<JObject, JToken> answer))
            {
                Respond(context, 404, "Unknown function " + function);
                return;
            }

            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            JObject body = JObject.Parse(EncryptionUtility.DecryptString(reader.ReadToEnd()));
            Received.Enqueue((function, body));
            JToken result;
            lock (Data)
            {
                result = answer(body) ?? new JArray();
            }

            Respond(context, 200, EncryptionUtility.EncryptString(result.ToString(Formatting.None)));
        }

        /// <summary>The organisation's storage: files given as {"text": ...}, {"base64": ...} or {"size": n} (a blob of n bytes), opened by the storage token.</summary>
        private void ServeFile(HttpListenerContext context, string path)
        {
            if (context.Request.Url.Query != (string)Data["storageToken"])
            {
                Respond(context, 403, "Forbidden");
                return;
            }

            JToken file = Data["files"]?[path];
            if (file == null)
            {
                Respond(context, 404, "Not found");
                return;
            }

            Respond(context, 200, file["text"] != null ? Encoding.UTF8.GetBytes((string)file["text"])
                : file["base64"] != null ? Convert.FromBase64String((string)file["base64"]) : new byte[(int)file["size"]]);
        }

        private static void Respond(HttpListenerContext context, int status, string text) => Respond(context, status, Encoding.UTF8.GetBytes(text ?? string.Empty));

        private static void Respond(HttpListenerContext context, int status, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
