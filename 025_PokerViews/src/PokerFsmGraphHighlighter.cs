/*
 * Mirrors a presentation FSM onto an xNode graph asset by writing highlight fields straight onto
 * its nodes. Bind stores the FSM and the optional event bus, indexes the graph's EventNodes by
 * eventName, and subscribes a handler for each known event type. Update polls the FSM's phase and
 * inner state name, and only when either one changes does it rewrite isActive and currentInner on
 * the outer and inner state nodes. Bus events stamp lastFireTime and increment fireCount on the
 * matching EventNode, and RoundBegin zeroes every fireCount. OnDisable disposes the subscriptions
 * and clears the written fields.
 */
using System;
using System.Collections.Generic;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Adapters.Fsm;
using Poker.Adapters.Fsm.Graph;
using Poker.Logic;
using UnityEngine;
using XNode;

namespace Poker.Views
{
    /// <summary>
    /// State の強調 + 発火パルス対応。
    ///
    /// 操作:
    /// 1. Inspector の Graph に命名済 .asset を D&D
    /// 2. programmatic に Bind(fsm, bus) / Bind(fsm) を呼ぶ
    /// 3. Play し graph 上で現在 OuterState / CurrentInner が光ることを確認
    ///
    /// 発火パルスは EventBus を購読し、対応する EventNode の lastFireTime を更新する。
    /// OuterState / Inner state ノードは isActive / currentInner を per-frame polling で更新する。
    /// </summary>
    public sealed class PokerFsmGraphHighlighter : MonoBehaviour
    {
        /// <summary>
        /// Nodes are changed in place, so the highlight fields are written onto whichever graph
        /// instance is assigned here.
        /// </summary>
        [Tooltip("ハイライト対象の FSM グラフ asset。Editor で D&D してアサインする。")]
        [SerializeField] private GameStateGraph graph;

        [Tooltip("有効化チェック。false なら graph は更新しない (graph 編集中の事故防止)。")]
        [SerializeField] private bool enableHighlight = true;

        /// <summary>
        /// Time accumulates in unscaled seconds, so with 0.1 at about 60 fps (roughly 0.0167 s per
        /// frame) a poll runs about every sixth frame.
        /// </summary>
        [Tooltip("ポーリング間隔 (秒)。0 なら毎フレーム。重い場合は 0.1 程度に上げて良い。")]
        [SerializeField] private float pollIntervalSec;

        /// <summary>
        /// While this is null, Update returns early and no state highlight is written.
        /// </summary>
        private PokerPresentationFsm fsm;
        private PokerEventBus bus;

        /// <summary>
        /// lastPhase and lastInner cache the last applied state so the graph is only rewritten when
        /// the FSM actually moves.
        /// </summary>
        private RoundPhase lastPhase;
        private string lastInner = "";
        /// <summary>
        /// While false, the next poll applies the highlight even if the phase equals lastPhase's
        /// default value.
        /// </summary>
        private bool initialized;
        private float pollTimer;

        /// <summary>
        /// Holds the disposables returned by each bus Subscribe call, so OnDisable can release
        /// them.
        /// </summary>
        private readonly List<IDisposable> subscriptions = new List<IDisposable>(32);
        /// <summary>
        /// Keyed by EventNode.eventName. If two nodes share a name, the one found later in
        /// graph.nodes wins.
        /// </summary>
        private readonly Dictionary<string, EventNode> eventNodesByName
            = new Dictionary<string, EventNode>(32);

        // 直近の発火パルス時刻と、graph 上の EventNode が持つ pulseDurationSec の最大値
        private double anyEventLastFireTime = -1d;
        /// <summary>
        /// This is the floor for the largest pulse duration. RebuildEventNodeIndex resets it to
        /// this value and only raises it.
        /// </summary>
        private float maxPulseDurationSec = 0.6f;

        /// <summary>
        /// The index is rebuilt before subscribing, so that pulses delivered after this call find
        /// their nodes. Clearing initialized forces the next Update to reapply the highlight for
        /// the new FSM.
        /// </summary>
        public void Bind(PokerPresentationFsm fsm, PokerEventBus bus)
        {
            this.fsm = fsm;
            this.bus = bus;
            initialized = false;
            RebuildEventNodeIndex();
            SubscribeAllKnownEnds();
        }

        // 後方互換 (bus なしで FSM のみ購読する形でも動く)
        public void Bind(PokerPresentationFsm fsm) => Bind(fsm, null);

