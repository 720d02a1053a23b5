// Stand-in for UnityEngine.Application: the player's version, paths, focus, URL opening and quitting, set by the host.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static Application() => EngineLoop.Resetting += () =>
        {
            LastOpenedUrl = null;
            HasQuit = false;
        };

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isFocused { get; set; } = true;

        /// <summary>The product version (Player Settings); the host sets it.</summary>
        public static string version { get; set; } = "1.0.0";

        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "echo-persistent");

        /// <summary>The URL last passed to OpenURL (the host's browser).</summary>
        public static string LastOpenedUrl { get; private set; }

        /// <summary>True once Quit was called.</summary>
        public static bool HasQuit { get; private set; }

        public static event Action quitting;

        public static void OpenURL(string url) => LastOpenedUrl = url;

        public static void Quit()
        {
            HasQuit = true;
            quitting?.Invoke();
        }
    }
}
