/*
 * When the phase leaves Playing, stops any move animation that is still running (which also
 * settles the discs), turns off turn input without its end event, and clears the hints and the
 * central badge.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// playing 退場時の演出: 進行中の置き演出を中断して石を確定し、入力受付を解除して
    /// hint と中央バッジを消す。
    /// </summary>
    public sealed class PlayingForceCompleteStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            this.Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != ReversiPhase.Playing)
                {
                    return;
                }

                // The flow components are looked up on this same GameObject. If one is not there,
                // its step is skipped.
                this.GetComponent<PlayingPlaceFlowStateComponent>()?.Cancel();
                this.GetComponent<PlayingTurnFlowStateComponent>()?.DisarmSilent();
                this.Presenter.Board.ClearHints();
                this.Presenter.Badge.Clear();
            });
        }
    }
}