        private void Update()
        {
            // When highlighting is turned off or nothing is bound, polling is skipped entirely and
            // the nodes keep their last written values.
            if (!enableHighlight || fsm == null || graph == null) return;

            if (pollIntervalSec > 0f)
            {
                // Unscaled delta keeps polling running while Time.timeScale is 0.
                pollTimer += Time.unscaledDeltaTime;
                if (pollTimer < pollIntervalSec) return;
                // The timer restarts from zero, so any time beyond the interval is dropped rather
                // than carried over.
                pollTimer = 0f;
            }

            var currentPhase = fsm.CurrentPhase;
            // A null inner name becomes "", so the comparison with lastInner and the value written
            // to currentInner stay consistent.
            var currentInner = fsm.CurrentInnerName ?? "";

            var stateChanged = !initialized
                || currentPhase != lastPhase
                || currentInner != lastInner;

            if (stateChanged)
            {
                // The highlight is applied before the cache is updated, so the cache always
                // describes what the graph currently shows.
                ApplyStateHighlight(currentPhase, currentInner);
                lastPhase = currentPhase;
                lastInner = currentInner;
                initialized = true;
            }
        }

        private void OnDisable()
        {
            // Clearing the list after disposing means a later Bind starts from an empty set of
            // subscriptions.
            for (var i = 0; i < subscriptions.Count; i++) subscriptions[i]?.Dispose();
            subscriptions.Clear();
            // Forces a full reapply the first time Update runs after the component is re-enabled.
            initialized = false;

            // graph 上のハイライトを解除
            if (graph == null) return;
            // Resets the same fields that ApplyStateHighlight and PulseEvent write, so the asset
            // is left unhighlighted.
            foreach (var node in graph.nodes)
            {
                switch (node)
                {
                    case OuterStateNode o:
                        o.isActive = false;
                        o.currentInner = "";
                        break;
                    case InnerStateNode i:
                        i.isActive = false;
                        break;
                    case EventNode e:
                        e.lastFireTime = 0;
                        break;
                }
            }
        }

        private void ApplyStateHighlight(RoundPhase activePhase, string activeInner)
        {
            // Inner nodes name their parent by string, so the enum name is compared against
            // parentOuter. For example, a phase whose enum name is Deal matches inner nodes whose
            // parentOuter is "Deal".
            var activeOuterName = activePhase.ToString();
            foreach (var node in graph.nodes)
            {
                switch (node)
                {
                    case OuterStateNode outer:
                        var isActiveOuter = outer.phase == activePhase;
                        outer.isActive = isActiveOuter;
                        // Only the active outer node carries the inner name. Every other outer
                        // node is cleared to "".
                        outer.currentInner = isActiveOuter ? activeInner : "";
                        break;
                    case InnerStateNode inner:
                        // An inner node lights only when both its parent and its own name match,
                        // so equal inner names under different outer states do not both light.
                        inner.isActive = inner.parentOuter == activeOuterName && inner.innerName == activeInner;
                        break;
                }
            }
        }

        /// EventNode.eventName -> EventNode の辞書を O(1) ルックアップ用に構築。Bind 時に呼ぶ。
        private void RebuildEventNodeIndex()
        {
            eventNodesByName.Clear();
            maxPulseDurationSec = 0.6f;
            // With no graph, the index stays empty and every PulseEvent call finds nothing.
            if (graph == null) return;
            // 発火パルスの fade 判定用に pulseDurationSec の最大値を記録しておく
            foreach (var node in graph.nodes)
            {
                // Nodes with a null or empty eventName are left out and can never pulse.
                if (node is EventNode e && !string.IsNullOrEmpty(e.eventName))
                {
                    eventNodesByName[e.eventName] = e;
                    if (e.pulseDurationSec > maxPulseDurationSec) maxPulseDurationSec = e.pulseDurationSec;
                }
            }
        }

        /// <summary>
        /// Real time as a double is independent of timeScale and keeps precision in long sessions.
        /// </summary>
        private double TimeNow() => Time.realtimeSinceStartupAsDouble;

        private void PulseEvent(string eventName)
        {
            // Event names that have no node in the graph are silently ignored.
            if (eventNodesByName.TryGetValue(eventName, out var node))
            {
                node.lastFireTime = TimeNow();
                node.fireCount++;
                // Records the most recent pulse across all nodes. It is written here only.
                anyEventLastFireTime = node.lastFireTime;
            }
        }

