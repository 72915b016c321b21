/*
 * Drives the Bet phase's inner sub-state from presentation callbacks and turns them into bus
 * events on the fsm. Enter or EnterResumed resets the state, and the bet-button reveal callbacks
 * move it from the intro to a state chosen by the current actor. OnCurrentActorChange retargets
 * that state and publishes TurnEnd for the previous actor before TurnBegin for the next. While any
 * per-seat chip animation is pending the state stays ChipAnimating and holds back actor changes
 * until the last one ends. ForceComplete closes any open turn and jumps to BetRoundEnd.
 */
using System.Collections.Generic;
using Minigame.Shell.Fsm;
using UnityEngine;
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Bet OUTER state shell. Inner states:
    ///   BetTimeIntro → BetButtonReveal → BetPlacing (self turn) / WaitingTurn (other seat)
    ///   ↔ ChipAnimating → BetRoundEnd.
    /// </summary>
    public sealed class BetOuter : PokerOuterStateBase
    {
        private Inner inner;
        /// <summary>
        /// Seat whose TurnBegin has been published without a matching TurnEnd; -1 means none.
        /// </summary>
        private int activeTurnSeat = -1;
        // Inner state to return to when the last chip animation ends.
        private Inner innerBeforeChipAnim = Inner.WaitingTurn;

        // Pending chip animations per seat: OnChipPlaceAnimBegin 存入 amount；OnChipPlaceAnimEnd 移除。
        // 只有在最後一筆回調時才處理轉換。
        private readonly Dictionary<int, int> pendingChipAnimEndAmounts = new Dictionary<int, int>();

        // 當 OnCurrentActorChange 在 chip anim 期間抵達時，暫存下一內層狀態，最後一筆動畫結束時套用。
        private Inner? pendingInnerAfterChipAnim;

        /// <summary>
        /// Publishes a Begin/End pair for the increase only, back to back: prev 20 and next 50
        /// publish amount 30, while next equal to or below prev only logs.
        /// </summary>
        public override void OnPlayerCurrentBetChange(PokerPresentationFsm fsm, int seat, int prev, int next)
        {
            // 只處理增加方向。
            if (next <= prev) {
                UnityEngine.Debug.Log(string.Format(
                    "[BetOuter.BetPlace] skip non-increase seat={0} prev={1} next={2}",
                    seat, prev, next));
                return;
            }
            int delta = next - prev;
            UnityEngine.Debug.Log(string.Format(
                "[BetOuter.BetPlace] PUBLISH BetPlaceBegin/End seat={0} amount={1} (prev={2} → next={3})",
                seat, delta, prev, next));
            fsm.Publish(new BetPlaceBegin(seat, delta));
            fsm.Publish(new BetPlaceEnd(seat, delta));
        }

        public override void OnChipPlaceAnimBegin(PokerPresentationFsm fsm, int seat, int amount)
        {
            // Keyed by seat, so a second Begin for a seat already pending overwrites its amount
            // and one End for that seat clears it.
            pendingChipAnimEndAmounts[seat] = amount;
            // Only the first overlapping animation records the state to return to; later ones
            // would otherwise save ChipAnimating itself.
            if (inner != Inner.ChipAnimating)
            {
                innerBeforeChipAnim = inner;
                inner = Inner.ChipAnimating;
            }
        }

        public override void OnChipPlaceAnimEnd(PokerPresentationFsm fsm, int seat, int amount)
        {
            pendingChipAnimEndAmounts.Remove(seat);
            // The state changes only once no seat is pending; an End for a seat that was not
            // pending still reaches this check.
            if (pendingChipAnimEndAmounts.Count > 0) return;

            if (inner == Inner.ChipAnimating)
            {
                if (pendingInnerAfterChipAnim.HasValue) {
                    inner = pendingInnerAfterChipAnim.Value;
                    pendingInnerAfterChipAnim = null;
                } else {
                    inner = innerBeforeChipAnim;
                }
            }
        }

        public override void ForceComplete(PokerPresentationFsm fsm)
        {
            // Closes the open turn so its TurnBegin is paired with a TurnEnd before the round is
            // forced to its end.
            if (activeTurnSeat >= 0)
            {
                fsm.Publish(new TurnEnd(activeTurnSeat));
                activeTurnSeat = -1;
            }
            pendingChipAnimEndAmounts.Clear();
            pendingInnerAfterChipAnim = null;
            inner = Inner.BetRoundEnd;
        }

        public override void OnBetButtonRevealBegin(PokerPresentationFsm fsm)
        {
            if (inner == Inner.BetTimeIntro) {
                inner = Inner.BetButtonReveal;
            }
        }

        public override void OnBetButtonRevealEnd(PokerPresentationFsm fsm)
        {
            // Also accepts the intro, so a reveal end that arrives without its begin still
            // resolves from the session.
            if (inner == Inner.BetButtonReveal || inner == Inner.BetTimeIntro) {
                ResolveInnerFromCurrentActor(fsm);
            }
        }

        /// <summary>
        /// Example: with MySeatIndex 2, actor 2 gives BetPlacing, actor 4 gives WaitingTurn and -1
        /// gives BetRoundEnd; a missing session gives TurnEntry.
        /// </summary>
        private void ResolveInnerFromCurrentActor(PokerPresentationFsm fsm)
        {
            var session = fsm.Session;
            if (session == null) {
                inner = Inner.TurnEntry;
                return;
            }
            int currentActor = session.CurrentActor;
            int mySeat = session.MySeatIndex;
            if (currentActor == -1) {
                inner = Inner.BetRoundEnd;
                return;
            }
            if (currentActor == mySeat) {
                inner = Inner.BetPlacing;
                return;
            }
            inner = Inner.WaitingTurn;
        }

        public override void OnCurrentActorChange(
            PokerPresentationFsm fsm, int prev, int next, int mySeat,
            string newActorDecisionId, string newActorDecisionType)
        {
            // During intro or reveal the state is left alone and resolved later from the session
            // by OnBetButtonRevealEnd; the turn events below are still published.
            bool preserveInnerForLegacyReveal =
                inner == Inner.BetTimeIntro ||
                inner == Inner.BetButtonReveal;

            bool chipAnimInFlight = inner == Inner.ChipAnimating;

            Inner next_inner =
                next == -1     ? Inner.BetRoundEnd :
                next == mySeat ? Inner.BetPlacing  :
                                 Inner.WaitingTurn;

            if (!preserveInnerForLegacyReveal)
            {
                // While chips animate, the target is stored both as the pending state and as the
                // return state, so the last animation End applies it.
                if (chipAnimInFlight)
                {
                    pendingInnerAfterChipAnim = next_inner;
                    innerBeforeChipAnim = next_inner;
                } else {
                    inner = next_inner;
                }
            }

            // Pair TurnEnd(prev) → TurnBegin(next).
            if (prev >= 0)
            {
                fsm.Publish(new TurnEnd(prev));
                // Clears the open seat only when it is the one ending, so a prev that differs
                // leaves the other open turn recorded.
                if (activeTurnSeat == prev) activeTurnSeat = -1;
            }
            if (next >= 0)
            {
                fsm.Publish(new TurnBegin(next, newActorDecisionId, newActorDecisionType));
                activeTurnSeat = next;
            }
        }

        public override string Name               => "Bet";
        public override string CurrentInnerName   => inner.ToString();
        public override RoundPhase Phase          => RoundPhase.Bet;

        public override void Enter(PokerPresentationFsm fsm)
        {
            // Without a session the intro is skipped and the state starts at TurnEntry.
            inner = fsm.Session != null ? Inner.BetTimeIntro : Inner.TurnEntry;
            activeTurnSeat = -1;
            pendingChipAnimEndAmounts.Clear();
            pendingInnerAfterChipAnim = null;
            fsm.Publish(new PhaseEnter(RoundPhase.Bet));
        }

        // Resumed mid-Bet: derive the inner state from the current actor snapshot.
        public override void EnterResumed(PokerPresentationFsm fsm)
        {
            int actor  = fsm.Session?.CurrentActor  ?? -1;
            int mySeat = fsm.Session?.MySeatIndex   ?? -1;
            if (actor < 0) {
                inner = Inner.BetRoundEnd;
            } else if (actor == mySeat) {
                inner = Inner.BetPlacing;
            } else {
                inner = Inner.WaitingTurn;
            }
            // Records the actor as the open turn without publishing TurnBegin, so a later actor
            // change or ForceComplete still publishes its TurnEnd; with no session actor is -1,
            // which also gives BetRoundEnd.
            activeTurnSeat = actor;
            pendingChipAnimEndAmounts.Clear();
            pendingInnerAfterChipAnim = null;
            fsm.Publish(new PhaseEnter(RoundPhase.Bet));
        }

        public override void Exit(PokerPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Bet));
        }

        /// <summary>
        /// TurnEntry is set in this class only when the fsm has no Session.
        /// </summary>
        public enum Inner { BetTimeIntro, BetButtonReveal, TurnEntry, BetPlacing, WaitingTurn, ChipAnimating, BetRoundEnd }
    }
}
