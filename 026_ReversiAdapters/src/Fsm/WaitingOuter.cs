/*
 * Holds the Waiting phase state with a single flag for whether the matching display is showing,
 * and reports its inner name as MatchingDisplay or Idle from that flag.
 */
namespace Reversi.Adapters.Fsm
{
    /// <summary>Waiting Outer: Opponent 待機。</summary>
    public sealed class WaitingOuter : ReversiOuterStateBase
    {
        public override string Name => "Waiting";
        public override string CurrentInnerName => matchingOpen ? "MatchingDisplay" : "Idle";
        public override ReversiPhase Phase => ReversiPhase.Waiting;

        private bool matchingOpen = false;

        public override void Enter(ReversiPresentationFsm fsm)
        {
            // Reset on each entry so that an earlier display is not treated as still open.
            matchingOpen = false;
            fsm.Publish(new PhaseEnter(ReversiPhase.Waiting));
        }

        /// <summary>
        /// MatchingDisplayBegin = mid-Waiting の match 待機演出開始マーカー。
        /// </summary>
        public override void OnMatchingDisplayBegin(ReversiPresentationFsm fsm)
        {
            matchingOpen = true;
        }

        public override void Exit(ReversiPresentationFsm fsm) => fsm.Publish(new PhaseExit(ReversiPhase.Waiting));

        public override void ForceComplete(ReversiPresentationFsm fsm)
        {
            // Only an open display gets a MatchingDisplayEnd, and clearing the flag first means a
            // second ForceComplete publishes nothing.
            if (matchingOpen)
            {
                matchingOpen = false;
                fsm.Publish(new MatchingDisplayEnd());
            }
        }
    }
}
