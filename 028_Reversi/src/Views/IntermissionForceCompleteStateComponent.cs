/*
 * When the phase leaves Intermission, snaps every disc to its final pose, which stops any spawn or
 * flip still running.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// intermission 退場時に、未完了の石演出を SettleAllDiscs で確定するだけの演出。
    /// </summary>
    public sealed class IntermissionForceCompleteStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            this.Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != ReversiPhase.Intermission)
                {
                    return;
                }

                this.Presenter.Board.SettleAllDiscs();
            });
        }
    }
}
