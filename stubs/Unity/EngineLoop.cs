// Stand-in for the Unity engine's player loop: the one static entry that the host (and tests) use to step frames.
// Not Unity API; Unity runs this loop itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Fixed length of one frame, in seconds.</summary>
        public static float FrameSeconds = 1f / 30f;
        public static bool QuitRequested { get; internal set; }
        internal static bool CreatingAsset;
        internal static bool InFrame;

        static readonly List<Behaviour> pendingAwake = new List<Behaviour>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(float at, Action action)> scheduled = new List<(float, Action)>();
        static int deferDepth;
        static readonly MainThreadContext context = new MainThreadContext();

        /// <summary>Raised once a frame after Update, before coroutines (tween engines hook here).</summary>
        public static event Action Tick;

        /// <summary>Creates a prefab: a GameObject that lives outside every scene and only comes alive through Instantiate.</summary>
        public static GameObject CreatePrefab(string name, Action<GameObject> build = null)
        {
            CreatingAsset = true;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { CreatingAsset = false; }
        }

        internal static void BeginDeferredAwake() => deferDepth++;
        internal static void EndDeferredAwake()
        {
            if (--deferDepth > 0) return;
            var list = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (var b in list) if (!b.destroyed && b.gameObject.activeInHierarchy) Wake(b);
        }

        /// <summary>Runs <paramref name="build"/> with Awake/OnEnable held back until it returns, as a scene load does.</summary>
        public static void Build(Action build)
        {
            BeginDeferredAwake();
            try { build(); } finally { EndDeferredAwake(); }
        }

        internal static void Added(Component c)
        {
            if (!(c is Behaviour b) || c.gameObject.isAsset) return;
            if (deferDepth > 0 || CreatingAsset) { pendingAwake.Add(b); return; }
            if (c.gameObject.activeInHierarchy) Wake(b);
        }

        internal static void Activated(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (deferDepth > 0) { if (!pendingAwake.Contains(b)) pendingAwake.Add(b); return; }
            Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                b.Send("Awake");
                if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            }
            if (b.enabled)
            {
                b.Send("OnEnable");
                if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
            }
        }

        internal static void QueueDestroy(Object o)
        {
            if (InFrame) { if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }
            else Object.DestroyImmediate(o);
        }

        internal static void Schedule(float delay, Action action) => scheduled.Add((Time.time + delay, action));

        /// <summary>Steps one frame: Start, FixedUpdate, Update, Invoke timers, tweens, coroutines, LateUpdate, destroys.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            InFrame = true;
            try
            {
                // Every frame advances time by exactly FrameSeconds, scaled by timeScale, so
                // deltaTime never varies with wall-clock time as it does in Unity.
                Time.Advance(FrameSeconds);
                RunStarts();
                context.Pump();
                // FixedUpdate runs once per frame whatever fixedDeltaTime says, while Unity calls
                // it zero or more times per frame to keep pace with fixedDeltaTime.
                ForEachBehaviour(b => b.Send("FixedUpdate"), "FixedUpdate");
                ForEachBehaviour(b => b.Send("Update"), "Update");
                foreach (var mb in Live().OfType<MonoBehaviour>()) mb.TickInvokes();
                foreach (var s in scheduled.Where(s => s.at <= Time.time).ToArray()) { scheduled.Remove(s); s.action(); }
                Tick?.Invoke();
                // Live yields only enabled behaviours, so a disabled MonoBehaviour's coroutines
                // pause here until it is enabled again; in Unity, disabling the component leaves
                // its coroutines running, and only deactivating the game object stops them.
                foreach (var mb in Live().OfType<MonoBehaviour>()) if (mb.routines.Count > 0) mb.TickCoroutines();
                ForEachBehaviour(b => b.Send("LateUpdate"), "LateUpdate");
                context.Pump();
            }
            finally
            {
                InFrame = false;
                foreach (var o in pendingDestroy.ToArray()) Object.DestroyImmediate(o);
                pendingDestroy.Clear();
                SceneManager.RunPendingLoad();
            }
        }

        /// <summary>Steps frames for the given simulated seconds, or until the game quits.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameSeconds - 1e-4));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Steps frames until <paramref name="condition"/> holds or the time runs out; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || QuitRequested) return false;
                Step();
            }
            return true;
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in list)
                    // One disabled before its first frame gets its Start when it is enabled again.
                    if (!b.destroyed && !b.started && b.isActiveAndEnabled) { b.started = true; b.Send("Start"); }
            }
        }

        static IEnumerable<Behaviour> Live()
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || go.isAsset || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed && b.enabled && b.awoken) yield return b;
            }
        }

        static void ForEachBehaviour(Action<Behaviour> call, string message)
        {
            foreach (var b in Live().ToArray())
                if (b.started && b.isActiveAndEnabled && b.Has(message)) call(b);
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour, as Unity does when the player quits.</summary>
        internal static void SendQuit()
        {
            foreach (var b in Live().ToArray()) b.Send("OnApplicationQuit");
        }

        /// <summary>Tears the world down for a fresh start (tests): every object destroyed, time and scenes reset.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyTree();
            GameObject.all.Clear();
            ScriptableObject.all.Clear();
            Resources.Reset();
            pendingAwake.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); scheduled.Clear();
            deferDepth = 0;
            QuitRequested = false;
            Tick = null;
            Time.Reset();
            SceneManager.Reset();
            Application.Reset();
            Screen.Reset();
            Localization.Settings.LocalizationSettings.ResetState();
            context.Clear();
        }

        /// <summary>Unity's main-thread synchronization context: continuations of awaited tasks run in the frame loop.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            internal void Clear() { lock (queue) queue.Clear(); }
            internal void Pump()
            {
                for (int guard = 0; guard < 10000; guard++)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.d(item.s); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Simulated, not real: it moves only when a frame is stepped, by the unscaled frame
        /// length, while Unity reports wall-clock seconds since the player started.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
        }
        internal static void Reset() { time = 0f; deltaTime = 0f; unscaledTime = 0f; unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
    }
}
