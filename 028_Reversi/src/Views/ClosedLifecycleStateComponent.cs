/*
 * When the phase enters Closed, stops accepting board input, removes the hint markers, and snaps
 * every disc to its final pose; repeating this gives the same result.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// closed の入場演出。入力を解除し、hint を消して進行中の石演出を確定状態にする (冪等)。
    /// </summary>
    public sealed class ClosedLifecycleStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            this.Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Closed)
                {
                    return;
                }

                this.Presenter.Input.Disarm();
                this.Presenter.Board.ClearHints();
                this.Presenter.Board.SettleAllDiscs();
            });
        }
    }
}
