/*
 * Mirrors a running RouletteGame onto a GameStateGraph for inspection. Each Update, optionally
 * throttled, first wires event subscriptions once and then syncs node flags. The outer node whose
 * phase matches the FSM becomes active and carries the inner state name, and the matching inner
 * node is marked active. Wiring uses reflection to find event structs whose type names match
 * EventNode names. Each firing stamps that node's time and fire count.
 */
using System;
using System.Collections.Generic;
using Roulette.Adapters;
using Roulette.Adapters.Fsm.Graph;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// Fsm Graph ビューで、ゲームの実行中ステートノードとイベントノードを
    /// リアルタイムにハイライトする Inspector ユーティリティ MonoBehaviour。
    ///
    /// 使い方:
    ///   1. シーンに空 GameObject を作成し、このコンポーネントを追加
    ///   2. Game ref と Graph ref を設定
    ///   3. Play すると、現在の FSM ステートと RouletteEventBus の
    ///      発火を読み取り、GameStateGraph のノードに反映する
    ///
    /// 設計: 初回の Update で、グラフに EventNode がある struct イベント型を
    /// 反射で探して動的に subscribe する。
    /// </summary>
    public sealed class RouletteFsmGraphHighlighter : MonoBehaviour
    {
        [SerializeField] private RouletteGame game;
        [SerializeField] private GameStateGraph graph;

        [Tooltip("ハイライト更新の頻度 (秒)。0 なら毎フレーム。")]
        [SerializeField] private float updateInterval = 0f;

        private float nextUpdateTime;
        private readonly List<IDisposable> subs = new(64);
        private Dictionary<string, EventNode> eventNodeByName;
        /// <summary>
        /// Set only after a full wiring pass; Bind resets it so the next Update wires against the
        /// new game's bus.
        /// </summary>
        private bool eventsWired;

        private void Awake()
        {
            if (game == null)
            {
                game = FindAnyObjectByType<RouletteGame>();
            }
        }

        /// <summary>
        /// game を差し替え、既存の購読を破棄する。イベントは次の Update で配線し直す。
        /// </summary>
        public void Bind(RouletteGame rouletteGame)
        {
            game = rouletteGame;
            eventsWired = false;
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        private void Update()
        {
            // Unscaled time keeps the refresh rate independent of Time.timeScale. With an interval
            // of 0.5, a pass at 10.0 s blocks updates until 10.5 s; an interval of 0 runs every
            // frame.
            if (updateInterval > 0f && Time.unscaledTime < nextUpdateTime)
                return;
            nextUpdateTime = Time.unscaledTime + updateInterval;

            EnsureEventsWired();
            Sync();
        }

        private void Sync()
        {
            if (game == null || graph == null) return;
            var fsm = game.Fsm;
            if (fsm == null) return;

            RoulettePhase outer = fsm.CurrentPhase;
            string inner = fsm.CurrentInnerName ?? string.Empty;
            string outerName = outer.ToString();

            var nodes = graph.nodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                if (node is OuterStateNode outerNode)
                {
                    // Outer nodes that do not match are switched off and have their inner name
                    // cleared.
                    bool active = outerNode.phase == outer;
                    outerNode.isActive = active;
                    outerNode.currentInner = active ? inner : string.Empty;
                }
                else if (node is InnerStateNode innerNode)
                {
                    // Inner nodes compare their parent as a string against the phase's enum name,
                    // so a parent spelled differently from the RoulettePhase member never lights
                    // up.
                    innerNode.isActive = innerNode.parentOuter == outerName
                        && innerNode.innerName == inner;
                }
            }
        }

        private void EnsureEventsWired()
        {
            // Each guard leaves eventsWired false, so wiring is retried on later Updates until the
            // game, its bus and the graph are all present.
            if (eventsWired) return;
            if (game == null) return;
            if (game.Bus == null) return;
            if (graph == null) return;

            eventNodeByName = new Dictionary<string, EventNode>(64);
            var nodes = graph.nodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is EventNode en && !string.IsNullOrEmpty(en.eventName))
                {
                    // When two EventNodes share a name, the later one in graph.nodes wins and only
                    // it receives fire updates.
                    eventNodeByName[en.eventName] = en;
                }
            }

            // Reflection scan: public non-generic structs in Roulette.Adapters.
            // The bus's Subscribe<T> requires a struct, so structs are the only candidates.
            // Filter by name match against the Graph so only events with an
            // EventNode in the graph are wired.
            var asm = typeof(RouletteEventBus).Assembly;
            var subscribeOneMethod = GetType().GetMethod(
                nameof(SubscribeOne),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            int wired = 0;
            foreach (var type in asm.GetTypes())
            {
                if (!type.IsValueType) continue;                  // structs only
                if (type.IsEnum) continue;
                if (type.IsPrimitive) continue;
                // Type.IsPublic is false for nested types, so only top-level public structs
                // qualify.
                if (!type.IsPublic) continue;
                if (type.Namespace != "Roulette.Adapters") continue;
                if (type.IsGenericType) continue;

                if (!eventNodeByName.ContainsKey(type.Name))
                {
                    continue;
                }

                try
                {
                    // SubscribeOne is private and generic, so it is reached through
                    // MakeGenericMethod with the found type. A failure for one type is swallowed,
                    // does not stop the other types and is not counted as wired.
                    var generic = subscribeOneMethod.MakeGenericMethod(type);
                    generic.Invoke(this, null);
                    wired++;
                }
                catch
                {
                    // ignore single-event reflection failure
                }
            }
            Debug.Log($"[RouletteFsmGraphHighlighter] Wired {wired} event subscriptions (of {eventNodeByName.Count} EventNodes).");
            // Set even when nothing was wired, so the graph is not rescanned until Bind is called
            // again.
            eventsWired = true;
        }

        private void SubscribeOne<T>() where T : struct
        {
            var bus = game?.Bus;
            if (bus == null) return;
            string name = typeof(T).Name;

            subs.Add(bus.Subscribe<T>(_ => OnEventFired(name)));
        }

        private void OnEventFired(string eventName)
        {
            if (eventNodeByName == null) return;
            if (!eventNodeByName.TryGetValue(eventName, out var node)) return;
            if (node == null) return;

            // Realtime since startup is unaffected by Time.timeScale, so fire stamps stay
            // comparable while the game is paused or slowed.
            node.lastFireTime = Time.realtimeSinceStartupAsDouble;
            node.fireCount++;
        }
    }
}
