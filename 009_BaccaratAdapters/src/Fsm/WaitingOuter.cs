using Baccarat.Logic;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Waiting Outer state。接続直後の空室待機 + round 完了直後の戻り局面。
    /// 表示される MatchingOverlay は別 mux 系統の責務 (= 本 Outer は shared event publish のみ)。
    /// </summary>
    public sealed class WaitingOuter : BaccaratOuterStateBase
    {
        public override string Name => "Waiting";
        public override string CurrentInnerName => "Idle";
        public override RoundPhase Phase => RoundPhase.Waiting;

        public override void Enter(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Waiting));
            // MatchingDisplayBegin is paired with MatchingDisplayEnd in Exit.
            fsm.Publish(new MatchingDisplayBegin());
        }

        public override void Exit(BaccaratPresentationFsm fsm)
        {
            // Closed before PhaseExit, the reverse of the Enter order.
            fsm.Publish(new MatchingDisplayEnd());
            fsm.Publish(new PhaseExit(RoundPhase.Waiting));
        }
    }
}
