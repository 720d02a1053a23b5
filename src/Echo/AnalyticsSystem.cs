using System;
using Echo.Networking;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;

namespace Echo
{
    /// <summary>
    /// The logbook: what was played, as the backend records it.
    /// </summary>
    public class AnalyticsSystem : EchoSystem
    {
        public JArray LoadedPlayThroughs { get; private set; } = new();

        public void DownloadPlayThroughs(UserInOrganization user, Action<RequestResult> callback)
        {
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Get(user, "GetPlayThroughList"), result =>
            {
                if (result.success)
                {
                    LoadedPlayThroughs = JArray.Parse(result.data);
                }
                callback(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error));
            }));
        }
    }
}
