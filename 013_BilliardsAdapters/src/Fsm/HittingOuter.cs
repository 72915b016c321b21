/*
 * Outer state for the Hitting phase; Enter and Exit publish PhaseEnter and PhaseExit for Hitting
 * through the FSM, which forwards them to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class HittingOuter : BilliardsOuterStateBase
    {
        public override string Name => "Hitting";
        public override BilliardPhase Phase => BilliardPhase.Hitting;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.Hitting));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.Hitting));
    }
}
