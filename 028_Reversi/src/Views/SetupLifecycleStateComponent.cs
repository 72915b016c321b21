/*
 * When Setup is entered, clears the centre badge and disables board input, so nothing shown or
 * armed before carries into the new setup.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// Setup 境界。Setup 到達時に中央バッジを消し、入力許可を閉じる。
    /// </summary>
    public sealed class SetupLifecycleStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Setup) return;
                Presenter.Badge.Clear();
                Presenter.Input.Disarm();
            });
        }
    }
}
