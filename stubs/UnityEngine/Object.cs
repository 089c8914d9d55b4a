// Stand-in for UnityEngine.Object, ScriptableObject and Resources (Unity core): identity, Unity's "destroyed == null"
// semantics, Destroy at the end of the frame, Instantiate (tree clone with reference remapping), lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        // Objects that live outside scenes (assets, textures, ScriptableObjects), for FindObjectsOfTypeAll.
        static readonly List<WeakReference<Object>> s_loose = new List<WeakReference<Object>>();

        internal readonly int _instanceId = Interlocked.Increment(ref s_nextId);
        internal bool _destroyed;
        string _name = "";

        public Object()
        {
            if (!(this is GameObject) && !(this is Component))
                lock (s_loose)
                {
                    if (s_loose.Count % 1024 == 1023) s_loose.RemoveAll(w => !w.TryGetTarget(out var o) || o._destroyed);
                    s_loose.Add(new WeakReference<Object>(this));
                }
        }

        /// <summary>
        /// A destroyed object still gives and takes its name here, unlike Unity, which throws a
        /// MissingReferenceException when a destroyed object's name is used.
        /// </summary>
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _instanceId;
        public override int GetHashCode() => _instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Called when the object is really destroyed (subclasses add their callbacks).
        internal virtual void DestroyNow() => _destroyed = true;

        public static void Destroy(Object obj) { if (Alive(obj)) Lifecycle.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else go.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);

        // Every live object of a type: scene objects, prefab assets and loose assets.
        internal static IEnumerable<Object> AllObjects()
        {
            foreach (var go in GameObject.AllGameObjects(true))
            {
                yield return go;
                foreach (var c in go._components) yield return c;
            }
            List<Object> loose = new List<Object>();
            lock (s_loose)
            {
                s_loose.RemoveAll(w => !w.TryGetTarget(out var o) || o._destroyed);
                foreach (var w in s_loose) if (w.TryGetTarget(out var o)) loose.Add(o);
            }
            foreach (var o in loose) yield return o;
        }

        static IEnumerable<Object> SceneObjects(Type type, bool includeInactive) =>
            GameObject.AllGameObjects(false).Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : g._components.Cast<Object>())
                .Where(o => type.IsInstanceOfType(o));

        public static T FindFirstObjectByType<T>() where T : Object => (T)FindFirstObjectByType(typeof(T));
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)SceneObjects(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
        public static Object FindFirstObjectByType(Type type) => SceneObjects(type, false).FirstOrDefault();
    }

    public enum FindObjectsInactive { Exclude, Include }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            Lifecycle.Call(this, "OnDisable");
            Lifecycle.Call(this, "OnDestroy");
            _destroyed = true;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        // Host hook: makes an asset loadable by Resources.Load(path), as if it lay under a Resources folder.
        public static void Register(string path, Object asset) => s_assets[path] = AssetLoaded(asset);

        // Host hook: what Unity does after it deserialized an asset (ISerializationCallbackReceiver.OnAfterDeserialize).
        public static T AssetLoaded<T>(T asset) where T : Object
        {
            try { (asset as ISerializationCallbackReceiver)?.OnAfterDeserialize(); }
            catch (Exception e) { Debug.LogException(e); }
            return asset;
        }

        public static T Load<T>(string path) where T : Object => s_assets.TryGetValue(path, out var a) && a is T t && t ? t : null;

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllObjects().OfType<T>().Distinct().ToArray();

        // Nothing is cached beyond what the GC frees; completes in the next frame like Unity's.
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            PlayerLoopHost.Post(op.Complete);
            return op;
        }
    }
}
