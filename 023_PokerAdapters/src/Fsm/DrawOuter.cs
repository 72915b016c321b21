using System.Collections.Generic;
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Draw phase outer state with sub-state intermix:
    /// PostDealDelay / CardSelectIntro / DrawButtonReveal / Selecting /
    /// Discarding / Replacing / WaitOthers.
    /// </summary>
    public sealed class DrawOuter : PokerOuterStateBase
    {
        public enum Inner
        {
            PostDealDelay,
            CardSelectIntro,
            DrawButtonReveal,
            Selecting,
            Discarding,
            Replacing,
            WaitOthers
        }

        Inner inner = Inner.PostDealDelay;

        // Track seats with an in-flight Begin event but no matching End yet.
        // Multi-target animations fire per-seat Begin/End sequentially within
        // one external event, so a single bool can only account for "any in
        // flight". Per-seat tracking via these sets resolves the count.
        readonly HashSet<int> pendingDiscardEndSeats = new HashSet<int>();
        readonly HashSet<int> pendingReplaceEndSeats = new HashSet<int>();

        /// <summary>
        /// Per-draw single-fire guard: set once DrawSelectEnd has happened this
        /// draw, so the Exit fallback does not publish a duplicate DrawSelectEnd.
        /// </summary>
        bool drawSelectEndPublishedThisDraw;

        public override string Name => "Draw";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.Draw;

        /// <summary>
        /// True while any seat has a discard or replace Begin without its End; the per-seat sets
        /// let overlapping animations be counted correctly.
        /// </summary>
        public bool IsAnimInFlight => pendingDiscardEndSeats.Count > 0 || pendingReplaceEndSeats.Count > 0;

        public override void Enter(PokerPresentationFsm fsm)
        {
            // With no session Inner starts at Selecting; otherwise at
            // PostDealDelay and the sub-state events advance it.
            inner = fsm.Session == null ? Inner.Selecting : Inner.PostDealDelay;
            drawSelectEndPublishedThisDraw = false;
            // Reset in-flight animation tracking — old-draw EndX may not have
            // fired before transition. Stale entries would keep
            // IsAnimInFlight true forever.
            pendingDiscardEndSeats.Clear();
            pendingReplaceEndSeats.Clear();

            fsm.Publish(new PhaseEnter(RoundPhase.Draw));
        }

        /// <summary>
        /// Catch-up entry: picks Draw Inner based on live session.CurrentActor.
        /// Mine → Inner.Selecting. Other / null session → Inner.WaitOthers.
        /// </summary>
        public override void EnterResumed(PokerPresentationFsm fsm)
        {
            // With no session both values are -1, and the actor >= 0 check keeps -1 == -1 from
            // meaning it is my turn.
            int actor = fsm.Session?.CurrentActor ?? -1;
            int mySeat = fsm.Session?.MySeatIndex ?? -1;
            inner = actor >= 0 && actor == mySeat ? Inner.Selecting : Inner.WaitOthers;
            // Resume clears the same per-draw state as Enter, so a rejoin never inherits old flags
            // or pending seats.
            drawSelectEndPublishedThisDraw = false;
            pendingDiscardEndSeats.Clear();
            pendingReplaceEndSeats.Clear();

            fsm.Publish(new PhaseEnter(RoundPhase.Draw));
        }

        public override void Exit(PokerPresentationFsm fsm)
        {
            // Fallback: if DrawSelectEnd did not happen during this draw,
            // emit it here so anything waiting for it isn't held in pending limbo.
            if (!drawSelectEndPublishedThisDraw && fsm.Session != null)
            {
                // The fallback reports the session's current DiscardMask as the final selection.
                fsm.Publish(new DrawSelectEnd(fsm.Session.MySeatIndex, fsm.Session.DiscardMask));
                drawSelectEndPublishedThisDraw = true;
            }

            fsm.Publish(new PhaseExit(RoundPhase.Draw));
        }

        public override void OnDrawDiscardBegin(PokerPresentationFsm fsm, int seat)
        {
            // A HashSet holds each seat once, so a repeated Begin for the same seat needs only one
            // End.
            pendingDiscardEndSeats.Add(seat);
        }

        public override void OnDrawReplaceBegin(PokerPresentationFsm fsm, int seat)
        {
            pendingReplaceEndSeats.Add(seat);
        }

        /// <summary>
        /// Selection finished: inner advances Selecting → Discarding and the
        /// draw is marked as having its DrawSelectEnd.
        /// </summary>
        public override void OnDrawSelectEnd(PokerPresentationFsm fsm, int seat, byte finalMask)
        {
            // Only the Selecting step advances; a select end arriving in another step just sets
            // the flag.
            if (inner == Inner.Selecting) inner = Inner.Discarding;
            // Always mark "real-end happened at least once this draw" — the
            // Exit fallback path checks this flag and would otherwise
            // re-emit a duplicate DrawSelectEnd.
            drawSelectEndPublishedThisDraw = true;
        }

        public override void OnDrawDiscardEnd(PokerPresentationFsm fsm, int seat)
        {
            // Removing a seat that is not pending is a no-op.
            pendingDiscardEndSeats.Remove(seat);
            // The first discard end moves Inner on even if other seats are still discarding;
            // IsAnimInFlight tracks the remainder.
            if (inner == Inner.Discarding) inner = Inner.Replacing;
        }

        public override void OnDrawReplaceEnd(PokerPresentationFsm fsm, int seat)
        {
            pendingReplaceEndSeats.Remove(seat);
            if (inner == Inner.Replacing) inner = Inner.WaitOthers;
        }

        public override void ForceComplete(PokerPresentationFsm fsm)
        {
            // Publish each pending End event before clearing — listeners waiting
            // for their End event would otherwise stay blocked, and the next draw
            // must not inherit non-zero counts.
            // Snapshot to avoid collection-modified during Publish handlers.
            var pendingDiscardSnapshot = new int[pendingDiscardEndSeats.Count];
            // Publishing may reach handlers that add or remove seats, so iterating the live set
            // could throw.
            pendingDiscardEndSeats.CopyTo(pendingDiscardSnapshot);
            foreach (var s in pendingDiscardSnapshot)
                fsm.Publish(new DrawDiscardEnd(s));
            pendingDiscardEndSeats.Clear();

            var pendingReplaceSnapshot = new int[pendingReplaceEndSeats.Count];
            pendingReplaceEndSeats.CopyTo(pendingReplaceSnapshot);
            foreach (var s in pendingReplaceSnapshot)
                fsm.Publish(new DrawReplaceEnd(s));
            pendingReplaceEndSeats.Clear();

            // Whatever step was reached, the draw ends waiting on others.
            inner = Inner.WaitOthers;
        }

        public override void OnCardSelectIntroBegin(PokerPresentationFsm fsm)
        {
            if (inner == Inner.PostDealDelay)
                inner = Inner.CardSelectIntro;
        }

        // Inner advances on the matching feature event — fires regardless of queue timing.
        public override void OnDrawButtonRevealBegin(PokerPresentationFsm fsm)
        {
            // CardSelectIntro may be skipped, so the reveal also starts from PostDealDelay.
            if (inner == Inner.CardSelectIntro || inner == Inner.PostDealDelay)
                inner = Inner.DrawButtonReveal;
        }

        public override void OnDrawSelectBegin(PokerPresentationFsm fsm, int seat)
        {
            // Inner advance decoupled from queue timing — earlier sub-states
            // may have been skipped.
            if (inner == Inner.DrawButtonReveal || inner == Inner.CardSelectIntro || inner == Inner.PostDealDelay)
                inner = Inner.Selecting;
        }
    }
}
