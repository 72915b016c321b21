using System.Collections.Generic;
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Intermission phase outer state. Contains the sub-state intermix:
    /// ShowingResult / BustOutDisplay / WaitingNext.
    /// </summary>
    public sealed class IntermissionOuter : PokerOuterStateBase
    {
        public enum Inner
        {
            ShowingResult,
            BustOutDisplay,
            WaitingNext
        }

        Inner inner;
        // Per-seat tracking — multiple seats may bust simultaneously.
        readonly HashSet<int> pendingBustOutSeats = new HashSet<int>();

        // Track whether the current showdown is the skip path (the showdown
        // phase was bypassed). Skip path drives the reveal chain itself from
        // OnRevealComplete; the real path's chain was already closed by the
        // showdown phase.
        bool isSkipPath;
        /// <summary>
        /// Reveal counters are used only on the skip path; the real path finished its reveals in
        /// the showdown phase.
        /// </summary>
        int revealExpected;
        int revealComplete;
        readonly HashSet<int> revealedSeats = new HashSet<int>();

        /// <summary>
        /// The ShowdownEnd / pot-distribute chain has closed. Prevents
        /// double-fire between ForceComplete and natural completion.
        /// </summary>
        bool chainComplete;

        public override string Name => "Intermission";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.Intermission;

        // Bust-out handlers track per-seat pending state by event lifecycle.
        // The first bust-out moves ShowingResult → BustOutDisplay; the last
        // end moves BustOutDisplay → WaitingNext. Tracking resets on Enter.
        public override void OnBustOutBegin(PokerPresentationFsm fsm, int seat)
        {
            pendingBustOutSeats.Add(seat);
            if (inner == Inner.ShowingResult)
                inner = Inner.BustOutDisplay;
        }

        public override void OnBustOutEnd(PokerPresentationFsm fsm, int seat)
        {
            pendingBustOutSeats.Remove(seat);
            // Inner waits for the last pending seat, e.g. two busted seats need both ends before
            // WaitingNext.
            if (inner == Inner.BustOutDisplay && pendingBustOutSeats.Count == 0)
                inner = Inner.WaitingNext;
        }

        /// <summary>
        /// Per-seat bust-out feature-complete translator: publishes BustOutEnd
        /// for a seat that is still pending.
        /// </summary>
        public override void OnBustOutComplete(PokerPresentationFsm fsm, int seat)
        {
            // Seats already ended through OnBustOutEnd or ForceComplete are ignored, so BustOutEnd
            // is never published twice for one seat.
            if (!pendingBustOutSeats.Contains(seat)) return;
            pendingBustOutSeats.Remove(seat);
            fsm.Publish(new BustOutEnd(seat));
            // Inner advance only when the last bust-out lands.
            if (inner == Inner.BustOutDisplay && pendingBustOutSeats.Count == 0)
                inner = Inner.WaitingNext;
        }

        public override void ForceComplete(PokerPresentationFsm fsm)
        {
            // Complete-as-if the skip path's deferred ShowdownEnd chain
            // and any pending bust-out ends, so a new inbound that preempts
            // the result display does not block queue advancement.
            if (!chainComplete)
            {
                // Remaining RevealEnd events go out before ShowdownEnd so listeners see reveals
                // close in order.
                if (isSkipPath && revealComplete < revealExpected)
                {
                    CompletePendingSkipPathRevealEnds(fsm);
                    FireShowdownEndAndPotChain(fsm);
                }
                // FireShowdownEndAndPotChain leaves the chain open when a session exists, because
                // it waits for chips-to-winner, so the end is published here instead.
                if (!chainComplete)
                {
                    // Chain still open; signal chain end so any external waiter releases.
                    chainComplete = true;
                    fsm.Publish(new PotDistributeEnd());
                }
            }
            // Ends go out before Clear, so no handler is left waiting on a bust-out display.
            foreach (var seat in pendingBustOutSeats)
                fsm.Publish(new BustOutEnd(seat));
            pendingBustOutSeats.Clear();
            inner = Inner.WaitingNext;
        }

        /// <summary>
        /// Skip-path enter — start the reveal chain from the FSM Session state.
        /// </summary>
        void StartSkipPathChain(PokerPresentationFsm fsm)
        {
            var sess = fsm.Session;
            // Seats are listed as own seat first and then OtherPlayers in order;
            // CompletePendingSkipPathRevealEnds relies on rebuilding this same order.
            var active = new List<int>(6);
            if (sess != null)
            {
                if (!sess.Folded) active.Add(sess.MySeatIndex);
                foreach (var rp in sess.OtherPlayers)
                    if (!rp.Folded) active.Add(rp.SeatIndex);
            }

            // A folded own seat is left out, e.g. me folded and two others live gives
            // revealExpected 2.
            revealExpected = active.Count;
            revealComplete = 0;
            fsm.Publish(new ShowdownBegin(active.ToArray()));
            for (int i = 0; i < active.Count; i++)
                fsm.Publish(new RevealBegin(active[i]));

            // Empty reveal list — chain forward immediately rather than wait
            // for a hand rank that never arrives.
            if (revealExpected == 0)
                FireShowdownEndAndPotChain(fsm);
        }

        /// <summary>
        /// Skip-path RevealEnd pump — fires once per active survivor;
        /// after the last one the ShowdownEnd / pot chain runs.
        /// </summary>
        public override void OnRevealComplete(PokerPresentationFsm fsm, int seat, HandRanking rank, string desc)
        {
            // Only the skip path pumps RevealEnd here, and only until its
            // chain has fired; later rank events would be double-counted.
            if (!isSkipPath || chainComplete) return;
            // RevealEnd is forwarded for any seat, so a duplicate rank event for one seat still
            // advances the count.
            fsm.Publish(new RevealEnd(seat, rank, desc));
            revealedSeats.Add(seat);
            revealComplete++;
            if (revealComplete >= revealExpected)
                FireShowdownEndAndPotChain(fsm);
        }

        /// <summary>
        /// Shared chain tail — fires ShowdownEnd, snapshots Session winners,
        /// publishes PotDistributeBegin/PotAwarded/ChipsToWinnerBegin.
        /// PotDistributeEnd arrives only via OnChipsToWinnerEnd or via the
        /// ForceComplete fallback.
        /// </summary>
        void FireShowdownEndAndPotChain(PokerPresentationFsm fsm)
        {
            // Guards against double entry from OnRevealComplete, the empty-reveal path and
            // ForceComplete.
            if (chainComplete) return;
            var sess = fsm.Session;
            // ShowdownEnd is published before the null check, so listeners get it even without a
            // session.
            fsm.Publish(new ShowdownEnd());

            // Defensive Session == null path.
            // Mark chain complete so a future ForceComplete is a no-op.
            if (sess == null)
            {
                // With no session no PotDistributeEnd is published from here or from
                // ForceComplete.
                chainComplete = true;
                return;
            }

            var winners = sess.WinnerSeats;
            var amounts = sess.WinnerAmounts;
            int pot = sess.Pot;

            // Snapshot winner seats into a stable int[] for the events.
            var seatsArr = new int[winners.Count];
            for (int i = 0; i < winners.Count; i++) seatsArr[i] = winners[i];
            fsm.Publish(new PotDistributeBegin(seatsArr, pot));

            // Per-winner amount + chips-after snapshot.
            for (int i = 0; i < seatsArr.Length; i++)
            {
                int seat = seatsArr[i];
                // A winner with no matching amount entry is awarded 0 rather than indexing past
                // the list.
                int amount = amounts != null && i < amounts.Count ? amounts[i] : 0;
                int after = ResolveChipsAfter(sess, seat);
                fsm.Publish(new PotAwarded(seat, amount, after));
            }

            fsm.Publish(new ChipsToWinnerBegin(seatsArr, pot));
        }

        /// <summary>
        /// Chips-to-winner finished: closes the chain with PotDistributeEnd.
        /// </summary>
        public override void OnChipsToWinnerEnd(PokerPresentationFsm fsm)
        {
            if (chainComplete) return;
            chainComplete = true;
            fsm.Publish(new PotDistributeEnd());
        }

        /// <summary>
        /// Ensure RevealEnd events aren't lingering after a skip-path chain
        /// is forced before all survivors revealed.
        /// </summary>
        void CompletePendingSkipPathRevealEnds(PokerPresentationFsm fsm)
        {
            var sess = fsm.Session;
            if (sess == null) return;
            // Seats that have already revealed are skipped; only the rest get RevealEnd here.
            var seats = new List<int>(6);
            if (!sess.Folded) seats.Add(sess.MySeatIndex);
            foreach (var rp in sess.OtherPlayers)
                if (!rp.Folded) seats.Add(rp.SeatIndex);
            for (int i = 0; i < seats.Count; i++)
            {
                int seat = seats[i];
                if (revealedSeats.Contains(seat)) continue;
                HandRanking rank = seat == sess.MySeatIndex ? sess.HandRank : ResolveSeatHandRank(sess, seat);
                string desc = seat == sess.MySeatIndex ? sess.HandDescription : ResolveSeatHandDesc(sess, seat);
                fsm.Publish(new RevealEnd(seat, rank, desc));
            }
            // Marks every survivor as revealed so a later rank event cannot push the count
            // further.
            revealComplete = seats.Count;
        }

        static HandRanking ResolveSeatHandRank(IGameSession sess, int seat)
        {
            foreach (var rp in sess.OtherPlayers)
                if (rp.SeatIndex == seat) return rp.HandRank;
            // A seat not found among other players falls back to HighCard.
            return HandRanking.HighCard;
        }

        static string ResolveSeatHandDesc(IGameSession sess, int seat)
        {
            foreach (var rp in sess.OtherPlayers)
                if (rp.SeatIndex == seat) return rp.HandDescription ?? "";
            return "";
        }

        static int ResolveChipsAfter(IGameSession sess, int seat)
        {
            if (sess == null) return -1;
            if (seat == sess.MySeatIndex) return sess.Chips;
            foreach (var rp in sess.OtherPlayers)
                if (rp.SeatIndex == seat) return rp.Chips;
            // -1 means the seat's chip count is unknown.
            return -1;
        }

        public override void Enter(PokerPresentationFsm fsm)
        {
            // Inner starts at ShowingResult — bust-outs and waiting-next
            // transitions are event-driven.
            inner = Inner.ShowingResult;
            pendingBustOutSeats.Clear();
            isSkipPath = false;
            revealExpected = 0;
            revealComplete = 0;
            revealedSeats.Clear();
            chainComplete = false;
            fsm.Publish(new PhaseEnter(RoundPhase.Intermission));

            // Skip-path detect: LastExited != Showdown means the showdown phase
            // was bypassed. Drive the showdown event chain ourselves.
            if (fsm.LastExitedPhase != RoundPhase.Showdown)
            {
                isSkipPath = true;
                StartSkipPathChain(fsm);
            }
            else
            {
                // Marking the chain closed stops ForceComplete from publishing a second
                // ShowdownEnd and pot chain.
                chainComplete = true; // Real path: chain already closed via showdown's OnChipsToWinnerEnd.
            }
        }

        public override void Exit(PokerPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Intermission));
        }
    }
}
