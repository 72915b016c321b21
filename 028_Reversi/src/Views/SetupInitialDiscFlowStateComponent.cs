/*
 * Places the four opening discs one after another in a coroutine started by InitialDiscPlaceBegin.
 * It publishes DiscPlaceBegin and DiscPlaceEnd around each board spawn and InitialDiscPlaceEnd
 * after the last one. A new begin event cancels any loop already running, so only one loop places
 * discs at a time.
 */
using System.Collections;
using Reversi.Adapters.Fsm;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Setup 主軸 = 初期配置ループ。
    /// 4 枚を順に DiscPlaceBegin/End で挟んで配置し、全て終えたら InitialDiscPlaceEnd を通知する。
    /// Cancel で走りかけのループを打ち切る（その場合 InitialDiscPlaceEnd は通知しない）。
    /// </summary>
    public sealed class SetupInitialDiscFlowStateComponent : StateComponentBase
    {
        // 標準手順の初期配置（セル 0..63 = row*8 + col）: 白(右下/左上) + 黒(右上/左下)
        private static readonly (int cell, DiscColor color)[] InitialDiscs =
        {
            (27, DiscColor.White),
            (36, DiscColor.White),
            (35, DiscColor.Black),
            (28, DiscColor.Black),
        };

        private Coroutine routine;

        protected override void OnBind()
        {
            Subscribe<InitialDiscPlaceBegin>(_ =>
            {
                Cancel();
                routine = StartCoroutine(PlaceAll());
            });
        }

        public void Cancel()
        {
            if (routine != null)
            {
                StopCoroutine(routine);
                routine = null;
            }
        }

        private IEnumerator PlaceAll()
        {
            foreach (var (cell, color) in InitialDiscs)
            {
                Bus.Publish(new DiscPlaceBegin(cell, color));
                var done = false;
                // The board's completion callback flips done, and the loop waits frame by frame,
                // so a spawn that never calls back holds the loop until Cancel.
                Presenter.Board.SpawnDisc(cell, color, () => done = true);
                while (!done) yield return null;
                Bus.Publish(new DiscPlaceEnd(cell, color));
            }
            routine = null;
            Bus.Publish(new InitialDiscPlaceEnd());
        }
    }
}
