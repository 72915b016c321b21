/*
 * Serves both end phases with one outer state: the phase given to the constructor sets Phase and
 * Name, and Enter and Exit publish it. Any phase other than Win is named Lose.
 */
namespace Billiards.Adapters.Fsm
{
    public sealed class GameOverOuter : BilliardsOuterStateBase
    {
        private readonly BilliardPhase _phase;

        public GameOverOuter(BilliardPhase phase)
        {            _phase = phase;        }

        public override string Name => _phase == BilliardPhase.Win ? "Win" : "Lose";
        public override BilliardPhase Phase => _phase;

        public override void Enter(BilliardsPresentationFsm fsm) => fsm.Publish(new PhaseEnter(_phase));
        public override void Exit(BilliardsPresentationFsm fsm)  => fsm.Publish(new PhaseExit(_phase));
    }
}
