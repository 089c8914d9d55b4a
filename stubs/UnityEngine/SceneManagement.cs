// Stand-in for UnityEngine.SceneManagement (Unity core) and UnityEngine.AsyncOperation: scenes are built by
// builders the host registers (SceneBuilders) in place of scene files; loads complete in the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> _completed;
        internal SceneManagement.Scene Scene;   // the scene a scene load produced

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        // Added after the operation is done, the handler runs at once.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) Invoke(value); else _completed += value; }
            remove { _completed -= value; }
        }

        internal void SetProgress(float p) => progress = p;

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            progress = 1f;
            var handlers = _completed;
            _completed = null;
            if (handlers != null) foreach (Action<AsyncOperation> h in handlers.GetInvocationList()) Invoke(h);
        }

        void Invoke(Action<AsyncOperation> h)
        {
            try { h?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public int BuildIndex;
        public bool Loaded;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData Data;
        internal Scene(SceneData data) { Data = data; }

        public int handle => Data?.Handle ?? 0;
        public string name => Data?.Name;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data != null && Data.Loaded;

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedAssets = 1 }

    // Host side: a scene is a builder that creates its objects, as the scene file would.
    public static class SceneBuilders
    {
        internal static readonly Dictionary<string, KeyValuePair<int, Action>> s_builders = new Dictionary<string, KeyValuePair<int, Action>>();

        // buildIndex -1 = an Addressables scene (loaded by its key = name).
        public static void Register(string name, int buildIndex, Action build) => s_builders[name] = new KeyValuePair<int, Action>(buildIndex, build);
        public static void Clear() => s_builders.Clear();

        // Builds a prefab asset: outside every scene, never woken; Instantiate makes live copies.
        public static GameObject BuildPrefab(string name, Action<GameObject> build)
        {
            var outer = Lifecycle.BeginBuild();
            bool wasAsset = Lifecycle.BuildingAsset;
            Lifecycle.BuildingAsset = true;
            var root = new GameObject(name);
            try { build?.Invoke(root); }
            finally
            {
                Lifecycle.BuildingAsset = wasAsset;
                Lifecycle.EndBuild(outer, new GameObject[0]);
            }
            return root;
        }
    }

    public static class SceneManager
    {
        static int s_nextHandle = 1;
        static readonly List<SceneData> s_scenes = new List<SceneData>();
        static SceneData s_active, s_building;
        internal static readonly SceneData DontDestroyScene = NewScene("DontDestroyOnLoad", -1);
        static readonly List<Request> s_requests = new List<Request>();

        sealed class Request { public string Name; public LoadSceneMode Mode; public SceneData Unload; public AsyncOperation Op; }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            // The player starts in an empty scene named Untitled, whereas Unity's player opens the
            // first scene in the build settings at startup.
            s_active = NewScene("Untitled", -1);
            s_active.Loaded = true;
            DontDestroyScene.Loaded = true;
        }

        static SceneData NewScene(string name, int buildIndex)
        {
            var d = new SceneData { Handle = s_nextHandle++, Name = name, BuildIndex = buildIndex };
            s_scenes.Add(d);
            return d;
        }

        internal static IEnumerable<SceneData> AllScenes => s_scenes.ToList();
        internal static SceneData SceneForNewObjects => s_building ?? s_active;

        static int LoadedCount => s_scenes.Count(s => s != DontDestroyScene && s.Loaded);
        public static Scene GetActiveScene() => new Scene(s_active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.Data == DontDestroyScene) return false;
            s_active = scene.Data;
            return true;
        }
        public static Scene GetSceneByName(string name) =>
            new Scene(s_scenes.FirstOrDefault(s => s != DontDestroyScene && s.Loaded && s.Name == name));

        static string NameOf(int buildIndex) => SceneBuilders.s_builders.FirstOrDefault(p => p.Value.Key == buildIndex && buildIndex >= 0).Key;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !SceneBuilders.s_builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            s_requests.Add(new Request { Name = sceneName, Mode = mode, Op = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            // The options argument is ignored here; in Unity, UnloadAllEmbeddedAssets also unloads
            // the assets embedded in the scene.
            if (!scene.isLoaded || scene.Data == DontDestroyScene || LoadedCount <= 1) return null;   // Unity refuses to unload the last scene
            var op = new AsyncOperation();
            s_requests.Add(new Request { Unload = scene.Data, Op = op });
            return op;
        }

        // Called once per frame by the player loop: performs the requests in order (one waiting for
        // allowSceneActivation holds the ones after it).
        internal static void ProcessRequests()
        {
            while (s_requests.Count > 0)
            {
                var r = s_requests[0];
                // Progress does not rise by degrees here: it stays 0 until the request reaches the
                // front, is set to 0.9 while activation is held back, and becomes 1 on completion,
                // whereas Unity reports loading progress as it goes.
                if (!r.Op.allowSceneActivation) { r.Op.SetProgress(0.9f); return; }
                s_requests.RemoveAt(0);
                if (r.Unload != null) { Unload(r.Unload); r.Op.Complete(); }
                else Load(r);
            }
        }

        static void Unload(SceneData data)
        {
            if (!data.Loaded) return;
            foreach (var go in data.Roots.ToList()) Object.DestroyImmediate(go);
            data.Loaded = false;
            s_scenes.Remove(data);
            if (s_active == data) s_active = s_scenes.FirstOrDefault(s => s != DontDestroyScene && s.Loaded) ?? NewLoadedEmpty();
        }

        static SceneData NewLoadedEmpty() { var d = NewScene("Untitled", -1); d.Loaded = true; return d; }

        static void Load(Request r)
        {
            var entry = SceneBuilders.s_builders[r.Name];
            var data = NewScene(r.Name, entry.Key);
            if (r.Mode == LoadSceneMode.Single)
            {
                s_active = data;
                foreach (var s in s_scenes.Where(s => s != DontDestroyScene && s != data).ToList()) Unload(s);
            }
            var outerBuilding = s_building;
            s_building = data;
            var outer = Lifecycle.BeginBuild();
            try { entry.Value?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_building = outerBuilding;
                Lifecycle.EndBuild(outer, data.Roots);
            }
            data.Loaded = true;
            var scene = new Scene(data);
            r.Op.Scene = scene;
            var handlers = sceneLoaded;
            if (handlers != null)
                foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                    try { h(scene, r.Mode); } catch (Exception e) { Debug.LogException(e); }
            r.Op.Complete();
        }
    }
}
