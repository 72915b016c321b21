/*
 * Terminal outer state for a finished round: it reports Finished as its phase with a fixed inner
 * name and only publishes PhaseEnter on entry and PhaseExit on exit.
 */
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Closed terminal shell.
    /// </summary>
    public sealed class ClosedOuter : PokerOuterStateBase
    {
        public override string Name             => "Closed";
        public override string CurrentInnerName => "Final";
        public override RoundPhase Phase        => RoundPhase.Finished;
        public override void Enter(PokerPresentationFsm fsm) => fsm.Publish(new PhaseEnter(RoundPhase.Finished));
        public override void Exit (PokerPresentationFsm fsm) => fsm.Publish(new PhaseExit (RoundPhase.Finished));
    }
}
