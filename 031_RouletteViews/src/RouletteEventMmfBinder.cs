/*
 * Plays Inspector-chosen MMF_Player feedbacks when roulette events arrive on a RouletteEventBus.
 * Bind stores the bus, turns the bindings array into a map from event key to players, and
 * subscribes only to event types that have at least one player. Each subscription calls Fire with
 * its key, and Fire plays every mapped player in array order through FeedbackGate. Subscription
 * handles are kept in subs and disposed on rebinding or destroy.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using Roulette.Adapters;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// RouletteEventBus の特定イベントを Inspector で指定した MMF_Player に bind する
    /// View 層 MonoBehaviour。演出担当が Inspector で「イベント 1 つ → MMF_Player 1 個」を
    /// 紐付けで編集できるようにする。
    ///
    /// Bind(bus) で bus を受け取り、Inspector に並んだエントリだけを subscribe する。
    /// </summary>
    public sealed class RouletteEventMmfBinder : MonoBehaviour
    {
        [Tooltip("event → MMF の対応表。同じ event に複数 binding 可 (重ね掛け)。\n演出担当が編集する領域: key と MMF_Player を対応付ける。")]
        [SerializeField] private Binding[] bindings;

        private RouletteEventBus bus;
        /// <summary>
        /// Built from bindings when a bus is bound. Entries added to bindings later have no effect
        /// until a different bus is bound, which rebuilds the map and resubscribes.
        /// </summary>
        private Dictionary<RouletteEventKey, List<MMF_Player>> map;
        private readonly List<IDisposable> subs = new(16);

        public void Bind(RouletteEventBus eventBus)
        {
            if (eventBus == null) return;
            // Returning early keeps the existing subscriptions, so binding the same bus twice does
            // not play feedbacks twice.
            if (bus == eventBus) return; // 同一 bus への再 bind は no-op

            // The old subscriptions are disposed before the bus is replaced; otherwise the
            // previous bus would keep firing this binder.
            UnsubscribeAll();
            bus = eventBus;
            RebuildMap();
            SubscribeAll();
        }

        private void OnDestroy() => UnsubscribeAll();

        private void RebuildMap()
        {
            map = new Dictionary<RouletteEventKey, List<MMF_Player>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            for (int i = 0; i < bindings.Length; i++)
            {
                var b = bindings[i];
                // Entries with no player are dropped, so a key whose entries are all empty gets no
                // map entry and no subscription.
                if (b.mmf == null) continue;
                if (!map.TryGetValue(b.eventKey, out var list))
                {
                    list = new List<MMF_Player>(2);
                    map[b.eventKey] = list;
                }
                // Several entries with the same key stack in Inspector order, and the same player
                // listed twice is played twice.
                list.Add(b.mmf);
            }
        }

        private void Fire(RouletteEventKey key)
        {
            if (map == null) RebuildMap();
            if (!map.TryGetValue(key, out var list)) return;
            for (int i = 0; i < list.Count; i++)
            {
                FeedbackGate.Play(list[i]);
            }
        }

        // Generic struct event subscription — typed handler 16 個を 1 行ずつ並べず、
        // RouletteEventKey enum で dispatch する形にして保守コストを下げる。
        private void SubscribeAll()
        {
            if (map == null) RebuildMap();
            if (map == null) return;

            // 各イベントを enum に map し、Subscribe<T> 経由で共通 Fire を呼ぶ
            Sub<RoundBegin>(RouletteEventKey.RoundBegin);
            Sub<RoundEnd>(RouletteEventKey.RoundEnd);
            Sub<BettingBegin>(RouletteEventKey.BettingBegin);
            Sub<BettingEnd>(RouletteEventKey.BettingEnd);
            Sub<SpinningBegin>(RouletteEventKey.SpinningBegin);
            Sub<SpinningEnd>(RouletteEventKey.SpinningEnd);
            Sub<BallSettlingBegin>(RouletteEventKey.BallSettlingBegin);
            Sub<BallSettlingEnd>(RouletteEventKey.BallSettlingEnd);
            Sub<BallDroppingBegin>(RouletteEventKey.BallDroppingBegin);
            Sub<BallDroppingEnd>(RouletteEventKey.BallDroppingEnd);
            Sub<BallLandedBegin>(RouletteEventKey.BallLandedBegin);
            Sub<BallLandedEnd>(RouletteEventKey.BallLandedEnd);
            Sub<PayoutBegin>(RouletteEventKey.PayoutBegin);
            Sub<PayoutEnd>(RouletteEventKey.PayoutEnd);
            Sub<IntermissionBegin>(RouletteEventKey.IntermissionBegin);
            Sub<IntermissionEnd>(RouletteEventKey.IntermissionEnd);
            Sub<WinningNumberRevealed>(RouletteEventKey.WinningNumberRevealed);
        }

        private void Sub<T>(RouletteEventKey key) where T : struct
        {
            // map に該当 key が無ければ subscribe 自体を省略 (空ハンドラを通さない)
            if (!map.ContainsKey(key)) return;
            // The handler ignores the event payload and forwards only the key; the returned handle
            // is kept for UnsubscribeAll.
            subs.Add(bus.Subscribe<T>(_ => Fire(key)));
        }

        private void UnsubscribeAll()
        {
            // The list is cleared after disposal so a later Bind starts from an empty list.
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        [Serializable]
        public struct Binding
        {
            [Tooltip("発火対象イベント (RouletteEventKey enum)。")]
            public RouletteEventKey eventKey;

            [Tooltip("発火時に再生する MMF_Player。null なら no-op。")]
            public MMF_Player mmf;
        }
    }
}
