// Stand-in for Unity's scene management (UnityEngine.SceneManagement): the host registers scenes by
// name, in build order, each with a builder that makes its objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
        public int buildIndex;
        public bool isLoaded => SceneManager.loaded.Contains(name);
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new();
        static readonly List<Action> pending = new();
        internal static readonly List<string> loaded = new();
        internal static string active, building;

        public static void Register(string name, Action build) => scenes.Add((name, build));
        public static void LoadScene(int sceneBuildIndex) => LoadScene(scenes[sceneBuildIndex].name);

        /// <summary>A load asked for during a frame happens at its end.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Host.inFrame) pending.Add(() => Load(sceneName, mode));
            else Load(sceneName, mode);
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in Host.objects.Where(g => g.scene != "DontDestroyOnLoad").ToList()) Object.Kill(g);
                loaded.Clear();
                active = name;
            }
            loaded.Add(name);
            building = name;
            scenes.Find(s => s.name == name).build();
            building = null;
        }

        public static bool UnloadScene(string sceneName)
        {
            loaded.Remove(sceneName);
            foreach (var g in Host.objects.Where(g => g.scene == sceneName)) Object.Destroy(g);
            return true;
        }

        /// <summary>
        /// Returns any registered scene with its build index, loaded or not; Unity searches only
        /// the loaded scenes and gives an invalid Scene otherwise.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene { name = name, buildIndex = scenes.FindIndex(s => s.name == name) };
        public static Scene GetActiveScene() => GetSceneByName(active);

        internal static void LoadPending()
        {
            var due = pending.ToList();
            pending.Clear();
            due.ForEach(load => load());
        }

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            loaded.Clear();
            active = building = null;
        }
    }
}
