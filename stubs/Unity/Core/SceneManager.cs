// Stand-in for UnityEngine.SceneManagement: scenes are built in code by builders that host/ registers by name.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => SceneManager.NameOf(handle);
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> names = new List<string>();
        internal static int activeHandle;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in-only: the code that builds a scene's objects, as Unity would load them from the scene file.
        public static void RegisterBuilder(string sceneName, Action build) => builders[sceneName] = build;

        internal static string NameOf(int handle) => handle > 0 && handle <= names.Count ? names[handle - 1] : "";
        public static Scene GetActiveScene() => new Scene(activeHandle);

        static readonly List<(string, LoadSceneMode)> pending = new List<(string, LoadSceneMode)>();

        // As in Unity, the scene loads at the start of the next frame.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode));

        internal static void LoadPending()
        {
            var loads = pending.ToArray();
            pending.Clear();
            foreach (var (name, mode) in loads) Load(name, mode);
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single) Engine.DestroyScene();
            names.Add(sceneName);
            // The new scene becomes the active one even in Additive mode, unlike Unity, where an
            // additively loaded scene does not become active on its own.
            activeHandle = names.Count;
            Engine.Build(build);
            sceneLoaded?.Invoke(new Scene(activeHandle), mode);
        }

        internal static void ResetScenes() { names.Clear(); pending.Clear(); activeHandle = 0; }
    }
}
