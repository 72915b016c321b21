/*
 * When Setup is exited, stops the initial-disc loop and board intro on sibling components, if
 * present, and then asks the board to settle every disc, so interrupted animations still end on a
 * finished board.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// Setup の強制完了。
    /// Setup 離脱時に未完了の初期配置ループ・盤イントロ演出を打ち切り、盤上の石を確定表示する。
    /// </summary>
    public sealed class SetupForceCompleteStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            Subscribe<PhaseExit>(OnPhaseExit);
        }

        private void OnPhaseExit(PhaseExit ev)
        {
            if (ev.Phase != ReversiPhase.Setup) return;
            GetComponent<SetupInitialDiscFlowStateComponent>()?.Cancel();
            GetComponent<SetupPresentationStateComponent>()?.CancelIntro();
            Presenter.Board.SettleAllDiscs();
        }
    }
}
