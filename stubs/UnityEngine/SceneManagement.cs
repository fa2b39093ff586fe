// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): scenes by name, loads complete on the next frame, no scene files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        private readonly string key;
        internal Scene(string name) { key = name; }

        public string name => key;
        public bool isLoaded => key != null && SceneManager.loaded.Contains(key);

        public GameObject[] GetRootGameObjects() {
            string k = key;
            return GameObject.all.Where(g => g.sceneName == k && g.transform.parent == null).ToArray();
        }

        /// <summary>
        /// Scenes compare by name alone, so two Scene values with the same name are always equal;
        /// Unity compares scene handles instead.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) => a.key == b.key;
        public static bool operator !=(Scene a, Scene b) => a.key != b.key;
        public override bool Equals(object o) => o is Scene s && s.key == key;
        public override int GetHashCode() => key?.GetHashCode() ?? 0;
    }

    public static class SceneManager {
        internal const string DontDestroyName = "DontDestroyOnLoad";
        private const string FirstScene = "Main";
        internal static string activeName = FirstScene;
        internal static readonly List<string> loaded = new List<string> { FirstScene };
        private static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> pending =
            new List<(string, LoadSceneMode, bool, AsyncOperation)>();

        // Raised when a load completes, so the game stand-in can build the scene's objects.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(activeName);

        public static Scene GetSceneByName(string name) =>
            loaded.Contains(name) || pending.Any(p => p.name == name && !p.unload) ? new Scene(name) : default;

        public static bool SetActiveScene(Scene scene) {
            if (!scene.isLoaded) return false;
            activeName = scene.name;
            return true;
        }

        public static Scene CreateScene(string sceneName) {
            if (!loaded.Contains(sceneName)) loaded.Add(sceneName);
            return new Scene(sceneName);
        }

        /// <summary>
        /// Moves the root of the object's hierarchy, so passing a child carries its whole tree into
        /// the scene; Unity accepts only root objects here and throws for a child.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.transform.Root().gameObject.sceneName = scene.name;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, false, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            var op = new AsyncOperation();
            pending.Add((sceneName, LoadSceneMode.Additive, true, op));
            return op;
        }

        // Called by EngineLoop at the start of a frame.
        internal static void CompletePending() {
            var now = pending.ToList();
            pending.Clear();
            foreach (var (name, mode, unload, op) in now) {
                if (unload) {
                    DestroyRoots(g => g.sceneName == name);
                    loaded.Remove(name);
                    if (activeName == name) activeName = loaded.FirstOrDefault();
                } else {
                    if (mode == LoadSceneMode.Single) {
                        DestroyRoots(g => g.sceneName != DontDestroyName);
                        loaded.Clear();
                        activeName = name;
                    }
                    if (!loaded.Contains(name)) loaded.Add(name);
                }
                op.isDone = true;
                if (!unload) sceneLoaded?.Invoke(new Scene(name), mode);
            }
        }

        private static void DestroyRoots(Func<GameObject, bool> match) {
            foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null && match(g)).ToList())
                Object.Destroy(g);
        }

        internal static void Reset() {
            pending.Clear();
            loaded.Clear();
            loaded.Add(FirstScene);
            activeName = FirstScene;
            sceneLoaded = null;
        }
    }
}
