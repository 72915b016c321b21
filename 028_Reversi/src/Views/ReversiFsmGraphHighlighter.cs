using System;
using System.Collections.Generic;
using System.Reflection;
using Reversi.Adapters.Fsm;
using Reversi.Adapters.Fsm.Graph;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Bridges the running <see cref="ReversiPresentationFsm"/> to a scene-loaded
    /// <see cref="GameStateGraph"/> asset so that the graph shows which states are active.
    ///
    /// Each tick (every frame, or every <c>updateInterval</c> seconds of unscaled time)
    /// reads <c>game.Fsm.CurrentPhase / CurrentInnerName</c> and writes <c>isActive</c>
    /// on the matching nodes.
    /// </summary>
    public sealed class ReversiFsmGraphHighlighter : MonoBehaviour
    {
        [SerializeField] private ReversiGame game;
        [SerializeField] private GameStateGraph graph;

        [Tooltip("ハイライト更新の頻度 (秒)。0 なら毎フレーム。")]
        [SerializeField] private float updateInterval;

        private float nextUpdateTime;
        private readonly List<IDisposable> subs = new List<IDisposable>(64);
        private Dictionary<string, EventNode> eventNodeByName;
        private bool eventsWired;

        private void Awake()
        {
            // Falls back to a scene search when no game is assigned in the Inspector.
            if (game == null) game = FindAnyObjectByType<ReversiGame>();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        private void Update()
        {
            // Uses unscaled time so highlighting keeps updating while the game is paused or
            // time-scaled.
            if (updateInterval > 0f && Time.unscaledTime < nextUpdateTime) return;
            // With an interval of 0 this runs every frame.
            nextUpdateTime = Time.unscaledTime + updateInterval;
            EnsureEventsWired();
            Sync();
        }

        /// <summary>
        /// Hooks every PresentationEvent struct (in <see cref="Reversi.Adapters.Fsm"/>)
        /// to a matching XNode <see cref="EventNode"/> by name. Lazy — runs once
        /// when ReversiGame's EventBus is available.
        ///
        /// Each fired event updates EventNode.lastFireTime and bumps EventNode.fireCount.
        /// </summary>
        private void EnsureEventsWired()
        {
            // Wiring is attempted each tick until it succeeds once, then never again, even if the
            // bus later changes.
            if (eventsWired) return;
            if (game == null) return;
            if (game.EventBus == null) return;       // adapter Bind() not yet executed
            if (graph == null) return;

            // Build name → EventNode lookup up-front so OnEventFired stays O(1).
            eventNodeByName = new Dictionary<string, EventNode>(64);
            var nodes = graph.nodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                // When two EventNodes share a name, the later node in the list wins.
                if (nodes[i] is EventNode en && !string.IsNullOrEmpty(en.eventName))
                    eventNodeByName[en.eventName] = en;
            }

            // Reflection-walk every public struct in the adapter assembly's
            // Reversi.Adapters.Fsm namespace. Runs once per play session.
            var fsmAsm = typeof(ReversiEventBus).Assembly;
            // Looked up by name string, so renaming SubscribeOne leaves this null and every invoke
            // below throws into the catch.
            var subOne = GetType().GetMethod("SubscribeOne", BindingFlags.NonPublic | BindingFlags.Instance);
            int wired = 0;
            foreach (var t in fsmAsm.GetTypes())
            {
                if (!t.IsValueType || t.IsEnum || t.IsPrimitive) continue;
                if (!t.IsPublic) continue;
                if (t.Namespace != "Reversi.Adapters.Fsm") continue;
                if (t.IsGenericType) continue;

                // Event structs are matched to nodes by their short type name, so renaming either
                // side silently breaks the link.
                if (!eventNodeByName.ContainsKey(t.Name)) continue;  // no matching XNode event

                // Close SubscribeOne<TEvent> with concrete TEvent=t and invoke it on `this`.
                try
                {
                    // Exceptions here are swallowed, so the logged count is the only sign that a
                    // type failed to wire.
                    subOne.MakeGenericMethod(t).Invoke(this, null);
                    wired++;
                }
                catch
                {
                    // Types that cannot be subscribed are skipped silently.
                }
            }
            Debug.Log($"[ReversiFsmGraphHighlighter] Wired {wired} event subscriptions (of {eventNodeByName.Count} EventNodes).");
            eventsWired = true;
        }

        /// <summary>Generic per-event subscription installer (called via reflection).</summary>
        private void SubscribeOne<T>() where T : struct
        {
            var bus = game?.EventBus;
            if (bus == null) return;
            string evName = typeof(T).Name;
            subs.Add(bus.Subscribe<T>(_ => OnEventFired(evName)));
        }

        private void OnEventFired(string eventName)
        {
            if (eventNodeByName == null) return;
            if (!eventNodeByName.TryGetValue(eventName, out var en)) return;
            if (en == null) return;
            en.lastFireTime = Time.realtimeSinceStartupAsDouble;
            en.fireCount++;
        }

        private void Sync()
        {
            if (game == null || graph == null) return;
            ReversiPresentationFsm fsm = game.Fsm;
            if (fsm == null) return;

            ReversiPhase currentPhase = fsm.CurrentPhase;
            // A null inner name becomes empty so it compares equal to inner nodes with an empty
            // innerName.
            string currentInner = fsm.CurrentInnerName ?? string.Empty;
            string phaseStr = currentPhase.ToString();

            var nodes = graph.nodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                switch (nodes[i])
                {
                    case OuterStateNode outer:
                    {
                        bool on = outer.phase == currentPhase;
                        outer.isActive = on;
                        // Inactive outer nodes have their inner label cleared so stale names do
                        // not linger.
                        outer.currentInner = on ? currentInner : string.Empty;
                        break;
                    }
                    case InnerStateNode inner:
                        // Inner nodes match their parent by the phase enum's name string, so
                        // renaming a phase enum value breaks this match.
                        inner.isActive = inner.parentOuter == phaseStr
                                         && inner.innerName == currentInner;
                        break;
                }
            }
        }
    }
}
