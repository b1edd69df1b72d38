// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are not files here; LoadScene drops the
// scene's roots at the end of the frame and calls the builder that the host registered for that scene name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The host (or a test) registers how each scene's objects are made.</summary>
        public static void RegisterScene(string name, Action build)
        {
            builders[name] = build;
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(string name)
        {
            EngineLoop.AtEndOfFrame(() =>
            {
                EngineLoop.DropScene();
                active = new Scene { name = name };
                Time.LevelLoaded();
                if (builders.TryGetValue(name, out var build)) build();
                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            });
        }
    }
}
