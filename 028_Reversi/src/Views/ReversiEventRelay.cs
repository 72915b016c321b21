/*
 * Turns Inspector-configured pairs of event key and UnityEvent into bus subscriptions. Bind groups
 * the responses by key and subscribes once per key that has at least one response, so each
 * published event invokes every response for its key in array order. Event payloads are discarded;
 * only the fact that the event happened is passed on. Binding to a different bus disposes the old
 * subscriptions first, and OnDestroy disposes everything.
 */
using System;
using System.Collections.Generic;
using Reversi.Adapters.Fsm;
using UnityEngine;
using UnityEngine.Events;

namespace Reversi.Views
{
    /// <summary>
    /// PresentationEvent (EventBus) を Inspector から触れる UnityEvent にブリッジする。
    /// 各 Event 名に対して複数の UnityEvent ハンドラを登録できる。
    /// </summary>
    public sealed class ReversiEventRelay : MonoBehaviour
    {
        /// <summary>1 件の binding = 1 個の event key + その key に登録された response。</summary>
        [Serializable]
        public sealed class Binding
        {
            [Tooltip("Event key that should invoke this response.")]
            public ReversiEventKey eventKey;

            [Tooltip("Inspector-wired response. Hook MMFGate.TriggerPlay or any other action here.")]
            public UnityEvent response = new UnityEvent();
        }

        /// <summary>
        /// Several entries may share a key; all of their responses fire for that key.
        /// </summary>
        [SerializeField] private Binding[] bindings;

        private readonly List<IDisposable> subs = new List<IDisposable>(32);
        private ReversiEventBus bus;
        /// <summary>
        /// Stays null until Bind or Fire builds it.
        /// </summary>
        private Dictionary<ReversiEventKey, List<UnityEvent>> map;

        /// <summary>Relay を EventBus に接続する。</summary>
        public void Bind(ReversiEventBus eventBus)
        {
            if (eventBus == null) return;
            // Rebinding to the same bus does nothing, so edits to bindings made after the first
            // Bind are not picked up until a different bus is bound.
            if (ReferenceEquals(bus, eventBus)) return;
            // Old subscriptions are removed before the map is rebuilt and new ones are added, so
            // no handler from the previous bus survives.
            UnsubscribeAll();
            bus = eventBus;
            RebuildMap();
            SubscribeAll();
        }

        private void OnDestroy() => UnsubscribeAll();

        private void RebuildMap()
        {
            // The capacity follows the array length; a null array gives an empty map.
            map = new Dictionary<ReversiEventKey, List<UnityEvent>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            for (int i = 0; i < bindings.Length; i++)
            {
                var b = bindings[i];
                // Null entries and entries without a response are skipped.
                if (b?.response == null) continue;
                // Responses are appended in array order. For example, [TurnBegin→A, RoundEnd→B,
                // TurnBegin→C] maps TurnBegin to [A, C].
                if (!map.TryGetValue(b.eventKey, out var list))
                {
                    list = new List<UnityEvent>(2);
                    map[b.eventKey] = list;
                }

                list.Add(b.response);
            }
        }

        private void Fire(ReversiEventKey key)
        {
            // Covers a Fire that happens before the map exists by building it on demand.
            if (map == null) RebuildMap();
            // Keys with no responses do nothing.
            if (!map.TryGetValue(key, out var list)) return;
            for (int i = 0; i < list.Count; i++)
            {
                list[i]?.Invoke();
            }
        }

