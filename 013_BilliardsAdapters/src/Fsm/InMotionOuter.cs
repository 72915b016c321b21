/*
 * Outer state for the InMotion phase; Enter and Exit publish PhaseEnter and PhaseExit for InMotion
 * through the FSM, which forwards them to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class InMotionOuter : BilliardsOuterStateBase
    {
        public override string Name => "InMotion";
        public override BilliardPhase Phase => BilliardPhase.InMotion;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.InMotion));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.InMotion));
    }
}