        /// <summary>新しいラウンド開始で fireCount をリセットする (累計を ラウンドごと に区切る)。</summary>
        private void ResetAllFireCounts()
        {
            if (graph == null) return;
            foreach (var node in graph.nodes)
            {
                // Only EventNodes have their count reset. Their lastFireTime is left as it was.
                if (node is EventNode e) e.fireCount = 0;
            }
        }

        private void SubscribeAllKnownEnds()
        {
            // Without a bus, no pulses or fireCount resets happen, and only the polled state
            // highlight works.
            if (bus == null) return;

            // ラウンドを跨いで fireCount を 0 リセット (1 ラウンドごとの累計として扱う)
            subscriptions.Add(bus.Subscribe<RoundBegin>(_ => ResetAllFireCounts()));

            // Each nameof string must match an EventNode's eventName exactly, otherwise PulseEvent
            // finds no node and the event produces no pulse.
            subscriptions.Add(bus.Subscribe<AnteCollectBegin>(_ => PulseEvent(nameof(AnteCollectBegin))));
            subscriptions.Add(bus.Subscribe<AnteCollectEnd>(_ => PulseEvent(nameof(AnteCollectEnd))));
            subscriptions.Add(bus.Subscribe<StartIntroBegin>(_ => PulseEvent(nameof(StartIntroBegin))));
            subscriptions.Add(bus.Subscribe<StartIntroEnd>(_ => PulseEvent(nameof(StartIntroEnd))));
            subscriptions.Add(bus.Subscribe<PreDealDelayBegin>(_ => PulseEvent(nameof(PreDealDelayBegin))));
            subscriptions.Add(bus.Subscribe<PreDealDelayEnd>(_ => PulseEvent(nameof(PreDealDelayEnd))));
            subscriptions.Add(bus.Subscribe<DealBegin>(_ => PulseEvent(nameof(DealBegin))));
            subscriptions.Add(bus.Subscribe<DealEnd>(_ => PulseEvent(nameof(DealEnd))));
            subscriptions.Add(bus.Subscribe<PostDealDelayBegin>(_ => PulseEvent(nameof(PostDealDelayBegin))));
            subscriptions.Add(bus.Subscribe<PostDealDelayEnd>(_ => PulseEvent(nameof(PostDealDelayEnd))));
            subscriptions.Add(bus.Subscribe<CardSelectIntroBegin>(_ => PulseEvent(nameof(CardSelectIntroBegin))));
            subscriptions.Add(bus.Subscribe<CardSelectIntroEnd>(_ => PulseEvent(nameof(CardSelectIntroEnd))));
            subscriptions.Add(bus.Subscribe<DrawButtonRevealBegin>(_ => PulseEvent(nameof(DrawButtonRevealBegin))));
            subscriptions.Add(bus.Subscribe<DrawButtonRevealEnd>(_ => PulseEvent(nameof(DrawButtonRevealEnd))));
            subscriptions.Add(bus.Subscribe<DrawSelectBegin>(_ => PulseEvent(nameof(DrawSelectBegin))));
            subscriptions.Add(bus.Subscribe<DrawSelectEnd>(_ => PulseEvent(nameof(DrawSelectEnd))));
            subscriptions.Add(bus.Subscribe<DrawDiscardBegin>(_ => PulseEvent(nameof(DrawDiscardBegin))));
            subscriptions.Add(bus.Subscribe<DrawDiscardEnd>(_ => PulseEvent(nameof(DrawDiscardEnd))));
            subscriptions.Add(bus.Subscribe<DrawReplaceBegin>(_ => PulseEvent(nameof(DrawReplaceBegin))));
            subscriptions.Add(bus.Subscribe<DrawReplaceEnd>(_ => PulseEvent(nameof(DrawReplaceEnd))));
            subscriptions.Add(bus.Subscribe<BetTimeIntroBegin>(_ => PulseEvent(nameof(BetTimeIntroBegin))));
            subscriptions.Add(bus.Subscribe<BetTimeIntroEnd>(_ => PulseEvent(nameof(BetTimeIntroEnd))));
            subscriptions.Add(bus.Subscribe<BetButtonRevealBegin>(_ => PulseEvent(nameof(BetButtonRevealBegin))));
            subscriptions.Add(bus.Subscribe<BetButtonRevealEnd>(_ => PulseEvent(nameof(BetButtonRevealEnd))));
            subscriptions.Add(bus.Subscribe<ChipPlaceAnimBegin>(_ => PulseEvent(nameof(ChipPlaceAnimBegin))));
            subscriptions.Add(bus.Subscribe<ChipPlaceAnimEnd>(_ => PulseEvent(nameof(ChipPlaceAnimEnd))));
            subscriptions.Add(bus.Subscribe<BetPlaceBegin>(_ => PulseEvent(nameof(BetPlaceBegin))));
            subscriptions.Add(bus.Subscribe<BetPlaceEnd>(_ => PulseEvent(nameof(BetPlaceEnd))));
            subscriptions.Add(bus.Subscribe<BetTurnBegin>(_ => PulseEvent(nameof(BetTurnBegin))));
            subscriptions.Add(bus.Subscribe<BetTurnEnd>(_ => PulseEvent(nameof(BetTurnEnd))));
            subscriptions.Add(bus.Subscribe<TurnBegin>(_ => PulseEvent(nameof(TurnBegin))));
            subscriptions.Add(bus.Subscribe<TurnEnd>(_ => PulseEvent(nameof(TurnEnd))));
            subscriptions.Add(bus.Subscribe<DuelBadgeBegin>(_ => PulseEvent(nameof(DuelBadgeBegin))));
            subscriptions.Add(bus.Subscribe<DuelBadgeEnd>(_ => PulseEvent(nameof(DuelBadgeEnd))));
            subscriptions.Add(bus.Subscribe<RevealBegin>(_ => PulseEvent(nameof(RevealBegin))));
            subscriptions.Add(bus.Subscribe<RevealEnd>(_ => PulseEvent(nameof(RevealEnd))));
            subscriptions.Add(bus.Subscribe<ShowdownBegin>(_ => PulseEvent(nameof(ShowdownBegin))));
            subscriptions.Add(bus.Subscribe<ShowdownEnd>(_ => PulseEvent(nameof(ShowdownEnd))));
            subscriptions.Add(bus.Subscribe<PreHandRankDelayBegin>(_ => PulseEvent(nameof(PreHandRankDelayBegin))));
            subscriptions.Add(bus.Subscribe<PreHandRankDelayEnd>(_ => PulseEvent(nameof(PreHandRankDelayEnd))));
            subscriptions.Add(bus.Subscribe<HandRankRevealBegin>(_ => PulseEvent(nameof(HandRankRevealBegin))));
            subscriptions.Add(bus.Subscribe<HandRankRevealEnd>(_ => PulseEvent(nameof(HandRankRevealEnd))));
            subscriptions.Add(bus.Subscribe<PreWinLoseDelayBegin>(_ => PulseEvent(nameof(PreWinLoseDelayBegin))));
            subscriptions.Add(bus.Subscribe<PreWinLoseDelayEnd>(_ => PulseEvent(nameof(PreWinLoseDelayEnd))));
            subscriptions.Add(bus.Subscribe<WinLoseRevealBegin>(_ => PulseEvent(nameof(WinLoseRevealBegin))));
            subscriptions.Add(bus.Subscribe<WinLoseRevealEnd>(_ => PulseEvent(nameof(WinLoseRevealEnd))));
            subscriptions.Add(bus.Subscribe<PreChipMoveDelayBegin>(_ => PulseEvent(nameof(PreChipMoveDelayBegin))));
            subscriptions.Add(bus.Subscribe<PreChipMoveDelayEnd>(_ => PulseEvent(nameof(PreChipMoveDelayEnd))));
            subscriptions.Add(bus.Subscribe<PotDistributeBegin>(_ => PulseEvent(nameof(PotDistributeBegin))));
            subscriptions.Add(bus.Subscribe<PotDistributeEnd>(_ => PulseEvent(nameof(PotDistributeEnd))));
            subscriptions.Add(bus.Subscribe<ChipsToWinnerBegin>(_ => PulseEvent(nameof(ChipsToWinnerBegin))));
            subscriptions.Add(bus.Subscribe<ChipsToWinnerEnd>(_ => PulseEvent(nameof(ChipsToWinnerEnd))));
            subscriptions.Add(bus.Subscribe<BustOutBegin>(_ => PulseEvent(nameof(BustOutBegin))));
            subscriptions.Add(bus.Subscribe<BustOutEnd>(_ => PulseEvent(nameof(BustOutEnd))));
        }
    }
}
