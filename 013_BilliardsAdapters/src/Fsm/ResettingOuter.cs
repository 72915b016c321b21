/*
 * Outer state for the Resetting phase; Enter and Exit publish PhaseEnter and PhaseExit for
 * Resetting through the FSM, which forwards them to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class ResettingOuter : BilliardsOuterStateBase
    {
        public override string Name => "Resetting";
        public override BilliardPhase Phase => BilliardPhase.Resetting;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.Resetting));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.Resetting));
    }
}
