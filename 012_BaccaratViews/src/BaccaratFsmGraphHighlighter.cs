/*
 * Mirrors the live presentation FSM onto a GameStateGraph asset for debugging. Update, throttled
 * by updateInterval, first wires event subscriptions once and then runs Sync. Sync marks outer and
 * inner state nodes active based on the FSM's current phase and inner name. Wiring uses reflection
 * to match EventNode names against public struct types in the Baccarat.Adapters namespace and
 * subscribes to each match. Each time a matched event fires, its node's time is stamped and its
 * count increased.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Baccarat.Adapters;
using Baccarat.Adapters.Fsm;
using Baccarat.Adapters.Fsm.Graph;
using Baccarat.Logic;
using Minigame.Shell.Fsm;
using UnityEngine;
using XNode;

namespace Baccarat.Views
{
    /// <summary>
    /// debug 表示専用 MonoBehaviour。
    /// <para>
    /// <see cref="GameStateGraph"/> (= BaccaratFsm.asset) を毎フレーム参照しつつ、
    /// 以下を runtime で書き換える:
    ///   - <see cref="OuterStateNode.isActive"/> / <see cref="InnerStateNode.isActive"/> (run time に
    ///     <see cref="BaccaratPresentationFsm.CurrentPhase"/> / innerName から算定)
    ///   - <see cref="EventNode.lastFireTime"/> / fireCount (<see cref="BaccaratEventBus"/> 購読で書き込み)
    /// </para>
    /// <para>
    /// graph や game が未設定の場合は何もしない。本クラスは状態の書き込みのみ行い、表示は graph 側に任せる。
    /// </para>
    /// </summary>
    public sealed class BaccaratFsmGraphHighlighter : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private GameStateGraph graph;

        /// <summary>
        /// This is compared against unscaled time, so setting timeScale to zero does not stop the
        /// updates.
        /// </summary>
        [Tooltip("ハイライト更新の頻度 (秒)。0 なら毎フレーム。")]
        [SerializeField] private float updateInterval;

        private float nextUpdateTime;
        /// <summary>
        /// Holds the handles from the reflected subscriptions, which OnDestroy disposes.
        /// </summary>
        private readonly List<IDisposable> subs = new List<IDisposable>(128);
        /// <summary>
        /// Built once during wiring. When two EventNodes share a name, the later one in graph.nodes
        /// wins, and only that node is updated.
        /// </summary>
        private Dictionary<string, EventNode> eventNodeByName;
        /// <summary>
        /// Becomes true only after a wiring pass actually runs. While game, bus or graph is
        /// missing, it stays false and wiring is retried on the next update.
        /// </summary>
        private bool eventsWired;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++)
                subs[i]?.Dispose();
            subs.Clear();
        }

        private void Update()
        {
            // With an interval of 0.5 and unscaledTime at 10.0, the next run is at 10.5, and
            // frames before then return here. An interval of 0 or below skips this check, so Sync
            // runs every frame.
            if (updateInterval > 0f && Time.unscaledTime < nextUpdateTime) return;
            nextUpdateTime = Time.unscaledTime + updateInterval;
            EnsureEventsWired();
            Sync();
        }

        private void Sync()
        {
            if (game == null || graph == null) return;
            var fsm = game.Fsm;
            if (fsm == null) return;

            var phase  = fsm.CurrentPhase;
            var inner  = fsm.CurrentInnerName ?? string.Empty;
            // Inner nodes store their parent as a string, so the phase enum is compared by its
            // name.
            string phaseName = phase.ToString();

            var nodes = graph.nodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                Node node = nodes[i];
                switch (node)
                {
                    case OuterStateNode outer:
                        // Only outer nodes whose phase equals the current phase become active.
                        // Inactive outer nodes have currentInner cleared.
                        bool active = outer.phase == phase;
                        outer.isActive      = active;
                        outer.currentInner  = active ? inner : string.Empty;
                        break;
                    case InnerStateNode  inn:
                        // An inner node is active only when both its parent phase name and its
                        // inner name match. The same inner name under another phase stays off.
                        inn.isActive = inn.parentOuter == phaseName && inn.innerName == inner;
                        break;
                }
            }
        }

        /// <summary>
        /// EventNode を最初の Sync 時刻で一度だけ EventBus に購読する。
        /// <para>
        /// EventNode.eventName (e.g. "RoundBegin"、"CardFlipBegin"...) を
        /// Reflection で同名の Baccarat.Adapters の struct 型に解決し、
        /// 該当型の <see cref="EventBus.Subscribe{TEvt}"/> に登録する。
        /// 発火時は <see cref="EventNode.lastFireTime"/> に <see cref="Time.realtimeSinceStartupAsDouble"/>
        /// を入れて <see cref="EventNode.fireCount"/> を増やす。
        /// </para>
        /// <para>
        /// マッピング失敗したイベント名は購読されず、購読件数のみログに出す。
        /// </para>
        /// </summary>
        private void EnsureEventsWired()
        {
            if (eventsWired) return;
            if (game == null) return;
            var bus = game.EventBus;
            if (bus == null) return;
            if (graph == null) return;

            // (1) EventNode で提示されている名前を全部集める。
            eventNodeByName = new Dictionary<string, EventNode>(128);
            var nodes = graph.nodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is EventNode en && !string.IsNullOrEmpty(en.eventName))
                    eventNodeByName[en.eventName] = en;
            }

            // (2) SubscribeOne<T> を Reflection で呼ぶ。
            //     型名 == EventNode.eventName なので、Assembly 内の型を全走査して該当 struct を探す。
            var asm = typeof(BaccaratEventBus).Assembly;
            // SubscribeOne is a private generic method, so it is looked up with NonPublic and
            // Instance flags and then closed over each matching type below.
            var method = GetType().GetMethod(nameof(SubscribeOne), BindingFlags.NonPublic | BindingFlags.Instance);
            int wired = 0;
            foreach (var t in asm.GetTypes())
            {
                // These filters keep only public, non-generic, non-enum structs in the
                // Baccarat.Adapters namespace whose simple name equals some EventNode name.
                if (!t.IsValueType || t.IsEnum || t.IsPrimitive) continue;
                if (!t.IsPublic) continue;
                if (t.Namespace != "Baccarat.Adapters") continue;
                if (t.IsGenericType) continue;
                if (!eventNodeByName.ContainsKey(t.Name)) continue;
                try
                {
                    // Invoke is passed null because SubscribeOne takes no arguments.
                    method.MakeGenericMethod(t).Invoke(this, null);
                    wired++;
                }
                catch { /* EventBus.Subscribe<> との signature mismatch */ }
            }

            Debug.Log($"[FsmGraphHighlighter] Wired {wired} event subscriptions (of {eventNodeByName.Count} EventNodes).");
            // This is set even when no types matched, so a partial or empty wiring is never
            // retried.
            eventsWired = true;
        }

        /// <summary>Reflection 経由の typed 購読用ジェネリック。<see cref="EnsureEventsWired"/>から呼び出す。</summary>
        private void SubscribeOne<T>() where T : struct
        {
            var bus = game?.EventBus;
            if (bus == null) return;
            // The simple type name is used as the dictionary key, the same name that was used to
            // select T.
            string eventName = typeof(T).Name;
            subs.Add(bus.Subscribe<T>(_ => OnEventFired(eventName)));
        }

        private void OnEventFired(string eventName)
        {
            if (eventNodeByName == null) return;
            // Names with no mapped node, or whose node is null, are ignored.
            if (!eventNodeByName.TryGetValue(eventName, out var node) || node == null) return;
            node.lastFireTime = Time.realtimeSinceStartupAsDouble;
            node.fireCount++;
        }
    }
}
