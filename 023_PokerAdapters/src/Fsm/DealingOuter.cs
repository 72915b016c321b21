using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Dealing phase outer state. Contains the sub-state intermix:
    /// AnteCollect / StartIntro / PreDealDelay / DealCards / WaitDealEnd.
    /// DealEnd is published fire-and-forget once every dealt seat has completed.
    /// </summary>
    public sealed class DealingOuter : PokerOuterStateBase
    {
        /// <summary>
        /// Order matters only as documentation; transitions compare against explicit members, never
        /// against ordinal ranges.
        /// </summary>
        public enum Inner
        {
            Cleanup,
            AnteCollect,
            StartIntro,
            PreDealDelay,
            DealCards,
            WaitDealEnd
        }

        Inner inner;

        // ── DealEnd aggregate counters ──
        // OnDealStart stores the expected seat count and resets count=0; OnDealSeatComplete
        // increments; once the expected count is reached DealEnd is published directly
        // from the event handler.
        int dealExpected, dealComplete;

        /// <summary>
        /// Per-round one-shot guard: DealEnd has already been published. Reset by Enter.
        /// </summary>
        bool dealEndPublished = false;

        public override string Name => "Dealing";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.Dealing;

        public override void Enter(PokerPresentationFsm fsm)
        {
            inner = Inner.Cleanup;
            // Counters from a previous round must not leak; a stale dealComplete would fire
            // DealEnd early.
            dealExpected = 0; dealComplete = 0;
            // Clearing the guard lets this round publish DealEnd exactly once.
            dealEndPublished = false;
            fsm.Publish(new PhaseEnter(RoundPhase.Dealing));

            // Ante collection is not timed; if the session already holds a pot,
            // run the ante chain right away, otherwise wait for OnPotChanged.
            var sess = fsm.Session;
            // A zero or negative pot means no ante has been taken yet, so the chain waits for
            // OnPotChanged.
            if (sess != null && sess.Pot > 0)
            {
                inner = Inner.AnteCollect;
                PublishAnteChain(fsm, sess.Pot);
            }
        }

        public override void Exit(PokerPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Dealing));
        }

        /// <summary>
        /// Server push `pot_changed`: a positive pot while still in Cleanup
        /// starts the AnteCollect chain.
        /// </summary>
        public override void OnPotChanged(PokerPresentationFsm fsm, int pot)
        {
            // Only Cleanup starts the chain, so a repeated pot_changed, or one arriving after
            // Enter already ran it, never publishes a second ante chain.
            if (inner != Inner.Cleanup) return;
            if (pot <= 0) return;
            inner = Inner.AnteCollect;
            PublishAnteChain(fsm, pot);
        }

        /// <summary>ante collection chain: AnteCollectBegin → N ×
        /// AntePlayerCharged → AnteCollectEnd. Seats are taken from the Session
        /// (own seat plus other players that have not folded and have a bet).</summary>
        const int kAnteAmount = GameConstants.AnteAmount;

        /// <summary>
        /// Every seat is charged kAnteAmount and carries the whole pot, e.g. pot 15 with three
        /// paying seats gives three AntePlayerCharged(seat, 5, 15) events.
        /// </summary>
        void PublishAnteChain(PokerPresentationFsm fsm, int pot)
        {
            fsm.Publish(new AnteCollectBegin());
            var sess = fsm.Session;
            if (sess != null)
            {
                // A seat with TotalBet 0 is treated as not having paid the ante and gets no charge
                // event.
                if (!sess.Folded && sess.TotalBet > 0)
                    fsm.Publish(new AntePlayerCharged(sess.MySeatIndex, kAnteAmount, pot));
                foreach (var rp in sess.OtherPlayers)
                {
                    if (!rp.Folded && rp.TotalBet > 0)
                        fsm.Publish(new AntePlayerCharged(rp.SeatIndex, kAnteAmount, pot));
                }
            }
            // AnteCollectEnd is published even with no session or no charged seats, so listeners
            // waiting on Begin/End always see a closed pair.
            fsm.Publish(new AnteCollectEnd(pot));
        }

        public override void OnDealStart(PokerPresentationFsm fsm, int[] activeSeats)
        {
            // Catch-up may skip OnPotChanged and jump straight to dealing.
            if (inner != Inner.WaitDealEnd && inner != Inner.DealCards)
                inner = Inner.DealCards;
            // A null seat list counts as zero seats rather than throwing.
            dealExpected = activeSeats != null ? activeSeats.Length : 0;
            // Restarting the count means a repeated OnDealStart recounts from zero against the new
            // expected total.
            dealComplete = 0;
            // Listeners always receive a non-null array.
            fsm.Publish(new DealBegin(activeSeats ?? new int[0]));
            // No seats dealt → DealEnd immediately
            if (dealExpected == 0) FireDealEnd(fsm);
        }

        public override void OnDealCardEnd(PokerPresentationFsm fsm, int seat, int handIdx)
        {
            // A card event arriving before OnDealStart still moves Inner onto the dealing step, so
            // later seat completions are counted.
            if (inner != Inner.WaitDealEnd && inner != Inner.DealCards)
                inner = Inner.DealCards; // pre-BeginDealCards 發牌事件 — defensive
        }

        public override void OnDealSeatComplete(PokerPresentationFsm fsm, int seat)
        {
            // Seat completions outside DealCards are ignored; after DealEnd has fired Inner is
            // WaitDealEnd, so extra completions cannot re-trigger it.
            if (inner != Inner.DealCards) return;
            dealComplete++;
            // Uses >= so that more completions than expected still end the deal.
            if (dealComplete >= dealExpected) FireDealEnd(fsm);
        }

        void FireDealEnd(PokerPresentationFsm fsm)
        {
            // DealEnd may be requested by seat completion, by an empty deal and by ForceComplete;
            // only the first publishes.
            if (dealEndPublished) return;
            dealEndPublished = true;
            inner = Inner.WaitDealEnd;
            fsm.Publish(new DealEnd());
        }

        // ─── Catch-up / 換局 ───────────────────────────────────────

        /// <summary>
        /// Force-complete the old round's Outer: if DealEnd has not been published
        /// yet, publish it once so listeners waiting for it are released.
        /// </summary>
        public override void ForceComplete(PokerPresentationFsm fsm)
        {
            // Covers rounds that never reached dealing, so listeners waiting on DealEnd are
            // released even if DealBegin was never sent.
            if (inner != Inner.WaitDealEnd)
                FireDealEnd(fsm);
        }

        // ─── Granular sub-state events ─────────────
        // Lifecycle methods bump inner when the corresponding granule fires.
        // Each event derives its own state directly from its own lifecycle;
        // events do not read other events' state.

        public override void OnStartIntroBegin(PokerPresentationFsm fsm)
        {
            // Inner.Cleanup → StartIntro on fresh-round timer; OR Inner.AnteCollect →
            // StartIntro when the ante chain already ran.
            if (inner == Inner.Cleanup || inner == Inner.AnteCollect)
                inner = Inner.StartIntro;
        }

        public override void OnPreDealDelayBegin(PokerPresentationFsm fsm)
        {
            // Normal path: StartIntro → PreDealDelay.
            // StartIntro may also be bypassed entirely, leaving Inner at
            // AnteCollect or Cleanup — PreDealDelay must advance the state regardless.
            if (inner == Inner.StartIntro || inner == Inner.AnteCollect || inner == Inner.Cleanup)
                inner = Inner.PreDealDelay;
        }

        /// <summary>
        /// Idempotent — moves Inner to WaitDealEnd if it is not there already
        /// (FireDealEnd may have set it before).
        /// </summary>
        public override void OnDealEnd(PokerPresentationFsm fsm)
        {
            // The guard keeps this handler from publishing anything; it only aligns Inner when
            // DealEnd arrives from outside.
            if (inner != Inner.WaitDealEnd)
                inner = Inner.WaitDealEnd;
        }
    }
}
