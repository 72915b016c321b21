/*
 * Outer state for the Resolving phase; Enter and Exit publish PhaseEnter and PhaseExit for
 * Resolving through the FSM, which forwards them to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class ResolvingOuter : BilliardsOuterStateBase
    {
        public override string Name => "Resolving";
        public override BilliardPhase Phase => BilliardPhase.Resolving;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.Resolving));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.Resolving));
    }
}
