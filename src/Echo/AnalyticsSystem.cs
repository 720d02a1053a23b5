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

        /// <summary>
        /// Whether the user has used up today's AI interactions, as the backend last counted.
        /// </summary>
        public bool HasReachedDailyAIInteractionLimit { get; private set; }

        /// <summary>
        /// Counts one interaction with an AI character in the scenario.
        /// </summary>
        public void IncrementAICharacterInteraction(string scenarioId)
        {
            UserInOrganization user = EchoApp.GetSharedSystem<AuthenticationSystem>().currentUser;
            var parameters = new JObject { ["scenarioIdentifier"] = scenarioId };
            StartCoroutine(BackendRequest.Send(AzureFunctionsRequest.Post(user, parameters, "IncrementAIInteraction"), result =>
            {
                if (result.success)
                {
                    HasReachedDailyAIInteractionLimit = (bool)JObject.Parse(result.data)["hasReachedDailyLimit"];
                }
            }));
        }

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
