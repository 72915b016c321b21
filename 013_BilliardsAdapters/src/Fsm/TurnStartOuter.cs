/*
 * Outer state for the TurnStart phase; Enter and Exit publish PhaseEnter and PhaseExit for
 * TurnStart through the FSM, which forwards them to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class TurnStartOuter : BilliardsOuterStateBase
    {
        public override string Name => "TurnStart";
        public override BilliardPhase Phase => BilliardPhase.TurnStart;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.TurnStart));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.TurnStart));
    }
}
