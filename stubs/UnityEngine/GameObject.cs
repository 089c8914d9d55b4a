// Stand-in for UnityEngine.GameObject, Component, Transform and RectTransform (Unity core): the hierarchy,
// activation with OnEnable/OnDisable, components and their lookups. Every GameObject carries a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal SceneData _scene;   // for root objects; children take their root's
        internal bool _isAsset;      // root of a prefab asset: no scene, never wakes
        internal int _fillDepth;     // how deep in objects made for empty fields (see Cloner.FillEmptyFields)
        internal bool IsAsset => transform.root.gameObject._isAsset;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = Lifecycle.BuildingAsset;
            // Unity gives a new GameObject a plain Transform, replaced by a RectTransform only
            // when one is added; here every one starts with a RectTransform, which AddComponent of
            // either type returns.
            var t = new RectTransform();
            t._gameObject = this;
            _components.Add(t);
            if (_isAsset) Lifecycle.Assets.Add(this);
            else { _scene = SceneManager.SceneForNewObjects; _scene.Roots.Add(this); }
            foreach (var c in components) AddComponent(c);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;
        // Prefab assets are never active in a hierarchy.
        public bool activeInHierarchy => !_destroyed && _activeSelf && (transform.parent == null ? !_isAsset : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Lifecycle.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            Lifecycle.Added(c);
            return c;
        }

        internal IEnumerable<Component> Alive => _components.Where(c => !c._destroyed);
        public Component GetComponent(Type type) => Alive.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => Alive.OfType<T>().ToArray();

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform._children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.Alive.OfType<T>()).ToArray();

        // Finds an active object by name, or by a path like "Parent/Child".
        public static GameObject Find(string name)
        {
            foreach (var g in AllGameObjects(false))
            {
                if (!g.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var path = g.transform.Path();
                    if (path == name.TrimStart('/') || (!name.StartsWith("/") && path.EndsWith("/" + name))) return g;
                }
                else if (g.name == name) return g;
            }
            return null;
        }

        // All live GameObjects of the loaded scenes (and of prefab assets when asked).
        internal static IEnumerable<GameObject> AllGameObjects(bool includeAssets)
        {
            var roots = SceneManager.AllScenes.SelectMany(s => s.Roots).ToList();
            if (includeAssets) roots.AddRange(Lifecycle.Assets.Where(a => a._isAsset && a.transform.parent == null));
            return roots.Where(r => !r._destroyed).SelectMany(r => r.Tree(true)).ToList();
        }

        internal void MoveToScene(SceneData scene)
        {
            if (IsAsset) return;
            _scene?.Roots.Remove(this);
            _scene = scene;
            scene.Roots.Add(this);
        }

        internal override void DestroyNow() => Lifecycle.DestroyGameObject(this);
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name; set { if (_gameObject != null) _gameObject.name = value; } }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();

        internal override void DestroyNow() => Lifecycle.DestroyComponent(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        // World values ignore the parents' rotation and scale (plain translation chain).
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            if (p != null && p.IsChildOf(this)) throw new InvalidOperationException("Cannot parent a transform under itself");
            var world = position;
            var go = gameObject;
            bool asset = go.IsAsset;
            var oldScene = root.gameObject._scene;
            if (_parent != null) _parent._children.Remove(this);
            else go._scene?.Roots.Remove(go);
            _parent = p;
            if (p != null) { p._children.Add(this); go._scene = null; }
            else
            {
                go._isAsset = asset;
                if (!asset) { go._scene = oldScene ?? SceneManager.SceneForNewObjects; go._scene.Roots.Add(go); }
            }
            // Only world position is kept; Unity's SetParent with worldPositionStays also keeps
            // world rotation and scale by adjusting the local ones.
            if (worldPositionStays) position = world;
            Lifecycle.SyncTree(go);
        }

        internal bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t._parent) if (t == p) return true;
            return false;
        }

        public int GetSiblingIndex() => _parent != null ? _parent._children.IndexOf(this) : gameObject._scene?.Roots.IndexOf(gameObject) ?? 0;
        public void SetAsLastSibling()
        {
            if (_parent != null) { _parent._children.Remove(this); _parent._children.Add(this); }
            else if (gameObject._scene is SceneData s) { s.Roots.Remove(gameObject); s.Roots.Add(gameObject); }
        }

        // Finds a descendant by name or relative path "a/b".
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal string Path() => _parent == null ? gameObject.name : _parent.Path() + "/" + gameObject.name;

        internal virtual void CopyFrom(Transform o) { localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale; }
    }

    /// <summary>
    /// Empty here: none of Unity's anchors, pivot, sizeDelta or rect exist.
    /// </summary>
    public sealed class RectTransform : Transform
    {
    }
}
