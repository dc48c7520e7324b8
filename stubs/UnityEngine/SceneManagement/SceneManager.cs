// Stand-in for UnityEngine.SceneManagement: scenes by name, each built by a setup method that the start registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.SceneData Data => SceneManager.Find(handle);
        public string name => Data?.name;
        public bool isLoaded => Data?.loaded ?? false;
        internal bool isPrefab => Data?.prefab ?? false;
        public bool IsValid() => Data != null && (Data.loaded || Data.loading);
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.handle == rhs.handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.handle != rhs.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public class SceneManager
    {
        internal class SceneData { public int handle; public string name; public bool loaded, loading, prefab; }

        static readonly Dictionary<string, Action> setups = new Dictionary<string, Action>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Action> pending = new List<Action>();
        static int nextHandle = 1;
        static Scene active;

        internal static Scene DontDestroyScene = Create("DontDestroyOnLoad", false);
        internal static Scene PrefabScene = Create("Prefabs", true);

        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static Scene Create(string name, bool prefab, bool loaded = true)
        {
            var data = new SceneData { handle = nextHandle++, name = name, loaded = loaded, loading = !loaded, prefab = prefab };
            scenes.Add(data);
            return new Scene(data.handle);
        }

        internal static SceneData Find(int handle) => scenes.FirstOrDefault(s => s.handle == handle);

        // The start names each scene and the method that builds its objects.
        public static void Register(string sceneName, Action setup) => setups[sceneName] = setup;

        internal static IEnumerable<Scene> Loaded()
            => scenes.Where(s => s.loaded && !s.prefab).Select(s => new Scene(s.handle)).ToList();

        public static Scene GetActiveScene() => active;

        public static Scene GetSceneByName(string name)
        {
            var data = scenes.FirstOrDefault(s => (s.loaded || s.loading) && !s.prefab && s.name == name && s.handle != DontDestroyScene.handle);
            return data == null ? default : new Scene(data.handle);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!setups.TryGetValue(sceneName, out var setup))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            // As in Unity, the scene is there (valid, not yet loaded) from the call on.
            var scene = Create(sceneName, false, false);
            pending.Add(() => Load(scene, setup, mode, op));
            return op;
        }

        static void Load(Scene scene, Action setup, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Loaded().Where(s => s != DontDestroyScene).ToList()) Unload(s);
            Find(scene.handle).loading = false;
            Find(scene.handle).loaded = true;
            Runtime.loadingScene = scene;
            Runtime.deferDepth++;
            try { setup(); }
            finally
            {
                Runtime.deferDepth--;
                Runtime.loadingScene = null;
            }
            if (mode == LoadSceneMode.Single || !active.IsValid()) SetActive(scene);
            foreach (var root in Runtime.SceneObjects().Where(g => g.scene == scene && g.transform.parent == null).ToList())
                Runtime.Awaken(root);
            sceneLoaded?.Invoke(scene, mode);
            op.Complete();
        }

        static void SetActive(Scene scene)
        {
            var old = active;
            active = scene;
            activeSceneChanged?.Invoke(old, scene);
        }

        /// <summary>
        /// No sceneUnloaded event is raised here, whereas Unity raises SceneManager.sceneUnloaded
        /// after a scene is unloaded.
        /// </summary>
        static void Unload(Scene scene)
        {
            Runtime.DestroyScene(scene);
            Find(scene.handle).loaded = false;
            if (active == scene) active = Loaded().FirstOrDefault(s => s != DontDestroyScene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unity will not unload the last loaded scene and gives null for it; this stub queues
            // the unload of any valid scene.
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation();
            pending.Add(() => { if (scene.IsValid()) Unload(scene); op.Complete(); });
            return op;
        }

        // Runs the loads and unloads asked for since the last frame.
        internal static void ProcessPending()
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (var a in now) a();
        }

        internal static void Reset()
        {
            scenes.RemoveAll(s => s.handle != DontDestroyScene.handle && s.handle != PrefabScene.handle);
            pending.Clear();
            active = default;
        }
    }
}
