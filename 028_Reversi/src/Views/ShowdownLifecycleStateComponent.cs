/*
 * On entering Showdown, disarms turn input through the sibling turn-flow component, if present,
 * without publishing InputAcceptEnd, then clears hints and hides the selector frame.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// Showdown 到達時の後始末。入力を閉じ、ヒントと選択枠を消す。
    /// </summary>
    public sealed class ShowdownLifecycleStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Showdown) return;
                GetComponent<PlayingTurnFlowStateComponent>()?.DisarmSilent();
                Presenter.Board.ClearHints();
                Presenter.Board.Selector.SetVisible(false);
            });
        }
    }
}
