/*
 * Static shortcuts to the shared systems of the My Echo app; each property looks its system up
 * through EchoApp on every read, and nothing is stored here.
 */
using Echo.Platform.Systems;

namespace Echo
{
    /// <summary>
    /// The My Echo app's systems, for the scripts of that app.
    /// </summary>
    public static class MyEcho
    {
        public static AuthenticationSystem authentication => EchoApp.GetSharedSystem<AuthenticationSystem>();
        public static ContentSystem content => EchoApp.GetSharedSystem<ContentSystem>();
        public static ModelSystem models => EchoApp.GetSharedSystem<ModelSystem>();
        public static ScenarioSystem scenarios => EchoApp.GetSharedSystem<ScenarioSystem>();
        public static ImageFileSystem images => EchoApp.GetSharedSystem<ImageFileSystem>();
        /// <summary>
        /// Resolved as MyEchoAISystem, the AISystem subclass that keeps the characters' reference
        /// files.
        /// </summary>
        public static MyEchoAISystem ai => EchoApp.GetSharedSystem<MyEchoAISystem>();
    }
}
