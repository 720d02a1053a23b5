using System;

namespace Echo.Shared
{
    /// <summary>
    /// Events the scenario's objects can follow whichever app plays the scenario.
    /// </summary>
    public static class SharedCallbacks
    {
        /// <summary>
        /// Raised when a loaded scenario's provider is added, with that provider.
        /// </summary>
        public static event Action<IPlatformDataProvider> ScenarioLoaded;

        /// <summary>
        /// Called by the provider of a scenario once its scene has loaded.
        /// </summary>
        public static void AddCallbackProvider(IPlatformDataProvider provider)
        {
            ScenarioLoaded?.Invoke(provider);
        }
    }
}
