// Stand-in for the Unity engine (UnityEngine.GameObject): active state, components and name lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool isAsset;
        internal string sceneName;

        public Transform transform { get; private set; }
        /// <summary>
        /// No range check here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined in its
        /// tag list is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => new Scene(sceneName);
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            isAsset = EngineLoop.CreatingAsset;
            sceneName = SceneManager.ActiveSceneName;
            transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.Attach(this);
            components.Add(transform);
            all.Add(this);
            foreach (var t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>
        /// Compares the strings alone; Unity also logs an error when the tag is not defined, which
        /// this stub never checks.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        /// <summary>Calls the named method with one argument on every behaviour of this object (the engine delivers physics messages so).</summary>
        public void SendMessage(string methodName, object value) { foreach (var c in components.ToArray()) (c as Behaviour)?.Send(methodName, value); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = AddComponentSilently(type);
            EngineLoop.Added(c);
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1 })
                    if (rt != null && GetComponent(rt) == null && !typeof(Transform).IsAssignableFrom(rt) && !rt.IsAbstract) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && activeInHierarchy && b.enabled && b.awoken) b.Send("OnDisable");
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c is Behaviour bh && bh.awoken) bh.Send("OnDestroy");
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeInHierarchy) SetHierarchyActive(false);
            foreach (var child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b && b.awoken) b.Send("OnDestroy");
                c.destroyed = true;
            }
            transform.SetParent(null, false);
            destroyed = true;
            all.Remove(this);
        }

        internal void MarkKept()
        {
            sceneName = SceneManager.DontDestroyOnLoadName;
            foreach (var child in transform.Children) child.gameObject.MarkKept();
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (was != now) SetHierarchyActive(now);
        }

        internal void SetActiveSilently(bool value) => active = value;

        internal void SetHierarchyActive(bool now)
        {
            if (isAsset) return;
            foreach (var c in components.ToArray())
            {
                if (c.destroyed) continue;
                if (now) EngineLoop.Activated(c);
                else if (c is Behaviour b && b.awoken && b.enabled)
                {
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    b.Send("OnDisable");
                }
            }
            foreach (var child in transform.Children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.SetHierarchyActive(now);
        }

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
                return all.Where(g => g.activeInHierarchy && !g.isAsset && g.transform.parent == null)
                          .Select(g => name.StartsWith(g.name + "/") ? g.transform.Find(name.Substring(g.name.Length + 1)) : null)
                          .FirstOrDefault(t => t != null)?.gameObject;
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.isAsset);
        }
    }
}
