/*
 * Plays one pass. It publishes the same turn-start events a move would, then shows "<color> pass"
 * on the central badge for a fixed time before publishing the end events.
 */
using Reversi.Adapters.Fsm;
using Reversi.Logic;

namespace Reversi.Views
{
    /// <summary>
    /// パス 1 件の演出: TurnBegin / TurnIntroBegin / TurnIntroEnd / PassBadgeBegin を送出し、黒/白のパスを中央バッジに
    /// 一定時間表示した後で PassBadgeEnd / TurnEnd を送出する。
    /// </summary>
    public sealed class PlayingPassFlowStateComponent : StateComponentBase
    {
        /// <summary>
        /// How long, in seconds, the pass text stays on the central badge before the end events are
        /// published.
        /// </summary>
        private const float PassBadgeHoldSec = 0.8f;

        protected override void OnBind()
        {
        }

        /// <summary>
        /// The four start events are published synchronously, in the order shown, before the badge
        /// appears.
        /// </summary>
        public void Run(int color, bool isOpponent)
        {
            DiscColor passColor = ToDiscColor(color);
            this.Bus.Publish(new TurnBegin(passColor, isOpponent));
            this.Bus.Publish(new TurnIntroBegin(passColor));
            this.Bus.Publish(new TurnIntroEnd(passColor));
            this.Bus.Publish(new PassBadgeBegin(passColor));

            // Color 1 picks the black label, and any other value picks the white label.
            string key = color == 1 ? "black_label" : "white_label";

            string passText = L10n.T(key) + " " + L10n.T("pass_label");

            this.Presenter.Badge.ShowTransient(passText, PassBadgeHoldSec, () =>
            {
                this.Bus.Publish(new PassBadgeEnd(passColor));
                // TurnEnd is sent with true here, where the move path in
                // PlayingPlaceFlowStateComponent sends false.
                this.Bus.Publish(new TurnEnd(passColor, true));
            });
        }
    }
}
