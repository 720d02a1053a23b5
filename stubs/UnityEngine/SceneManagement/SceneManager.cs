// Stand-in for UnityEngine.SceneManagement: scenes load over a few frames as AsyncOperations (no scene files exist here: a loaded scene is empty).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }

        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        private const int LoadFrames = 4;
        private static readonly List<Scene> s_Scenes = new List<Scene>();

        static SceneManager() => EngineLoop.Resetting += s_Scenes.Clear;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => s_Scenes.Count;

        public static Scene GetSceneAt(int index) => s_Scenes[index];

        /// <summary>The object (a root) now belongs to the scene.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.scene = scene;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new SceneLoadOperation();
            int frame = 0;

            void Tick()
            {
                if (++frame < LoadFrames)
                {
                    operation.Progress(frame / (float)LoadFrames);
                    EngineLoop.Post(Tick);
                    return;
                }

                var scene = new Scene { name = sceneName, isLoaded = true };
                // Single mode keeps earlier scenes in the list here, unlike Unity, which unloads
                // the scenes already loaded.
                s_Scenes.Add(scene);
                operation.Done();
                sceneLoaded?.Invoke(scene, mode);
            }

            EngineLoop.Post(Tick);
            return operation;
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            internal void Progress(float value) => progress = value;

            internal void Done() => Complete();
        }
    }
}
