/*
 * When Waiting is entered, disables board input and clears placement hints, so no moves can be
 * taken while waiting; other phases are ignored.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// Waiting 境界。Waiting 到達時に入力を閉じ、置ける場所ヒントを消す。
    /// </summary>
    public sealed class WaitingLifecycleStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            // Waiting 到達では入力を閉じる
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Waiting) return;
                Presenter.Input.Disarm();
                Presenter.Board.ClearHints();
            });
        }
    }
}
