namespace Echo.Shared.TaggedGameObjects
{
    /// <summary>
    /// The scene object tagged "ScenarioDataProvider", which holds the scenario being played.
    /// </summary>
    public static class Provider
    {
        public const string Tag = "ScenarioDataProvider";

        /// <param name="includeChildren">Whether the provider's children are searched too.</param>
        public static T GetComponent<T>(bool includeChildren)
        {
            return TaggedObject.GetComponent<T>(Tag, includeChildren);
        }
    }
}