        private void SubscribeAll()
        {
            if (map == null) RebuildMap();
            if (map == null) return;

            // Bind: key ごとにペイロード型に合わせて subscribe を組む。
            Sub<RoundBegin>(ReversiEventKey.RoundBegin);
            Sub<RoundEnd>(ReversiEventKey.RoundEnd);
            Sub<PhaseEnter>(ReversiEventKey.PhaseEnter);
            Sub<PhaseExit>(ReversiEventKey.PhaseExit);
            Sub<MatchingDisplayBegin>(ReversiEventKey.MatchingDisplayBegin);
            Sub<MatchingDisplayEnd>(ReversiEventKey.MatchingDisplayEnd);
            Sub<StartBadgeBegin>(ReversiEventKey.StartBadgeBegin);
            Sub<StartBadgeEnd>(ReversiEventKey.StartBadgeEnd);
            Sub<BoardCleanupBegin>(ReversiEventKey.BoardCleanupBegin);
            Sub<BoardCleanupEnd>(ReversiEventKey.BoardCleanupEnd);
            Sub<BoardIntroBegin>(ReversiEventKey.BoardIntroBegin);
            Sub<BoardIntroEnd>(ReversiEventKey.BoardIntroEnd);
            Sub<InitialDiscPlaceBegin>(ReversiEventKey.InitialDiscPlaceBegin);
            Sub<InitialDiscPlaceEnd>(ReversiEventKey.InitialDiscPlaceEnd);
            Sub<ColorAnnounceBegin>(ReversiEventKey.ColorAnnounceBegin);
            Sub<ColorAnnounceEnd>(ReversiEventKey.ColorAnnounceEnd);
            Sub<DiscPlaceBegin>(ReversiEventKey.DiscPlaceBegin);
            Sub<DiscPlaceEnd>(ReversiEventKey.DiscPlaceEnd);
            Sub<TurnBegin>(ReversiEventKey.TurnBegin);
            Sub<TurnEnd>(ReversiEventKey.TurnEnd);
            Sub<TurnIntroBegin>(ReversiEventKey.TurnIntroBegin);
            Sub<TurnIntroEnd>(ReversiEventKey.TurnIntroEnd);
            Sub<InputAcceptBegin>(ReversiEventKey.InputAcceptBegin);
            Sub<InputAcceptEnd>(ReversiEventKey.InputAcceptEnd);
            Sub<FlipChainBegin>(ReversiEventKey.FlipChainBegin);
            Sub<FlipChainEnd>(ReversiEventKey.FlipChainEnd);
            Sub<DiscFlipBegin>(ReversiEventKey.DiscFlipBegin);
            Sub<DiscFlipEnd>(ReversiEventKey.DiscFlipEnd);
            Sub<PassBadgeBegin>(ReversiEventKey.PassBadgeBegin);
            Sub<PassBadgeEnd>(ReversiEventKey.PassBadgeEnd);
            Sub<ShowdownBegin>(ReversiEventKey.ShowdownBegin);
            Sub<ShowdownEnd>(ReversiEventKey.ShowdownEnd);
            Sub<CountRevealBegin>(ReversiEventKey.CountRevealBegin);
            Sub<CountRevealEnd>(ReversiEventKey.CountRevealEnd);
            Sub<WinnerBadgeBegin>(ReversiEventKey.WinnerBadgeBegin);
            Sub<WinnerBadgeEnd>(ReversiEventKey.WinnerBadgeEnd);
            Sub<ScoreBoardBegin>(ReversiEventKey.ScoreBoardBegin);
            Sub<ScoreBoardEnd>(ReversiEventKey.ScoreBoardEnd);
            Sub<OpponentSwapBegin>(ReversiEventKey.OpponentSwapBegin);
            Sub<OpponentSwapEnd>(ReversiEventKey.OpponentSwapEnd);
            Sub<ContinueChoiceBegin>(ReversiEventKey.ContinueChoiceBegin);
            Sub<ContinueChoiceEnd>(ReversiEventKey.ContinueChoiceEnd);
            Sub<ReconnectBegin>(ReversiEventKey.ReconnectBegin);
            Sub<ReconnectEnd>(ReversiEventKey.ReconnectEnd);

            // These keys are single events with no Begin/End pair.
            Sub<MoveApplied>(ReversiEventKey.MoveApplied);
            Sub<TurnTimerArmed>(ReversiEventKey.TurnTimerArmed);
            Sub<TurnTimedOut>(ReversiEventKey.TurnTimedOut);
            Sub<OpponentJoined>(ReversiEventKey.OpponentJoined);
            Sub<ReconnectSucceeded>(ReversiEventKey.ReconnectSucceeded);
            Sub<ReconnectFailed>(ReversiEventKey.ReconnectFailed);
        }

        private void Sub<T>(ReversiEventKey key) where T : struct
        {
            // map に登録が無ければ Subscribe しない (リスナー空でも subscriptions だけ増えるのを避ける)
            if (!map.ContainsKey(key)) return;
            // The lambda captures the key and ignores the payload. Each disposable is kept so
            // UnsubscribeAll can release it.
            subs.Add(bus.Subscribe<T>(_ => Fire(key)));
        }

        private void UnsubscribeAll()
        {
            for (int i = 0; i < subs.Count; i++)
            {
                // Null entries are tolerated.
                subs[i]?.Dispose();
            }

            // The list is cleared so a later Bind or OnDestroy does not dispose the same
            // subscriptions twice.
            subs.Clear();
        }
    }
}
