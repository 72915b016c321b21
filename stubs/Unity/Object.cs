// Stand-in for the Unity engine (UnityEngine.Object): plain objects that run the project's code off-engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextId = 1;
        readonly int id = nextId++;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) EngineLoop.Schedule(t, () => DestroyImmediate(obj));
            else EngineLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform tr: tr.gameObject.DestroyTree(); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj.destroyed = true; break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MarkKept();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Instantiate(original, parent, false);
            var tr = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (tr != null) { tr.position = position; tr.rotation = rotation; }
            return copy;
        }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return (T)(Object)so.CloneAsset();
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // Any other Object, such as a Material, comes back as the same instance here, whereas
            // Unity's Instantiate returns a new copy of it.
            if (go == null) return original;
            var clone = Cloner.Clone(go, parent);
            if (original is GameObject) return (T)(Object)clone;
            int index = go.components.IndexOf((Component)(Object)original);
            return (T)(Object)clone.components[index];
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object
            => Live<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
            => FindFirstObjectByType<T>(includeInactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude);
        public static T[] FindObjectsOfType<T>() where T : Object => Live<T>(false).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live<T>(includeInactive).ToArray();
        /// <summary>
        /// The sort mode is ignored here; Unity orders the result by instance ID when InstanceID is
        /// asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Live<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => Live<T>(inactive == FindObjectsInactive.Include).ToArray();

        internal static IEnumerable<T> Live<T>(bool includeInactive) where T : Object
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || go.isAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T t) { yield return t; continue; }
                foreach (var c in go.components.ToArray())
                    if (c is T tc && !c.destroyed) yield return tc;
            }
            foreach (var so in ScriptableObject.all.ToArray())
                if (so is T ts && !so.destroyed) yield return ts;
        }
    }

    /// <summary>Copies a GameObject tree the way Instantiate does: fields copied, references inside the tree remapped.</summary>
    static class Cloner
    {
        public static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            EngineLoop.BeginDeferredAwake();
            try
            {
                var root = CloneTree(source, parent, map);
                foreach (var pair in map)
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
                foreach (var c in map.Values.OfType<Component>()) if (!(c is Transform)) EngineLoop.Added(c);
                return root;
            }
            finally { EngineLoop.EndDeferredAwake(); }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name + (parent == null || map.Count == 0 ? "(Clone)" : ""), source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (map.Count > 0) go.name = source.name;
            go.SetActiveSilently(source.activeSelf);
            go.layer = source.layer; go.tag = source.tag;
            map[source] = go; map[source.transform] = go.transform;
            go.transform.CopyLocal(source.transform);
            go.transform.SetParent(parent, false);
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = go.AddComponentSilently(c.GetType());
            for (int i = 0; i < source.transform.childCount; i++)
                CloneTree(source.transform.GetChild(i).gameObject, go.transform, map);
            return go;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).SetEnabledSilently(sb.enabled);
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.FieldType.IsValueType) { f.SetValue(dst, f.GetValue(src)); continue; }
                    // Every instance field is copied, whether serialized or not, and arrays or
                    // lists whose elements are not Objects are shared with the source. Unity
                    // copies only serialized fields and gives the clone its own collections.
                    f.SetValue(dst, Remap(f.GetValue(src), f.FieldType, map));
                }
        }

        static object Remap(object value, Type type, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase ev: return ev.CloneEmpty();
                case Array arr when arr.GetType().GetElementType().IsSubclassOf(typeof(Object)) || arr.GetType().GetElementType() == typeof(Object):
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), null, map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
                    var l = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) l.Add(Remap(item, null, map));
                    return l;
                default: return value;
            }
        }
    }
}
