using Baccarat.Logic;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Closed Outer state。ゲーム終了トポロジ。Stopping / Detached の薄い反映。
    /// 実質的なシーン teardown は別経路で行われる (= この Outer は視覚上の状態を反映するのみ)。
    /// </summary>
    public sealed class ClosedOuter : BaccaratOuterStateBase
    {
        /// <summary>
        /// No inner progression; the name is fixed.
        /// </summary>
        public override string Name => "Closed";
        public override string CurrentInnerName => "Final";
        public override RoundPhase Phase => RoundPhase.Finished;

        /// <summary>
        /// Publishes only enter and exit events; teardown happens elsewhere.
        /// </summary>
        public override void Enter(BaccaratPresentationFsm fsm) => fsm.Publish(new PhaseEnter(RoundPhase.Finished));
        public override void Exit(BaccaratPresentationFsm fsm) => fsm.Publish(new PhaseExit(RoundPhase.Finished));
    }
}
