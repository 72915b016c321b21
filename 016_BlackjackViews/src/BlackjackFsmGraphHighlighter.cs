using System;
using System.Collections.Generic;
using Blackjack.Adapters;
using Blackjack.Adapters.Fsm;
using Blackjack.Adapters.Fsm.Graph;
using Blackjack.Logic;
using UnityEngine;
using XNode;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace Blackjack.Views
{
    /// <summary>
    /// play 中に FSM の状態を XNode グラフへ反映してハイライトさせるコンポーネント。
    ///
    /// 動作:
    /// - フレーム update で BlackjackPresentationFsm.CurrentPhase / 現 Outer/Inner 名 を検査し、対応する
    ///   OuterStateNode / InnerStateNode の isActive を切替える。
    /// - SubscribeAllKnownEvents で既知のイベントを購読し、対応する EventNode.lastFireTime / fireCount を更新。
    ///
    /// 有効化トグル (enableHighlight) は Inspector 可変なので、graph 編集中に false にしておけば
    /// graph を書き換えない。
    /// </summary>
    public sealed class BlackjackFsmGraphHighlighter : MonoBehaviour
    {
        [Tooltip("ハイライト対象の FSM グラフ asset。Editor で D&D してアサインする。")]
        [SerializeField] private GameStateGraph graph;

        [Tooltip("有効化チェック。false なら graph は更新しない (graph 編集中の事故防止)。")]
        [SerializeField] private bool enableHighlight = true;

        [Tooltip("ポーリング間隔 (秒)。0 なら毎フレーム。重い場合は 0.1 程度に上げて良い。")]
        [SerializeField] private float pollIntervalSec;

        private BlackjackPresentationFsm fsm;
        private BlackjackEventBus bus;

        private RoundPhase lastPhase;
        private string lastOuterName = "";
        private string lastInner = "";
        private bool initialized;
        private float pollTimer;

        private readonly List<IDisposable> subscriptions = new List<IDisposable>(48);
        private readonly Dictionary<string, EventNode> eventNodesByName = new Dictionary<string, EventNode>(48);

        private double anyEventLastFireTime = -1;
        private float maxPulseDurationSec = 0.6f;

        public void Bind(BlackjackPresentationFsm fsm, BlackjackEventBus bus)
        {
            this.fsm = fsm;
            this.bus = bus;
            initialized = false;
            RebuildEventNodeIndex();
            SubscribeAllKnownEvents();
        }

        private void Update()
        {
            if (!enableHighlight || fsm == null || graph == null) return;

            if (pollIntervalSec > 0f)
            {
                pollTimer += Time.unscaledDeltaTime;
                if (pollTimer < pollIntervalSec) return;
                pollTimer = 0f;
            }

            RoundPhase phase = fsm.CurrentPhase;
            string outerName = fsm.CurrentOuterName ?? "";
            string innerName = fsm.CurrentInnerName ?? "";

            bool stateChanged = !initialized || phase != lastPhase || outerName != lastOuterName || innerName != lastInner;
            if (stateChanged)
            {
                ApplyStateHighlight(phase, outerName, innerName);
                lastPhase = phase;
                lastOuterName = outerName;
                lastInner = innerName;
                initialized = true;
            }

            bool eventPulseActive = anyEventLastFireTime > 0 && (TimeNow() - anyEventLastFireTime) < maxPulseDurationSec;
            if (stateChanged || eventPulseActive)
            {
#if UNITY_EDITOR
                graph.NotifyGraphChanged();
#endif
            }
        }

        private void OnDisable()
        {
            foreach (IDisposable d in subscriptions)
                d?.Dispose();
            subscriptions.Clear();

            if (graph == null) return;
            foreach (Node node in graph.nodes)
            {
                switch (node)
                {
                    case OuterStateNode os:
                        os.isActive = false;
                        os.currentInner = "";
                        break;
                    case InnerStateNode inner:
                        inner.isActive = false;
                        break;
                    case EventNode ev:
                        ev.lastFireTime = 0; // 発火履歴リセット
                        break;
                }
            }
        }

        private void ApplyStateHighlight(RoundPhase activePhase, string activeOuterName, string activeInner)
        {
            foreach (Node node in graph.nodes)
            {
                switch (node)
                {
                    case OuterStateNode os:
                    {
                        bool match = os.phase == activePhase;
                        os.isActive = match;
                        os.currentInner = match ? activeInner : "";
                        break;
                    }
                    case InnerStateNode inner:
                    {
                        bool match = inner.parentOuter == activeOuterName && inner.innerName == activeInner;
                        inner.isActive = match;
                        break;
                    }
                }
            }
        }

        private void RebuildEventNodeIndex()
        {
            eventNodesByName.Clear();
            maxPulseDurationSec = 0.6f;
            if (graph == null) return;
            foreach (Node node in graph.nodes)
            {
                if (!(node is EventNode ev) || string.IsNullOrEmpty(ev.eventName)) continue;
                eventNodesByName[ev.eventName] = ev;
                if (ev.pulseDurationSec > maxPulseDurationSec)
                    maxPulseDurationSec = ev.pulseDurationSec;
            }
        }

        private double TimeNow() => UnityEngine.Time.realtimeSinceStartupAsDouble;

        private void PulseEvent(string eventName)
        {
            if (eventNodesByName.TryGetValue(eventName, out EventNode node))
            {
                node.lastFireTime = TimeNow();
                node.fireCount++;
                anyEventLastFireTime = node.lastFireTime;
            }
        }

        private void ResetAllFireCounts()
        {
            if (graph == null) return;
            foreach (Node node in graph.nodes)
                if (node is EventNode ev)
                    ev.fireCount = 0;
        }

        private void SubscribeAllKnownEvents()
        {
            if (bus == null) return;

            subscriptions.Add(bus.Subscribe<RoundBegin>(_ => ResetAllFireCounts()));

            subscriptions.Add(bus.Subscribe<BetButtonsRevealBegin>(_ => PulseEvent(nameof(BetButtonsRevealBegin))));
            subscriptions.Add(bus.Subscribe<BetButtonsRevealEnd>(_ => PulseEvent(nameof(BetButtonsRevealEnd))));
            subscriptions.Add(bus.Subscribe<BetChipAddBegin>(_ => PulseEvent(nameof(BetChipAddBegin))));
            subscriptions.Add(bus.Subscribe<BetChipAddEnd>(_ => PulseEvent(nameof(BetChipAddEnd))));
            subscriptions.Add(bus.Subscribe<BetLockBegin>(_ => PulseEvent(nameof(BetLockBegin))));
            subscriptions.Add(bus.Subscribe<BetLockEnd>(_ => PulseEvent(nameof(BetLockEnd))));
            subscriptions.Add(bus.Subscribe<RoundStartIntroBegin>(_ => PulseEvent(nameof(RoundStartIntroBegin))));
            subscriptions.Add(bus.Subscribe<RoundStartIntroEnd>(_ => PulseEvent(nameof(RoundStartIntroEnd))));

            subscriptions.Add(bus.Subscribe<InitialDealBegin>(_ => PulseEvent(nameof(InitialDealBegin))));
            subscriptions.Add(bus.Subscribe<InitialDealEnd>(_ => PulseEvent(nameof(InitialDealEnd))));

            subscriptions.Add(bus.Subscribe<InsurancePromptBegin>(_ => PulseEvent(nameof(InsurancePromptBegin))));
            subscriptions.Add(bus.Subscribe<InsurancePromptEnd>(_ => PulseEvent(nameof(InsurancePromptEnd))));

            subscriptions.Add(bus.Subscribe<SplitPromptBegin>(_ => PulseEvent(nameof(SplitPromptBegin))));
            subscriptions.Add(bus.Subscribe<SplitPromptEnd>(_ => PulseEvent(nameof(SplitPromptEnd))));
            subscriptions.Add(bus.Subscribe<SplitDealBegin>(_ => PulseEvent(nameof(SplitDealBegin))));
            subscriptions.Add(bus.Subscribe<SplitDealEnd>(_ => PulseEvent(nameof(SplitDealEnd))));

            subscriptions.Add(bus.Subscribe<ActionButtonsRevealBegin>(_ => PulseEvent(nameof(ActionButtonsRevealBegin))));
            subscriptions.Add(bus.Subscribe<ActionButtonsRevealEnd>(_ => PulseEvent(nameof(ActionButtonsRevealEnd))));

            subscriptions.Add(bus.Subscribe<CardRevealBegin>(_ => PulseEvent(nameof(CardRevealBegin))));
            subscriptions.Add(bus.Subscribe<CardRevealEnd>(_ => PulseEvent(nameof(CardRevealEnd))));

            subscriptions.Add(bus.Subscribe<PlayerBadgeBegin>(_ => PulseEvent(nameof(PlayerBadgeBegin))));
            subscriptions.Add(bus.Subscribe<PlayerBadgeEnd>(_ => PulseEvent(nameof(PlayerBadgeEnd))));
            subscriptions.Add(bus.Subscribe<HandAdvanceBegin>(_ => PulseEvent(nameof(HandAdvanceBegin))));
            subscriptions.Add(bus.Subscribe<HandAdvanceEnd>(_ => PulseEvent(nameof(HandAdvanceEnd))));
            subscriptions.Add(bus.Subscribe<WaitOthersBegin>(_ => PulseEvent(nameof(WaitOthersBegin))));
            subscriptions.Add(bus.Subscribe<NaturalBJBadgeBegin>(_ => PulseEvent(nameof(NaturalBJBadgeBegin))));
            subscriptions.Add(bus.Subscribe<NaturalBJBadgeEnd>(_ => PulseEvent(nameof(NaturalBJBadgeEnd))));

            subscriptions.Add(bus.Subscribe<HoleRevealBegin>(_ => PulseEvent(nameof(HoleRevealBegin))));
            subscriptions.Add(bus.Subscribe<HoleRevealEnd>(_ => PulseEvent(nameof(HoleRevealEnd))));
            subscriptions.Add(bus.Subscribe<DealerDrawBegin>(_ => PulseEvent(nameof(DealerDrawBegin))));
            subscriptions.Add(bus.Subscribe<DealerDrawEnd>(_ => PulseEvent(nameof(DealerDrawEnd))));
            subscriptions.Add(bus.Subscribe<DealerBadgeBegin>(_ => PulseEvent(nameof(DealerBadgeBegin))));
            subscriptions.Add(bus.Subscribe<DealerBadgeEnd>(_ => PulseEvent(nameof(DealerBadgeEnd))));

            subscriptions.Add(bus.Subscribe<ResolveDisplayBegin>(_ => PulseEvent(nameof(ResolveDisplayBegin))));
            subscriptions.Add(bus.Subscribe<ResolveDisplayEnd>(_ => PulseEvent(nameof(ResolveDisplayEnd))));

            subscriptions.Add(bus.Subscribe<ChipAnimationBegin>(_ => PulseEvent(nameof(ChipAnimationBegin))));
            subscriptions.Add(bus.Subscribe<ChipAnimationEnd>(_ => PulseEvent(nameof(ChipAnimationEnd))));

            subscriptions.Add(bus.Subscribe<CardSweepBegin>(_ => PulseEvent(nameof(CardSweepBegin))));
            subscriptions.Add(bus.Subscribe<CardSweepEnd>(_ => PulseEvent(nameof(CardSweepEnd))));
        }
    }
}
