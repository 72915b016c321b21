/*
 * Adapts Poker's presentation state machine to the shared generic base. The constructor hands the
 * event bus to the base. WireSubscriptions ties each bus event type to the matching handler on the
 * current outer, and SelectOuterFor maps each RoundPhase to a new outer object, returning null for
 * any other value. Changes that do not travel on the bus are pushed in through the OnRaw* and
 * Notify* methods, which call the current outer directly. Every forward uses CurrentOuter?., so an
 * event that arrives while no outer is set is dropped rather than throwing.
 */
using Minigame.Shell.Fsm;
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Poker 専用 FSM container = <see cref="PresentationFsmBase{TFsm, TOuterBase, TPhase}"/> の thin override。
    ///
    /// 共通ロジック (subscribe / forward / phase 切替) は base 側。本クラスは Poker 固有の
    /// event / Outer 型 / EventBus 型のみ宣言する。
    ///
    /// 公開 API (SyncToSnapshot / OnRaw* 等) は caller 互換のためそのまま残す
    /// (内部で base 経由で forward)。
    /// </summary>
    public sealed class PokerPresentationFsm
        : PresentationFsmBase<PokerPresentationFsm, PokerOuterStateBase, RoundPhase>
    {
        // ===== adapter refs =====
        private IGameSession session;

        /// <summary>
        /// The base receives the bus first; DebugLog is assigned before StartFsm, so it is already
        /// set when the base starts the machine.
        /// </summary>
        public PokerPresentationFsm(PokerEventBus eventBus) : base(eventBus)
        {
            DebugLog = UnityEngine.Debug.Log;
            // The machine starts in WaitingOuter regardless of the server's phase; a later
            // SyncToSnapshot or OnRawPhaseChange moves it to the real phase.
            StartFsm(new WaitingOuter());
        }

        /// <summary>Draw animation 進行中 (Poker 固有概念)。</summary>
        public bool IsDrawAnimInFlight =>
            CurrentOuter is DrawOuter d && d.IsAnimInFlight;

        /// <summary>Inner から adapter 経由で GameSession を引くための参照 (Poker 固有)。</summary>
        public void BindSession(IGameSession session) => this.session = session;
        /// <summary>
        /// Internal accessor for the outer and inner states; it stays null until BindSession is
        /// called, so readers must handle the unbound case.
        /// </summary>
        internal Poker.Adapters.IGameSession Session => session;

        // ===== OnRaw* 公開 API (caller 互換維持) =====
        public void OnRawPhaseChange(RoundPhase prev, RoundPhase next) => DoTransition(next);
        /// <summary>
        /// Passes false as the second argument of the base's DoSyncToSnapshot. OnRawPhaseChange,
        /// above, ignores prev and transitions on next alone.
        /// </summary>
        public void SyncToSnapshot(RoundPhase phase) => DoSyncToSnapshot(phase, false);
        /// <summary>
        /// These methods call the current outer synchronously inside the caller's call, without
        /// going through the event bus.
        /// </summary>
        public void OnRawPotChanged(int pot) => CurrentOuter?.OnPotChanged(this, pot);
        /// <summary>
        /// Both decision strings default to empty and are coalesced again with ??, so an explicit
        /// null from the caller also reaches the outer as an empty string.
        /// </summary>
        public void OnRawActorChange(int prev, int next, int mySeat, string newActorDecisionId = "", string newActorDecisionType = "")
            => CurrentOuter?.OnCurrentActorChange(this, prev, next, mySeat, newActorDecisionId ?? "", newActorDecisionType ?? "");
        public void OnRawTableCurrentBetChange(int prev, int next) => CurrentOuter?.OnTableCurrentBetChange(this, prev, next);
        public void OnRawPlayerCurrentBetChange(int seat, int prev, int next) => CurrentOuter?.OnPlayerCurrentBetChange(this, seat, prev, next);
        public void NotifyRevealComplete(int seat, HandRanking rank, string desc) => CurrentOuter?.OnRevealComplete(this, seat, rank, desc);
        /// <summary>
        /// activeSeats is handed on as the same array reference, so an outer that keeps it will see
        /// any later changes the caller makes to that array.
        /// </summary>
        public void NotifyDealStart(int[] activeSeats) => CurrentOuter?.OnDealStart(this, activeSeats);
        public void NotifyDealSeatComplete(int seat) => CurrentOuter?.OnDealSeatComplete(this, seat);
        public void NotifyBustOutComplete(int seat) => CurrentOuter?.OnBustOutComplete(this, seat);
        public void NotifyPotChainStart() => CurrentOuter?.OnPotChainStart(this);

        // ===== wiring =====
        protected override void WireSubscriptions()
        {
            // ---- Phase / cue family ----
            SubscribeAndForward<DealCardEnd>(ev => CurrentOuter?.OnDealCardEnd(this, ev.Seat, ev.HandIdx));
            // Each lambda reads CurrentOuter when the event fires, not when it was subscribed, so
            // after a transition events go to the new outer.
            SubscribeAndForward<DealEnd>(_ => CurrentOuter?.OnDealEnd(this));

            // ---- Query family ----
            SubscribeAndForward<DrawSelectEnd>(ev => CurrentOuter?.OnDrawSelectEnd(this, ev.Seat, ev.FinalMask));
            // FinalMask is forwarded as the raw byte; the discard and replace ends below forward
            // only the seat.
            SubscribeAndForward<DrawDiscardEnd>(ev => CurrentOuter?.OnDrawDiscardEnd(this, ev.Seat));
            SubscribeAndForward<DrawReplaceEnd>(ev => CurrentOuter?.OnDrawReplaceEnd(this, ev.Seat));
            SubscribeAndForward<RevealEnd>(ev => CurrentOuter?.OnRevealEnd(this, ev.Seat));
            SubscribeAndForward<ShowdownEnd>(_ => CurrentOuter?.OnShowdownEnd(this));

            // ---- Winning 子軸 ----
            SubscribeAndForward<ChipsToWinnerBegin>(_ => CurrentOuter?.OnChipsToWinnerBegin(this));
            // ChipsToWinner events carry nothing the handler needs, so the event value is
            // discarded with _.
            SubscribeAndForward<ChipsToWinnerEnd>(_ => CurrentOuter?.OnChipsToWinnerEnd(this));

            // ---- PotChain 子軸 ----
            SubscribeAndForward<BustOutBegin>(ev => CurrentOuter?.OnBustOutBegin(this, ev.Seat));
            // Only BustOutBegin and BustOutEnd come from the bus; OnBustOutComplete is driven
            // solely by NotifyBustOutComplete and OnPotChainStart by NotifyPotChainStart.
            SubscribeAndForward<BustOutEnd>(ev => CurrentOuter?.OnBustOutEnd(this, ev.Seat));

            // ---- アトム軸 ----
            SubscribeAndForward<StartIntroBegin>(_ => CurrentOuter?.OnStartIntroBegin(this));
            // A new event type needs a virtual on PokerOuterStateBase and a line here; without the
            // line, no outer ever sees the event.
            SubscribeAndForward<StartIntroEnd>(_ => CurrentOuter?.OnStartIntroEnd(this));
            SubscribeAndForward<PreDealDelayBegin>(_ => CurrentOuter?.OnPreDealDelayBegin(this));
            SubscribeAndForward<PreDealDelayEnd>(_ => CurrentOuter?.OnPreDealDelayEnd(this));
            SubscribeAndForward<DealBegin>(_ => CurrentOuter?.OnDealBegin(this));
            SubscribeAndForward<PostDealDelayBegin>(_ => CurrentOuter?.OnPostDealDelayBegin(this));
            SubscribeAndForward<PostDealDelayEnd>(_ => CurrentOuter?.OnPostDealDelayEnd(this));
            SubscribeAndForward<CardSelectIntroBegin>(_ => CurrentOuter?.OnCardSelectIntroBegin(this));
            SubscribeAndForward<CardSelectIntroEnd>(_ => CurrentOuter?.OnCardSelectIntroEnd(this));
            SubscribeAndForward<DrawButtonRevealBegin>(_ => CurrentOuter?.OnDrawButtonRevealBegin(this));
            SubscribeAndForward<DrawButtonRevealEnd>(_ => CurrentOuter?.OnDrawButtonRevealEnd(this));
            SubscribeAndForward<DrawSelectBegin>(ev => CurrentOuter?.OnDrawSelectBegin(this, ev.Seat));
            SubscribeAndForward<DrawDiscardBegin>(ev => CurrentOuter?.OnDrawDiscardBegin(this, ev.Seat));
            SubscribeAndForward<DrawReplaceBegin>(ev => CurrentOuter?.OnDrawReplaceBegin(this, ev.Seat));
            SubscribeAndForward<BetTimeIntroBegin>(_ => CurrentOuter?.OnBetTimeIntroBegin(this));
            SubscribeAndForward<BetTimeIntroEnd>(_ => CurrentOuter?.OnBetTimeIntroEnd(this));
            SubscribeAndForward<BetButtonRevealBegin>(_ => CurrentOuter?.OnBetButtonRevealBegin(this));
            SubscribeAndForward<BetButtonRevealEnd>(_ => CurrentOuter?.OnBetButtonRevealEnd(this));
            // Seat and Amount are forwarded unchanged on both Begin and End, so an outer can match
            // the two calls by seat.
            SubscribeAndForward<ChipPlaceAnimBegin>(ev => CurrentOuter?.OnChipPlaceAnimBegin(this, ev.Seat, ev.Amount));
            SubscribeAndForward<ChipPlaceAnimEnd>(ev => CurrentOuter?.OnChipPlaceAnimEnd(this, ev.Seat, ev.Amount));
            SubscribeAndForward<DuelBadgeBegin>(_ => CurrentOuter?.OnDuelBadgeBegin(this));
            SubscribeAndForward<DuelBadgeEnd>(_ => CurrentOuter?.OnDuelBadgeEnd(this));
            SubscribeAndForward<PreHandRankDelayBegin>(_ => CurrentOuter?.OnPreHandRankDelayBegin(this));
            SubscribeAndForward<PreHandRankDelayEnd>(_ => CurrentOuter?.OnPreHandRankDelayEnd(this));
            SubscribeAndForward<HandRankRevealBegin>(_ => CurrentOuter?.OnHandRankRevealBegin(this));
            SubscribeAndForward<HandRankRevealEnd>(_ => CurrentOuter?.OnHandRankRevealEnd(this));
            SubscribeAndForward<PreWinLoseDelayBegin>(_ => CurrentOuter?.OnPreWinLoseDelayBegin(this));
            SubscribeAndForward<PreWinLoseDelayEnd>(_ => CurrentOuter?.OnPreWinLoseDelayEnd(this));
            SubscribeAndForward<WinLoseRevealBegin>(_ => CurrentOuter?.OnWinLoseRevealBegin(this));
            SubscribeAndForward<WinLoseRevealEnd>(_ => CurrentOuter?.OnWinLoseRevealEnd(this));
            SubscribeAndForward<PreChipMoveDelayBegin>(_ => CurrentOuter?.OnPreChipMoveDelayBegin(this));
            // Keys in PokerEventKey that have no line here, such as the ante and turn events, are
            // not forwarded to outers by this class.
            SubscribeAndForward<PreChipMoveDelayEnd>(_ => CurrentOuter?.OnPreChipMoveDelayEnd(this));
        }

        // ===== Outer 生成 (RoundPhase 別) =====
        protected override PokerOuterStateBase SelectOuterFor(RoundPhase phase) => phase switch
        {
            RoundPhase.Waiting => new WaitingOuter(),
            RoundPhase.Dealing => new DealingOuter(),
            RoundPhase.Draw => new DrawOuter(),
            RoundPhase.Bet => new BetOuter(),
            RoundPhase.Showdown => new ShowdownOuter(),
            RoundPhase.Intermission => new IntermissionOuter(),
            RoundPhase.Finished => new ClosedOuter(),
            _ => null,
        };
    }
}
