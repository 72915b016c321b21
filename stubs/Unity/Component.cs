// Stand-in for the Unity engine (Component, Behaviour, MonoBehaviour): messages found by name, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;
        internal virtual void Attach(GameObject go) => owner = go;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        /// <summary>
        /// Unlike Unity, where Component.SendMessage calls the method on every MonoBehaviour of the
        /// game object and by default logs an error when none has it, this stub calls it only on
        /// this component, does nothing when this is not a Behaviour, and stays silent when the
        /// method is missing.
        /// </summary>
        public void SendMessage(string method) => (this as Behaviour)?.Send(method);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy || gameObject.isAsset) return;
                if (value) EngineLoop.Activated(this);
                else if (awoken) Send("OnDisable");
            }
        }
        internal void SetEnabledSilently(bool value) => isEnabled = value;
        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Find(Type type, string method)
        {
            if (messages.TryGetValue((type, method), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, method)] = m;
        }
        internal bool Has(string method) => Find(GetType(), method) != null;

        /// <summary>Calls a Unity message by name, as the engine does; an exception is logged and the frame goes on.</summary>
        internal object Send(string method, params object[] args)
        {
            MethodInfo m;
            if (args.Length == 0) m = Find(GetType(), method);
            else
            {
                m = null;
                for (var t = GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            }
            if (m == null) return null;
            try
            {
                var result = m.Invoke(this, args);
                if (result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        readonly List<(string method, float at)> invokes = new List<(string, float)>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled && gameObject != null && !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName)
            => StartCoroutine((IEnumerator)Find(GetType(), methodName).Invoke(this, null));

        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Stop(); routines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in routines.Where(c => c.Root == routine).ToArray()) StopCoroutine(c);
        }
        /// <summary>
        /// Empty body: in Unity this stops the coroutines that were started with this method name,
        /// but here it stops nothing, so such routines run on until they finish or
        /// StopAllCoroutines is called.
        /// </summary>
        public void StopCoroutine(string methodName) { }
        public void StopAllCoroutines()
        {
            foreach (var c in routines.ToArray()) c.Stop();
            routines.Clear();
        }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);
        public bool IsInvoking() => invokes.Count > 0;

        internal void TickInvokes()
        {
            if (invokes.Count == 0 || !isActiveAndEnabled) return;
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                Send(inv.method);
            }
        }

        internal void TickCoroutines()
        {
            foreach (var c in routines.ToArray())
            {
                if (destroyed || !gameObject.activeInHierarchy) return;
                if (!c.Done) c.Step();
                if (c.Done) routines.Remove(c);
            }
        }
    }
}
