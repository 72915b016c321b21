/*
 * When the phase enters Playing, clears the central badge so text left from the previous phase
 * does not stay on screen.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// playing の入場演出。前の段階で残った中央バッジを消す。
    /// </summary>
    public sealed class PlayingLifecycleStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            this.Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Playing)
                {
                    return;
                }

                this.Presenter.Badge.Clear();
            });
        }
    }
}
