/*
 * Two outer phase states for the presentation state machine. Closed closes the round and stays in
 * its final inner state. Intermission walks an inner sequence: score board, opponent swap display,
 * continue choice, then waiting. Each inner step moves on only when its matching end callback
 * arrives while that step is current, so late or repeated callbacks are ignored. ForceComplete
 * jumps straight to Complete and publishes end events only for the displays that were still open.
 */
namespace Reversi.Adapters.Fsm
{
    /// <summary>
    /// closed phase: round を閉じて最終状態に留まる。
    /// </summary>
    public sealed class ClosedOuter : ReversiOuterStateBase
    {
        public override string Name => "Closed";
        public override string CurrentInnerName => "Final";
        public override ReversiPhase Phase => ReversiPhase.Closed;

        /// <summary>
        /// CloseRound runs before PhaseEnter is published, so listeners of the enter event are
        /// reached only after the round has been closed.
        /// </summary>
        public override void Enter(ReversiPresentationFsm fsm)
        {
            fsm.CloseRound();
            fsm.Publish(new PhaseEnter(ReversiPhase.Closed));
        }

        public override void Exit(ReversiPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(ReversiPhase.Closed));
        }
    }

    /// <summary>
    /// intermission phase: スコア表示 → 相手入替演出 → 継続選択 → 次 round 待ち。
    /// </summary>
    public sealed class IntermissionOuter : ReversiOuterStateBase
    {
        internal enum Inner
        {
            ShowingScore,
            OpponentSwapDisplay,
            ChoosingNext,
            WaitingNext,
            Complete,
        }

        /// <summary>
        /// inner is the current step of the sequence. swapOpen and choiceOpen record that a Begin
        /// was published and its End has not yet arrived; ForceComplete relies on them.
        /// </summary>
        Inner inner;
        bool swapOpen;
        bool choiceOpen;

        public override string Name => "Intermission";
        public override ReversiPhase Phase => ReversiPhase.Intermission;
        public override string CurrentInnerName => inner.ToString();

        public override void Enter(ReversiPresentationFsm fsm)
        {
            // Resetting all three state fields here means a re-entered intermission starts again
            // from the score board with no open flags left over from the last visit.
            inner = Inner.ShowingScore;
            swapOpen = false;
            choiceOpen = false;
            fsm.Publish(new PhaseEnter(ReversiPhase.Intermission));
            fsm.Publish(new ScoreBoardBegin());
        }

        public override void OnScoreBoardEnd(ReversiPresentationFsm fsm)
        {
            // Guard: a score board end that arrives in any other step, including after
            // ForceComplete, changes nothing.
            if (inner != Inner.ShowingScore) return;
            inner = Inner.OpponentSwapDisplay;
            swapOpen = true;
            fsm.Publish(new OpponentSwapBegin());
        }

        public override void OnOpponentSwapEnd(ReversiPresentationFsm fsm)
        {
            if (inner != Inner.OpponentSwapDisplay) return;
            swapOpen = false;
            inner = Inner.ChoosingNext;
            choiceOpen = true;
            fsm.Publish(new ContinueChoiceBegin());
        }

        public override void OnContinueChoiceEnd(ReversiPresentationFsm fsm)
        {
            if (inner != Inner.ChoosingNext) return;
            choiceOpen = false;
            // WaitingNext publishes nothing, and this state never leaves it by itself; only an
            // outer phase change or ForceComplete does.
            inner = Inner.WaitingNext;
        }

        public override void Exit(ReversiPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(ReversiPhase.Intermission));
        }

        public override void ForceComplete(ReversiPresentationFsm fsm)
        {
            // The open displays are captured before the reset. For example, when forced during
            // OpponentSwapDisplay, wasScore and wasChoice are false and wasSwap is true, so only
            // OpponentSwapEnd is published.
            bool wasScore = inner == Inner.ShowingScore;
            bool wasSwap = swapOpen;
            bool wasChoice = choiceOpen;
            // The state becomes Complete before anything is published. If an end event leads back
            // into OnScoreBoardEnd or a similar handler, that handler's guard sees Complete and
            // returns.
            inner = Inner.Complete;
            swapOpen = false;
            choiceOpen = false;

            if (wasScore) fsm.Publish(new ScoreBoardEnd());
            if (wasSwap) fsm.Publish(new OpponentSwapEnd());
            if (wasChoice) fsm.Publish(new ContinueChoiceEnd());
        }
    }
}
