// Stand-in for the browser's file dialog, which a WebGL build opens through its JavaScript plugin: the host chooses the file (name and bytes) or cancels.
using System;
using UnityEngine;

namespace WebGL
{
    public static class FileDialog
    {
        private static Action<string, byte[]> s_OnChosen;

        static FileDialog() => EngineLoop.Resetting += () => s_OnChosen = null;

        public static bool IsOpen => s_OnChosen != null;

        public static void Open(Action<string, byte[]> onChosen) => s_OnChosen = onChosen;

        /// <summary>The host picks a file; a null name and data cancel the dialog.</summary>
        public static void Choose(string fileName, byte[] data)
        {
            Action<string, byte[]> onChosen = s_OnChosen;
            s_OnChosen = null;
            onChosen?.Invoke(fileName, data);
        }
    }
}
