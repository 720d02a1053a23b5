// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient, finishing on the main thread so coroutines can yield it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient Client = new HttpClient();
        private static readonly Dictionary<string, string> s_Redirects = new Dictionary<string, string>();

        static UnityWebRequest() => EngineLoop.Resetting += () => s_Redirects.Clear();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>
        /// Every request starts with a DownloadHandlerBuffer here. Unity's (url, method)
        /// constructor attaches no download or upload handler, and only helpers such as Get add
        /// one.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public bool isDone => result != Result.InProgress;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData)
            => new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(formData.data) };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        /// <summary>Sends requests for URLs starting with one prefix to another (host side, like a hosts file).</summary>
        public static void Redirect(string fromPrefix, string toPrefix) => s_Redirects[fromPrefix] = toPrefix;

        /// <summary>
        /// Each call starts another HTTP request here, while Unity throws InvalidOperationException
        /// when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            Task task = SendAsync(operation);
            EngineLoop.TrackExternal(task);
            return operation;
        }

        private async Task SendAsync(UnityWebRequestAsyncOperation operation)
        {
            Result outcome;
            string message = null;
            long code = 0;
            byte[] body = Array.Empty<byte>();
            try
            {
                string target = url;
                foreach (KeyValuePair<string, string> redirect in s_Redirects)
                {
                    if (target.StartsWith(redirect.Key)) target = redirect.Value + target.Substring(redirect.Key.Length);
                }

                var message0 = new HttpRequestMessage(new HttpMethod(method), target);
                if (uploadHandler != null) message0.Content = new ByteArrayContent(uploadHandler.data);
                foreach (KeyValuePair<string, string> header in _headers)
                {
                    if (!message0.Headers.TryAddWithoutValidation(header.Key, header.Value)) message0.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                using HttpResponseMessage response = await Client.SendAsync(message0).ConfigureAwait(false);
                code = (long)response.StatusCode;
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                outcome = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) message = $"HTTP/1.1 {code} {response.ReasonPhrase}";
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                outcome = Result.ConnectionError;
                message = e is UriFormatException || e is InvalidOperationException ? "Malformed URL" : "Cannot connect to destination host";
            }

            EngineLoop.Post(() =>
            {
                responseCode = code;
                error = message;
                downloadHandler?.Receive(body);
                result = outcome;
                operation.Finish();
            });
        }

        /// <summary>
        /// Does nothing here. Unity's Dispose frees the request's native resources and, by default,
        /// its handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        public UnityWebRequest webRequest { get; }

        internal void Finish() => Complete();
    }

    public class WWWForm
    {
        /// <summary>
        /// Always empty, as this form has no fields to add. Unity's WWWForm encodes the fields
        /// added to it, and its Post also sets the form's Content-Type header, which this stub does
        /// not.
        /// </summary>
        public byte[] data => Array.Empty<byte>();
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }

        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);

        internal virtual void Receive(byte[] bytes) => data = bytes;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
