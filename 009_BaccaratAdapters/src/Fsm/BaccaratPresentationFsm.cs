using Baccarat.Logic;
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Punto Banco Baccarat の演出 FSM。<see cref="PresentationFsmBase{TSelf,TOuterState,TPhase}"/> の
    /// Baccarat 固有 subclass として Outer 遷移規則と EventBus 購読を実装する。pure C# class。
    /// MonoBehaviour ではなく、<see cref="BaccaratFsmDriver"/> から new で起動する (StartFsm はコンストラクタ内で呼ぶ)。
    /// </summary>
    public sealed class BaccaratPresentationFsm : PresentationFsmBase<BaccaratPresentationFsm, BaccaratOuterStateBase, RoundPhase>
    {
        /// <summary>
        /// Set only through BindSession; stays null until it is called, so Outers reading
        /// Fsm.Session must not run before binding.
        /// </summary>
        IGameSession session;
        /// <summary>
        /// True between DealQueueBusy and DealQueueDrained; while set, leaving Dealing is deferred
        /// instead of applied.
        /// </summary>
        bool dealQueueBusy;
        /// <summary>
        /// Holds only the latest deferred phase: a second deferral before the drain overwrites the
        /// first, so intermediate phases are dropped and only the newest is applied.
        /// </summary>
        RoundPhase? pendingNextPhase;

        public BaccaratPresentationFsm(BaccaratEventBus eventBus) : base(eventBus)
        {
            // Assigned before StartFsm so the first Outer's entry can already log.
            DebugLog = msg => Debug.Log(msg);
            // The FSM always starts in Waiting; the real phase arrives later through
            // OnRawPhaseChange or SyncToSnapshot.
            StartFsm(new WaitingOuter());
        }

        public void BindSession(IGameSession session) => this.session = session;

        /// <summary>game 固有 Inner capability を bundle access するための公開 getter。FSM の subclass の Outer が <c>Fsm.Session.Controller.PlaceBet(...)</c> 等で触る。外部から session を差し替える用途はないので getter のみ。</summary>
        internal IGameSession Session => session;

        /// <summary>
        /// Entry point for server phase changes. A change away from Dealing, and any change after a
        /// deferred one, is deferred only while the deal queue is busy; every other change transitions immediately.
        /// </summary>
        public void OnRawPhaseChange(RoundPhase prev, RoundPhase next)
        {
            // Animation phase 中 (dealing ~25s) に game phase が進むと cr_closed / settled 等で
            // CurrentOuter の transition が dealing 演出を中断するため、game phase update を deferred queue に
            // 退避して、DealQueueDrained event 受信時に resume する。
            // 自然な流し込み順は保証される (= snapshot path で phase が飛んでも dealing 演出を最後まで
            // 再生してから次の outer に進む)。
            if (dealQueueBusy && ((prev == RoundPhase.Dealing && next != RoundPhase.Dealing) || pendingNextPhase != null))
            {
                DebugLog?.Invoke($"[FSM] DEFER phase change {prev}→{next} (dealQueueBusy)");
                // Example: Dealing→Showdown then Showdown→Intermission while busy. The second call
                // finds a pending phase, so it is deferred too and replaces the pending one.
                pendingNextPhase = next;
                return;
            }
            DoTransition(next);
        }

        /// <summary>
        /// Snapshot sync bypasses the deal-queue deferral entirely.
        /// </summary>
        public void SyncToSnapshot(RoundPhase phase) => DoSyncToSnapshot(phase);

        /// <summary>Player bet change を現 Outer に dispatch。Outer 側で active 値更新 / chip-in VFX trigger 等を担う。</summary>
        public void OnRawPlayerBetChange(int seat, BettingSide side, int prev, int next)
        {
            // Bet changes go straight to whichever Outer is current, with no phase gate; Outers
            // that ignore them use the empty base handler.
            CurrentOuter?.OnPlayerBetChange(this, seat, side, prev, next);
        }

        protected override void WireSubscriptions()
        {
            // Every event is forwarded to the current Outer; each Outer checks its own inner
            // state, so events arriving in the wrong sub-phase are dropped there.
            SubscribeAndForward<BetTimeIntroEnd>(_ => CurrentOuter?.OnBetTimeIntroEnd(this));
            SubscribeAndForward<BetButtonRevealEnd>(_ => CurrentOuter?.OnBetButtonRevealEnd(this));
            SubscribeAndForward<BetAcceptingEnd>(_ => CurrentOuter?.OnBetAcceptingEnd(this));
            SubscribeAndForward<BetPlaceEnd>(ev => CurrentOuter?.OnBetPlaceEnd(this, ev.Seat, ev.Side, ev.Amount));
            SubscribeAndForward<ChipPlaceAnimEnd>(ev => CurrentOuter?.OnChipPlaceAnimEnd(this, ev.Seat, ev.Side, ev.Amount));
            SubscribeAndForward<BetCloseEnd>(_ => CurrentOuter?.OnBetCloseEnd(this));
            SubscribeAndForward<BetSummaryEnd>(_ => CurrentOuter?.OnBetSummaryEnd(this));
            SubscribeAndForward<ShoeIntroEnd>(_ => CurrentOuter?.OnShoeIntroEnd(this));
            SubscribeAndForward<DealCardEnd>(ev => CurrentOuter?.OnDealCardEnd(this, ev.IsBanker, ev.CardIdx));
            SubscribeAndForward<NaturalCheckEnd>(ev => CurrentOuter?.OnNaturalCheckEnd(this, ev.PlayerNatural, ev.BankerNatural));
            SubscribeAndForward<PlayerThirdCheckEnd>(ev => CurrentOuter?.OnPlayerThirdCheckEnd(this, ev.WillDraw));
            SubscribeAndForward<PlayerThirdDealEnd>(_ => CurrentOuter?.OnPlayerThirdDealEnd(this));
            SubscribeAndForward<BankerThirdCheckEnd>(ev => CurrentOuter?.OnBankerThirdCheckEnd(this, ev.WillDraw));
            SubscribeAndForward<BankerThirdDealEnd>(_ => CurrentOuter?.OnBankerThirdDealEnd(this));
            SubscribeAndForward<SettleEnd>(ev => CurrentOuter?.OnSettleEnd(this, ev.PlayerTotal, ev.BankerTotal, ev.Side));
            SubscribeAndForward<CardFlipEnd>(ev => CurrentOuter?.OnCardFlipEnd(this, ev.IsBanker, ev.CardIdx));
            SubscribeAndForward<TotalRevealEnd>(_ => CurrentOuter?.OnTotalRevealEnd(this));
            SubscribeAndForward<WinnerBadgeEnd>(_ => CurrentOuter?.OnWinnerBadgeEnd(this));
            SubscribeAndForward<CommissionCalcEnd>(_ => CurrentOuter?.OnCommissionCalcEnd(this));
            SubscribeAndForward<PayoutFlightEnd>(_ => CurrentOuter?.OnPayoutFlightEnd(this));
            SubscribeAndForward<BustOutEnd>(ev => CurrentOuter?.OnBustOutEnd(this, ev.Seat));
            // dealing queue 排他制御: 進行中は game phase 遷移を遅延して dealing 演出を中断させない。
            // DealQueueDrained で resume。
            SubscribeAndForward<DealQueueBusy>(_ => dealQueueBusy = true);
            // Clears the busy flag before transitioning so that the new Outer's entry sees the
            // queue as idle. A pending phase is consumed exactly once.
            SubscribeAndForward<DealQueueDrained>(_ =>
            {
                dealQueueBusy = false;
                if (pendingNextPhase is { } p)
                {
                    // Cleared before DoTransition so that a re-entrant drain during the transition
                    // cannot replay the same phase.
                    pendingNextPhase = null;
                    DebugLog?.Invoke($"[FSM] DealQueueDrained → resume deferred phase change →{p}");
                    DoTransition(p);
                }
            });
        }

        /// <summary>
        /// Unknown phases map to null; what the base does with null is decided there.
        /// </summary>
        protected override BaccaratOuterStateBase SelectOuterFor(RoundPhase phase) => phase switch
        {
            RoundPhase.Waiting    => new WaitingOuter(),
            RoundPhase.Betting    => new BettingOuter(),
            RoundPhase.Dealing    => new DealingOuter(),
            RoundPhase.Showdown   => new ShowdownOuter(),
            RoundPhase.Intermission => new IntermissionOuter(),
            RoundPhase.Finished   => new ClosedOuter(),
            _ => null
        };
    }
}
