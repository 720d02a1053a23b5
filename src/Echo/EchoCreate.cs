/*
 * Gives the Create app's scripts short access to the shared systems EchoApp made for it; each read
 * searches the running app's systems anew, logging an error and giving null when one is missing.
 */
using Echo.AI;

namespace Echo
{
    /// <summary>
    /// The Create app's systems, for the scripts of that app.
    /// </summary>
    public static class EchoCreate
    {
        public static AuthenticationSystem authentication => EchoApp.GetSharedSystem<AuthenticationSystem>();
        public static InteractableSystem interactables => EchoApp.GetSharedSystem<InteractableSystem>();
        public static ModelSystem models => EchoApp.GetSharedSystem<ModelSystem>();
        public static ScenarioSystem scenarios => EchoApp.GetSharedSystem<ScenarioSystem>();
        public static ImageFileSystem images => EchoApp.GetSharedSystem<ImageFileSystem>();
        public static VideoFileSystem videos => EchoApp.GetSharedSystem<VideoFileSystem>();
        public static AISystem ai => EchoApp.GetSharedSystem<AISystem>();
    }
}
