/*
 * Outer state for Matchmaking, where Begin starts the FSM; Enter and Exit publish PhaseEnter and
 * PhaseExit for Matchmaking, which the FSM forwards to its phase events.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class MatchmakingOuter : BilliardsOuterStateBase
    {
        public override string Name => "Matchmaking";
        public override BilliardPhase Phase => BilliardPhase.Matchmaking;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(BilliardPhase.Matchmaking));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(BilliardPhase.Matchmaking));
    }
}
