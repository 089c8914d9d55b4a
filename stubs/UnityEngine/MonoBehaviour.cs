// Stand-in for UnityEngine.Behaviour and MonoBehaviour (Unity core) and for Unity's player loop: the script
// lifecycle (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, found by reflection
// like Unity's messages), the main-thread SynchronizationContext and PlayerLoopHost, which the host drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour mb) Lifecycle.Sync(mb); }
        }
        public bool isActiveAndEnabled => !_destroyed && _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _on, _started;
        CancellationTokenSource _destroyCts;

        // Cancelled when the behaviour is destroyed.
        public CancellationToken destroyCancellationToken
        {
            get
            {
                if (_destroyCts == null) { _destroyCts = new CancellationTokenSource(); if (_destroyed) _destroyCts.Cancel(); }
                return _destroyCts.Token;
            }
        }
        internal void CancelDestroyToken() { try { _destroyCts?.Cancel(); } catch (Exception e) { Debug.LogException(e); } }
    }

    // The scripts' lifecycle: who is awake/enabled/started, and the deferred destruction.
    internal static class Lifecycle
    {
        internal static int Suspend;                       // >0 while a scene builder, prefab build or Instantiate runs
        internal static bool BuildingAsset;                // new GameObjects become prefab assets
        internal static readonly List<GameObject> Assets = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static List<Component> s_created;                   // components added during the current build
        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        static MethodInfo Method(Type type, string name)
        {
            var key = type.FullName + ":" + name;
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_methods[key] = m;
        }

        internal static bool Has(Object o, string name) => Method(o.GetType(), name) != null;

        // Sends a Unity message; an exception is logged and the loop goes on.
        internal static void Call(Object o, string name)
        {
            var m = Method(o.GetType(), name);
            if (m == null) return;
            try { m.Invoke(o, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Added(Component c)
        {
            s_created?.Add(c);
            if (c is MonoBehaviour mb) { Behaviours.Add(mb); Sync(mb); }
        }

        // Brings a behaviour's callbacks in line with its GameObject's activity and its enabled flag.
        internal static void Sync(MonoBehaviour mb)
        {
            var go = mb._gameObject;
            if (Suspend > 0 || mb._destroyed || go == null || go.IsAsset) return;
            if (go.activeInHierarchy && !mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
            bool want = mb._enabled && go.activeInHierarchy && !mb._destroyed && mb._awoken;
            if (want && !mb._on)
            {
                mb._on = true;
                Call(mb, "OnEnable");
                if (!mb._started && !s_startQueue.Contains(mb)) s_startQueue.Add(mb);
            }
            else if (!want && mb._on) { mb._on = false; Call(mb, "OnDisable"); }
        }

        internal static void SyncTree(GameObject go)
        {
            if (Suspend > 0) return;
            foreach (var g in go.Tree(true).ToList())
                foreach (var mb in g._components.OfType<MonoBehaviour>().ToList()) Sync(mb);
        }

        internal static void DimensionsChanged(GameObject go)
        {
            if (Suspend > 0 || go == null) return;
            foreach (var g in go.Tree(false).ToList())
                foreach (var mb in g._components.OfType<MonoBehaviour>().Where(b => b._on).ToList()) Call(mb, "OnRectTransformDimensionsChange");
        }

        // A build: components added meanwhile don't wake; at the end their empty component fields are filled
        // (the scene file's part) and the active ones get Awake/OnEnable.
        internal static List<Component> BeginBuild()
        {
            var outer = s_created;
            s_created = new List<Component>();
            Suspend++;
            return outer;
        }

        internal static void EndBuild(List<Component> outer, IEnumerable<GameObject> roots)
        {
            var created = s_created;
            for (int i = 0; i < created.Count; i++)
                try { Cloner.FillEmptyFields(created[i]); } catch (Exception e) { Debug.LogException(e); }
            Suspend--;
            s_created = outer;
            outer?.AddRange(created);
            if (Suspend > 0) return;
            foreach (var mb in created.OfType<MonoBehaviour>().ToList()) Sync(mb);
            foreach (var r in roots.ToList()) SyncTree(r);
        }

        internal static void QueueDestroy(Object o) => s_destroyQueue.Add(o);

        // End of frame; objects destroyed from OnDestroy go in the same pass.
        internal static void RunDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                var o = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                if (o) { try { o.DestroyNow(); } catch (Exception e) { Debug.LogException(e); } }
            }
        }

        static void Unhook(MonoBehaviour mb)
        {
            if (mb._on) { mb._on = false; Call(mb, "OnDisable"); }
        }

        static void Finish(MonoBehaviour mb)
        {
            if (mb._awoken) Call(mb, "OnDestroy");
            mb.CancelDestroyToken();
            mb._destroyed = true;
            Behaviours.Remove(mb);
            s_startQueue.Remove(mb);
        }

        static readonly HashSet<GameObject> s_dying = new HashSet<GameObject>();   // a destroy from its own OnDestroy is refused, as in Unity

        internal static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed || !s_dying.Add(go)) return;
            var all = go.Tree(true).ToList();
            var behaviours = all.SelectMany(g => g._components.OfType<MonoBehaviour>()).Where(b => !b._destroyed).ToList();
            foreach (var mb in behaviours) Unhook(mb);
            foreach (var mb in behaviours) Finish(mb);
            var t = go.transform;
            if (t._parent != null) t._parent._children.Remove(t);
            else { go._scene?.Roots.Remove(go); Assets.Remove(go); }
            foreach (var g in all) { foreach (var c in g._components) c._destroyed = true; g._destroyed = true; }
            s_dying.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
            if (c is MonoBehaviour mb) { Unhook(mb); Finish(mb); }
            c._destroyed = true;
            c._gameObject._components.Remove(c);
        }

        internal static void RunStarts()
        {
            var batch = s_startQueue.ToList();
            s_startQueue.Clear();
            foreach (var mb in batch)
            {
                if (mb._destroyed || mb._started) continue;
                if (!mb._on) continue;               // disabled again: Start waits for the next OnEnable
                mb._started = true;
                Call(mb, "Start");
            }
        }

        internal static void RunUpdate(string message)
        {
            foreach (var mb in Behaviours.ToList())
                if (mb._started && mb._on && !mb._destroyed && Has(mb, message)) Call(mb, message);
        }
    }

    // Unity's UnitySynchronizationContext: continuations posted from any thread run in the player loop.
    sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => PlayerLoopHost.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == PlayerLoopHost.MainThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                PlayerLoopHost.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw new TargetInvocationException(error);
            }
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    // Drives the player: the host (or a test) calls RunFrame on its main thread.
    public static class PlayerLoopHost
    {
        static readonly object s_lock = new object();
        static List<Action> s_posted = new List<Action>();
        static MainThreadContext s_context;

        public static int MainThreadId { get; private set; } = -1;
        public static bool QuitRequested { get; internal set; }
        public static event Action EarlyUpdate;
        public static event Action Update;
        public static event Action LateUpdate;

        // Idempotent; makes the calling thread the main thread and starts a player (no quit requested).
        public static void Initialize()
        {
            QuitRequested = false;
            if (s_context == null) s_context = new MainThreadContext();
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != s_context) SynchronizationContext.SetSynchronizationContext(s_context);
        }

        public static void Post(Action action)
        {
            if (action == null) return;
            lock (s_lock) s_posted.Add(action);
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void RunFrame()
        {
            if (Thread.CurrentThread.ManagedThreadId != MainThreadId || SynchronizationContext.Current != s_context) Initialize();
            Time.BeginFrame();
            Safe(EarlyUpdate);
            List<Action> posted;
            lock (s_lock) { posted = s_posted; s_posted = new List<Action>(); }
            foreach (var a in posted) Safe(a);
            SceneManagement.SceneManager.ProcessRequests();
            Screen.ApplyPending();
            Lifecycle.RunStarts();
            // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
            // more times per frame to keep pace with the fixed timestep.
            Lifecycle.RunUpdate("FixedUpdate");
            Lifecycle.RunUpdate("Update");
            Safe(Update);
            Lifecycle.RunUpdate("LateUpdate");
            Safe(LateUpdate);
            Lifecycle.RunDestroyQueue();
        }
    }
}
