/*
 * Outer state for the Pause phase; Enter and Exit publish PhaseEnter and PhaseExit for Pause
 * through the FSM, which forwards them to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class PauseOuter : BilliardsOuterStateBase
    {
        public override string Name => "Pause";
        public override BilliardPhase Phase => BilliardPhase.Pause;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.Pause));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.Pause));
    }
}
