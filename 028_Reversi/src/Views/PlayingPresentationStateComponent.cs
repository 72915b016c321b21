/*
 * Keeps the Playing-phase board visuals in step with turn events: the selector frame takes the
 * colour carried by TurnBegin, and placement hints are cleared when a turn ends.
 */
using Reversi.Adapters.Fsm;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Playing の常設表示。
    /// - TurnBegin で手番色に応じて選択枠 (Selector) の色を切り替える。
    /// - ターン終了で置ける場所ヒントを消す。
    /// </summary>
    public sealed class PlayingPresentationStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            Subscribe<TurnBegin>(OnTurnBegin);
            Subscribe<TurnEnd>(_ => OnTurnEnd());
        }

        // TurnBegin → 手番色で選択枠表示。
        private void OnTurnBegin(TurnBegin ev)
        {
            Presenter.Board.Selector.SetColor(ev.Color);
        }

        private void OnTurnEnd()
        {
            Presenter.Board.ClearHints();
        }
    }
}
