/*
 * Opens and closes board input for one turn when called. Arm records the colour, publishes
 * InputAcceptBegin, enables input and shows the hints. The armed flag lets CloseWithEnd publish
 * InputAcceptEnd at most once per Arm, while DisarmSilent closes input without any event.
 */
using System.Collections.Generic;
using Reversi.Adapters.Fsm;
using Reversi.Logic;

namespace Reversi.Views
{
    /// <summary>
    /// Playing 主軸 = 入力許可の配線。
    /// - Arm = 自分の番をボード入力に開通し、置ける場所ヒントを表示する。
    /// - CloseWithEnd = 開通中なら入力を閉じて InputAcceptEnd を通知する。
    /// - DisarmSilent = 通知なしで入力を閉じる。
    /// </summary>
    public sealed class PlayingTurnFlowStateComponent : StateComponentBase
    {
        private bool armed;
        private DiscColor armedColor;

        protected override void OnBind()
        {
        }

        public void Arm(int color, IReadOnlyList<int> legalCells)
        {
            armed = true;
            // The int is cast straight to DiscColor, so callers must use DiscColor's numbering.
            armedColor = ToDiscColor(color);
            Bus.Publish(new InputAcceptBegin(armedColor));
            Presenter.Input.Arm(armedColor);
            Presenter.Board.ShowHints(legalCells, armedColor);
        }

        public void CloseWithEnd()
        {
            if (!armed) return;
            armed = false;
            Presenter.Input.Disarm();
            Bus.Publish(new InputAcceptEnd(armedColor));
        }

        public void DisarmSilent()
        {
            armed = false;
            Presenter.Input.Disarm();
        }
    }
}
