/*
 * Tracks which of four presentation steps the client is showing between the end of one round and
 * the start of the next, as the Outer state for the Intermission phase. Enter resets Inner to
 * ResolveDisplay and publishes PhaseEnter, and Exit publishes PhaseExit. Each Begin callback moves
 * Inner to its own step. Of the End callbacks, only CardSweep's advances Inner, to WaitingNext,
 * and ForceComplete jumps straight there.
 */
using Blackjack.Logic;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// Intermission Outer state — RoundEnd 〜 次 round 開始までの間、本クライアントがいる Outer。
    /// resolve display / chip 集約 / card sweep / waiting next の 4 演出を Inner として順次追う。
    /// <c>ForceComplete</c> では WaitingNext に確定する。
    /// </summary>
    public sealed class IntermissionOuter : BlackjackOuterStateBase
    {
        private enum Inner { ResolveDisplay, ChipAnimation, CardSweep, WaitingNext }
        private Inner inner;

        public override string Name => "Intermission";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.Intermission;

        public override void Enter(BlackjackPresentationFsm fsm)
        {
            inner = Inner.ResolveDisplay;
            fsm.Publish(new PhaseEnter(RoundPhase.Intermission));
        }
        public override void Exit(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Intermission));
        }

        public override void OnResolveDisplayBegin(BlackjackPresentationFsm fsm) { SetInner(Inner.ResolveDisplay); }
        /// <summary>
        /// The resolve-display and chip-animation End callbacks leave Inner unchanged, so it stays
        /// on that step until the next Begin moves it on.
        /// </summary>
        public override void OnResolveDisplayEnd(BlackjackPresentationFsm fsm) { }

        public override void OnChipAnimationBegin(BlackjackPresentationFsm fsm) { SetInner(Inner.ChipAnimation); }
        public override void OnChipAnimationEnd(BlackjackPresentationFsm fsm) { }

        public override void OnCardSweepBegin(BlackjackPresentationFsm fsm) { SetInner(Inner.CardSweep); }
        public override void OnCardSweepEnd(BlackjackPresentationFsm fsm)
        {
            // The guard keeps a late sweep End from jumping to WaitingNext once another Begin, for
            // example a new ResolveDisplay, has already moved Inner elsewhere.
            if (inner == Inner.CardSweep) SetInner(Inner.WaitingNext);
        }

        public override void ForceComplete(BlackjackPresentationFsm fsm) { SetInner(Inner.WaitingNext); }

        private void SetInner(Inner next)
        {
            // Repeated calls for the current step are ignored, so only real changes are logged.
            if (inner == next) return;
            BlackjackPresentationFsm.Log($"[FSM] Intermission.Inner {inner} → {next}");
            inner = next;
        }
    }
}
