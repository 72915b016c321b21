/*
 * Animates bet chips by round outcome when ChipAnimationBegin arrives, reading results from the
 * bound session at that moment rather than from the payload. Win and SplitWin send chips as a win,
 * Lose as a loss, and any other result, such as Push, triggers no animation. The local player's
 * hand 0 is checked first, hand 1 only when HandCount exceeds one, then each other player's main
 * hand and, if HasSplit, their split hand.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using Blackjack.Views.Panels;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// チップ移動演出。
    /// ChipAnimationBegin payload を購読し、session の結果を読んで
    /// handsView.AnimatePlayerBetByResult / AnimateOtherSeatBetByResult / AnimateOtherSeatSplitBetByResult
    /// を発火する。
    /// </summary>
    public sealed class ChipAnimationStateComponent : StateComponentBase
    {
        [UnityEngine.Tooltip("bet チップ移動アニメを実行する HandsView (旧 RoundOrchestrator.handsView と同一を割当)。")]
        [UnityEngine.SerializeField] private HandsView handsView;

        protected override void SubscribeAll()
        {
            Subscribe<ChipAnimationBegin>(_ =>
            {
                Log("ChipAnimationBegin → AnimateAllBetsByResult");
                AnimateAllBetsByResult();
            });
        }

        private void AnimateAllBetsByResult()
        {
            // Either reference missing skips every animation for this event.
            if (session == null || handsView == null) return;

            // 自分ハンド 0
            var r0 = session.GetHandResult(0);
            if (r0 == RoundResult.Win || r0 == RoundResult.SplitWin)
                handsView.AnimatePlayerBetByResult(0, isWin: true);
            else if (r0 == RoundResult.Lose)
                handsView.AnimatePlayerBetByResult(0, isWin: false);

            // 自分ハンド 1 (split)
            if (session.HandCount > 1)
            {
                var r1 = session.GetHandResult(1);
                if (r1 == RoundResult.Win || r1 == RoundResult.SplitWin)
                    handsView.AnimatePlayerBetByResult(1, isWin: true);
                else if (r1 == RoundResult.Lose)
                    handsView.AnimatePlayerBetByResult(1, isWin: false);
            }

            // 他家席
            var others = session.OtherPlayers;
            // The list position i is used directly as the seat index for the HandsView calls.
            for (int i = 0; i < others.Count; i++)
            {
                var op = others[i];
                var r = op.RoundResult;
                if (r == RoundResult.Win || r == RoundResult.SplitWin)
                    handsView.AnimateOtherSeatBetByResult(i, isWin: true);
                else if (r == RoundResult.Lose)
                    handsView.AnimateOtherSeatBetByResult(i, isWin: false);

                // Split chips are animated separately from the main hand, each from its own
                // result; for example a main Lose with a split Win animates one loss and one win
                // for that seat.
                if (op.HasSplit)
                {
                    var rs = op.SplitRoundResult;
                    if (rs == RoundResult.Win || rs == RoundResult.SplitWin)
                        handsView.AnimateOtherSeatSplitBetByResult(i, isWin: true);
                    else if (rs == RoundResult.Lose)
                        handsView.AnimateOtherSeatSplitBetByResult(i, isWin: false);
                }
            }
        }
    }
}
