using System;

namespace Echo.Scenario
{
    /// <summary>
    /// Which scenarios a download asks for: editors get all of them, players only the published
    /// ones.
    /// </summary>
    [Serializable]
    public struct ScenarioDownloadOptions
    {
        public bool onlyPublished;

        public static ScenarioDownloadOptions Default => new() { onlyPublished = false };

        public static ScenarioDownloadOptions ForUser(UserInOrganization user)
        {
            return new ScenarioDownloadOptions { onlyPublished = true };
        }
    }
}
