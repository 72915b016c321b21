/*
 * Shows an opponent change on the central badge, with the localized label on the first line and
 * the new name on the second. onDone is passed through to the badge, which calls it when it is
 * done.
 */
using System;

namespace Reversi.Views
{
    /// <summary>
    /// 対戦相手交代の表示: 中央バッジにラベルと新しい相手名を出し、終了時にコールバックを呼ぶ。
    /// </summary>
    public sealed class IntermissionOpponentSwapStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
        }

        public void Show(string newOpponentName, Action onDone)
        {
            string text = L10n.T("opponent_swap_label");

            // Any null newOpponentName becomes an empty second line in the badge text.
            this.Presenter.Badge.Show(text + "\n" + newOpponentName, onDone);
        }
    }
}
