using System.Collections.Generic;
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Showdown phase outer state. Long-tail substep intermix on the showdown
    /// clock: DuelBadge / Revealing / WaitingForPotChain / PreHandRankDelay /
    /// HandRankReveal / PreWinLoseDelay / WinLoseReveal / PreChipMoveDelay /
    /// PotDistributing / ChipsFlying / Complete.
    /// </summary>
    public sealed class ShowdownOuter : PokerOuterStateBase
    {
        public enum Inner
        {
            DuelBadge,
            Revealing,
            WaitingForPotChain,
            PreHandRankDelay,
            HandRankReveal,
            PreWinLoseDelay,
            WinLoseReveal,
            PreChipMoveDelay,
            // Pot distribution sub-states: pot-flow and chips-flying are
            // separate steps after the reveal axis.
            PotDistributing,
            ChipsFlying,
            Complete
        }

        Inner inner = Inner.DuelBadge;
        int revealExpected;
        int revealComplete;
        /// <summary>
        /// Seats are listed as own seat first and then OtherPlayers.
        /// </summary>
        readonly List<int> activeSeats = new List<int>(6);
        readonly HashSet<int> revealedSeats = new HashSet<int>();

        public override string Name => "Showdown";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.Showdown;

        public override void ForceComplete(PokerPresentationFsm fsm)
        {
            // Complete-as-if any in-flight showdown step so the full event
            // chain reaches its end.
            if ((inner == Inner.DuelBadge) || (inner == Inner.Revealing))
            {
                // Drained mid-reveal — finish pending reveals, then run the
                // pot-flow chain so downstream listeners see the full event chain.
                CompletePendingRevealEnds(fsm);
                fsm.Publish(new ShowdownEnd());
                AdvanceToPotDistributing(fsm);
            }
            else if ((inner == Inner.WaitingForPotChain)
                  || (inner == Inner.PreHandRankDelay)
                  || (inner == Inner.HandRankReveal)
                  || (inner == Inner.PreWinLoseDelay)
                  || (inner == Inner.WinLoseReveal)
                  || (inner == Inner.PreChipMoveDelay))
            {
                // Reveal axis done — resume the pot-flow chain, skipping the
                // rest of the UI pacing.
                AdvanceToPotDistributing(fsm);
            }

            // Separate ifs let one call cascade PotDistributing → ChipsFlying → Complete, whatever
            // step the earlier branch left it in.
            if (inner == Inner.PotDistributing)
            {
                AdvanceToChipsFlying(fsm);
            }
            // AdvanceToPotDistributing already leaves Inner at ChipsFlying, so this finishes the
            // chain with PotDistributeEnd.
            if (inner == Inner.ChipsFlying)
            {
                // From ChipsFlying drain → straight to Complete.
                AdvanceToComplete(fsm);
            }
        }

        // ─── Showdown pot-flow Inner advances ───────────

        /// <summary>
        /// chips-to-winner Begin event — moves inner to ChipsFlying from the
        /// late reveal steps or PotDistributing.
        /// </summary>
        public override void OnChipsToWinnerBegin(PokerPresentationFsm fsm)
        {
            // PotDistributing normally never stays set, since AdvanceToPotDistributing moves
            // straight on to ChipsFlying.
            if (inner == Inner.PotDistributing
                || inner == Inner.PreChipMoveDelay
                || inner == Inner.WinLoseReveal
                || inner == Inner.WaitingForPotChain)
            {
                inner = Inner.ChipsFlying;
            }
        }

        /// <summary>
        /// pot-chain Begin event — moves inner from the reveal axis to the
        /// pot-distribute axis, unless it is already there or beyond.
        /// </summary>
        public override void OnPotChainStart(PokerPresentationFsm fsm)
        {
            // Prevents a second PotDistributeBegin/PotAwarded set when the chain already started
            // from the reveal or drain path.
            if (inner == Inner.PotDistributing || inner == Inner.ChipsFlying || inner == Inner.Complete)
                return;
            AdvanceToPotDistributing(fsm);
        }

        /// <summary>
        /// chips-to-winner End event — from ChipsFlying / PotDistributing /
        /// Revealing → Complete.
        /// </summary>
        public override void OnChipsToWinnerEnd(PokerPresentationFsm fsm)
        {
            if (inner == Inner.ChipsFlying)
            {
                AdvanceToComplete(fsm);
                return;
            }
            // Covers a chips end arriving before ChipsFlying; the chain still closes with
            // PotDistributeEnd.
            if (inner == Inner.PotDistributing || inner == Inner.Revealing)
            {
                // No-animation paths (zero pot defensive) — chain still completes.
                AdvanceToComplete(fsm);
            }
        }

        /// <summary>
        /// Entry into the pot-distribute axis. Publishes PotDistributeBegin /
        /// PotAwarded with the available Session info, then advances to ChipsFlying.
        /// </summary>
        void AdvanceToPotDistributing(PokerPresentationFsm fsm)
        {
            // Inner moves even without a session, but then no pot events or ChipsToWinnerBegin
            // follow from here.
            inner = Inner.PotDistributing;
            var sess = fsm.Session;
            if (sess == null) return;
            var winners = sess.WinnerSeats;
            var amounts = sess.WinnerAmounts;
            int pot = sess.Pot;
            var seatsArr = new int[winners.Count];
            for (int i = 0; i < winners.Count; i++) seatsArr[i] = winners[i];
            fsm.Publish(new PotDistributeBegin(seatsArr, pot));
            for (int i = 0; i < seatsArr.Length; i++)
            {
                int seat = seatsArr[i];
                // A winner without an amount entry is awarded 0.
                int amount = amounts != null && i < amounts.Count ? amounts[i] : 0;
                int after = ResolveChipsAfter(sess, seat);
                fsm.Publish(new PotAwarded(seat, amount, after));
            }
            // Advance straight to ChipsFlying — the chips-flying
            // queue anim handles its own pacing.
            AdvanceToChipsFlying(fsm);
        }

        static int ResolveChipsAfter(IGameSession sess, int seat)
        {
            if (sess == null) return -1;
            if (seat == sess.MySeatIndex) return sess.Chips;
            foreach (var rp in sess.OtherPlayers)
                if (rp.SeatIndex == seat) return rp.Chips;
            return -1;
        }

        /// <summary>
        /// Post-distribute step: Publish ChipsToWinnerBegin with winner seats +
        /// pot snapshot, advance inner to ChipsFlying. The matching
        /// ChipsToWinnerEnd comes through OnChipsToWinnerEnd which folds
        /// inner → Complete and Publishes PotDistributeEnd.
        /// </summary>
        void AdvanceToChipsFlying(PokerPresentationFsm fsm)
        {
            inner = Inner.ChipsFlying;
            var sess = fsm.Session;
            if (sess == null)
            {
                // Without a session ChipsToWinnerBegin still goes out, with no seats and pot 0, so
                // the Begin/End pair stays balanced.
                fsm.Publish(new ChipsToWinnerBegin(new int[0], 0));
                return;
            }
            var winners = sess.WinnerSeats;
            var seatsArr = new int[winners.Count];
            for (int i = 0; i < winners.Count; i++) seatsArr[i] = winners[i];
            fsm.Publish(new ChipsToWinnerBegin(seatsArr, sess.Pot));
        }

        /// <summary>
        /// Pot ended: Publish PotDistributeEnd, advance inner to Complete.
        /// </summary>
        void AdvanceToComplete(PokerPresentationFsm fsm)
        {
            // PotDistributeEnd has no guard here; every caller checks Inner first so it is not
            // published twice.
            inner = Inner.Complete;
            fsm.Publish(new PotDistributeEnd());
        }

        public override void OnDuelBadgeEnd(PokerPresentationFsm fsm)
        {
            if (inner == Inner.DuelBadge)
                inner = Inner.Revealing;
        }

        public override void OnPreHandRankDelayBegin(PokerPresentationFsm fsm)
        {
            if (inner == Inner.WaitingForPotChain)
                inner = Inner.PreHandRankDelay;
        }

        public override void OnHandRankRevealBegin(PokerPresentationFsm fsm)
        {
            // PreHandRankDelay may be skipped, so the reveal also starts from WaitingForPotChain.
            if (inner == Inner.PreHandRankDelay || inner == Inner.WaitingForPotChain)
                inner = Inner.HandRankReveal;
        }

        public override void OnPreWinLoseDelayBegin(PokerPresentationFsm fsm)
        {
            if (inner == Inner.HandRankReveal)
                inner = Inner.PreWinLoseDelay;
        }

        public override void OnWinLoseRevealBegin(PokerPresentationFsm fsm)
        {
            if (inner == Inner.PreWinLoseDelay || inner == Inner.HandRankReveal)
                inner = Inner.WinLoseReveal;
        }

        public override void OnPreChipMoveDelayBegin(PokerPresentationFsm fsm)
        {
            if (inner == Inner.WinLoseReveal)
                inner = Inner.PreChipMoveDelay;
        }

        // Per-seat RevealEnd is gated to Inner.Revealing only — the pot-chain
        // Begin event takes over the PotDistributing entry.
        public override void OnRevealComplete(PokerPresentationFsm fsm, int seat, HandRanking rank, string desc)
        {
            // Only Inner.Revealing accepts per-seat RevealEnd.
            if (inner != Inner.Revealing) return;
            fsm.Publish(new RevealEnd(seat, rank, desc));
            revealedSeats.Add(seat);
            revealComplete++;
            // revealExpected 0 means no seat list was built, e.g. no session, so the first rank
            // event ends the reveals.
            if (revealExpected == 0 || revealComplete >= revealExpected)
            {
                inner = Inner.WaitingForPotChain;
                // Fire-and-forget abstract End once all reveals are in.
                fsm.Publish(new ShowdownEnd());
                // Without a Session the pot-chain Begin event will not arrive.
                // Advance inner directly.
                if (fsm.Session == null)
                    AdvanceToPotDistributing(fsm);
            }
        }

        /// <summary>
        /// Publish RevealEnd for every active seat whose reveal has not completed yet.
        /// </summary>
        void CompletePendingRevealEnds(PokerPresentationFsm fsm)
        {
            var sess = fsm.Session;
            if (sess == null) return;
            // Seats that have already revealed are skipped; only the rest get RevealEnd here.
            for (int i = 0; i < activeSeats.Count; i++)
            {
                int seat = activeSeats[i];
                if (revealedSeats.Contains(seat)) continue;
                HandRanking rank = seat == sess.MySeatIndex ? sess.HandRank : ResolveSeatHandRank(sess, seat);
                string desc = seat == sess.MySeatIndex ? sess.HandDescription : ResolveSeatHandDesc(sess, seat);
                fsm.Publish(new RevealEnd(seat, rank, desc));
            }
            // Counter set to the full list so later rank events are ignored once Inner leaves
            // Revealing.
            revealComplete = activeSeats.Count;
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

        public override void Enter(PokerPresentationFsm fsm)
        {
            // Without a session no duel badge is shown, so reveals start at once.
            inner = fsm.Session != null ? Inner.DuelBadge : Inner.Revealing;
            revealComplete = 0;
            activeSeats.Clear();
            revealedSeats.Clear();
            revealExpected = 0;

            // PhaseEnter is purely structural notification; Showdown.Inner
            // starts at DuelBadge and waits for OnDuelBadgeEnd.
            fsm.Publish(new PhaseEnter(RoundPhase.Showdown));

            var sess = fsm.Session;
            if (sess == null) return;

            if (!sess.Folded) activeSeats.Add(sess.MySeatIndex);
            foreach (var rp in sess.OtherPlayers)
                if (!rp.Folded) activeSeats.Add(rp.SeatIndex);
            revealExpected = activeSeats.Count;

            fsm.Publish(new ShowdownBegin(activeSeats.ToArray()));
            for (int i = 0; i < activeSeats.Count; i++)
                fsm.Publish(new RevealBegin(activeSeats[i]));

            // No reveals expected: advance to the pot chain directly so the
            // round does not stall.
            if (revealExpected == 0)
                AdvanceToPotDistributing(fsm);
        }

        public override void Exit(PokerPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Showdown));
        }
    }
}
