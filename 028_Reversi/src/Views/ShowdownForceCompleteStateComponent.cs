/*
 * When Showdown is exited, asks the board to settle every disc; exits from other phases are
 * ignored.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// Showdown の強制完了。
    /// Showdown 離脱時に盤上の石を確定表示する。
    /// </summary>
    public sealed class ShowdownForceCompleteStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            Subscribe<PhaseExit>(OnPhaseExit);
        }

        private void OnPhaseExit(PhaseExit ev)
        {
            if (ev.Phase != ReversiPhase.Showdown) return;
            Presenter.Board.SettleAllDiscs();
        }
    }
}
