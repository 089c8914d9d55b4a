// Stand-in for Unity's serialization layer (Unity core): UnityEngine.Serialization.FormerlySerializedAs, the
// field copy behind Object.Instantiate (references into the cloned tree point at the clones) and the scene
// file's part (empty engine/UI component fields of built components get a child object carrying that component).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is dropped; Unity keeps it (the oldName property) so that data saved under
        /// that name loads into the renamed field.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly object Skip = new object();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsBase(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);

        static bool Declared(FieldInfo f) => !f.IsNotSerialized && !f.IsInitOnly
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true));

        // The fields Unity would serialize; the engine's own types keep all their state.
        static FieldInfo[] Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; !IsBase(t); t = t.BaseType)
                    foreach (var f in t.GetFields(Flags))
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && (t.Assembly == s_engine ? !f.IsNotSerialized : Declared(f)))
                            list.Add(f);
                return s_fields[type] = list.ToArray();
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            // Every value type is copied as it is, including structs without [Serializable], which
            // Unity's serialization would leave at their default in the clone.
            if (t.IsValueType || v is string || v is Delegate) return v;
            if (depth > 10) return Skip;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, depth + 1); if (e != Skip) n.SetValue(e, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var e = Copy(item, map, depth + 1); n.Add(e == Skip ? null : e); }
                return n;
            }
            if (!t.IsSerializable || (t.Namespace ?? "").StartsWith("System")) return Skip;   // Unity serializes only the scripts' own classes
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = Copy(f.GetValue(src), map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { _activeSelf = src._activeSelf };
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var sc in src._components.Skip(1).Where(c => !c._destroyed))
            {
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c._gameObject = go;
                if (c is Behaviour b) b._enabled = ((Behaviour)sc)._enabled;
                go._components.Add(c);
                map[sc] = c;
                Lifecycle.Added(c);
            }
            foreach (var child in src.transform._children.ToList())
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Lifecycle.Call(copy, "Awake"); Lifecycle.Call(copy, "OnEnable"); }
                return copy;
            }
            var outer = Lifecycle.BeginBuild();
            GameObject root = null;
            try
            {
                root = CloneTree(srcGo, map);
                foreach (var p in map.ToList())
                    if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map, 0);
                root.name = srcGo.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            }
            finally { Lifecycle.EndBuild(outer, root != null ? new[] { root } : new GameObject[0]); }
            return map[original];
        }

        // The scene file's part: each still-empty serialized field holding an engine/UI component or a GameObject
        // gets a new child object named after the field, carrying that component.
        internal static void FillEmptyFields(Component c)
        {
            if (c._destroyed || c is Transform || c.gameObject._fillDepth >= 4) return;
            for (var t = c.GetType(); !IsBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    var ft = f.FieldType;
                    bool engineComponent = typeof(Component).IsAssignableFrom(ft) && ft.Assembly == s_engine && !IsBase(ft) || ft == typeof(Transform);
                    if (!Declared(f) || !(engineComponent || ft == typeof(GameObject)) || !ReferenceEquals(f.GetValue(c), null)) continue;
                    var type = ft == typeof(GameObject) || typeof(Transform).IsAssignableFrom(ft) ? ft : Concrete(ft);
                    if (type == null) continue;
                    var go = new GameObject(f.Name) { _fillDepth = c.gameObject._fillDepth + 1 };
                    go.transform.SetParent(c.transform, false);
                    f.SetValue(c, type == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(type) ? go.transform : (object)go.AddComponent(type));
                }
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            int Distance(Type x) { int d = 0; for (; x != t; x = x.BaseType) d++; return d; }
            return s_engine.GetTypes().Where(x => !x.IsAbstract && t.IsAssignableFrom(x))
                .OrderBy(Distance).ThenBy(x => x.Name, StringComparer.Ordinal).FirstOrDefault();
        }
    }
}
