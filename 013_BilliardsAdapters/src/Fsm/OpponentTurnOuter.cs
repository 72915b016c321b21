/*
 * Outer state whose name and phase are both AITurn; Enter and Exit publish PhaseEnter and
 * PhaseExit for AITurn, which the FSM forwards to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class OpponentTurnOuter : BilliardsOuterStateBase
    {
        public override string Name => "AITurn";
        public override BilliardPhase Phase => BilliardPhase.AITurn;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.AITurn));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.AITurn));
    }
}
