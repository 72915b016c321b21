/*
 * Shows WIN, LOSE or PUSH result badges when ResolveDisplayBegin arrives, first hiding every role
 * badge so Bust or Nice21 badges do not stay beside the results. Results come from the bound
 * session at that moment: the local player as player 0 with hand 0 and, when HandCount exceeds
 * one, hand 1, then each other player's seat and split slot. A result of None shows nothing, and
 * SplitWin is shown exactly like Win.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using Blackjack.Views.Panels;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// ラウンド結果バッジ演出。
    /// ResolveDisplayBegin payload を購読し、handsView.HideAllRoleBadges() の後に
    /// 自分ハンド / 他家席 / split 枠の結果バッジを表示する。
    /// </summary>
    public sealed class ResolveDisplayStateComponent : StateComponentBase
    {
        [UnityEngine.Tooltip("結果バッジを表示する HandsView (旧 RoundOrchestrator.handsView と同一を割当)。")]
        [UnityEngine.SerializeField] private HandsView handsView;

        protected override void SubscribeAll()
        {
            Subscribe<ResolveDisplayBegin>(_ =>
            {
                Log("ResolveDisplayBegin → HideAllRoleBadges + ShowPerHandResults");
                if (handsView != null)
                {
                    // Hiding runs even when no session is bound, because only handsView is checked
                    // here.
                    handsView.HideAllRoleBadges();
                }
                ShowPerHandResults();
            });
        }

        // 自分ハンド各手 / 他家各席 / split 枠の結果バッジ表示。
        private void ShowPerHandResults()
        {
            // Without a session or HandsView no result badges are shown for this event.
            if (session == null || handsView == null) return;

            var r0 = session.GetHandResult(0);
            if (r0 != RoundResult.None)
                handsView.PlayPlayerBadgeForPlayer(
                    playerIdx: 0, handIdx: 0,
                    ResultBadge(r0), ResultLabel(r0), ResultColor(r0), 0f);

            if (session.HandCount > 1)
            {
                var r1 = session.GetHandResult(1);
                if (r1 != RoundResult.None)
                    handsView.PlayPlayerBadgeForPlayer(
                        playerIdx: 0, handIdx: 1,
                        ResultBadge(r1), ResultLabel(r1), ResultColor(r1), 0f);
            }

            var others = session.OtherPlayers;
            for (int i = 0; i < others.Count; i++)
            {
                var op = others[i];
                var r = op.RoundResult;
                // Unlike the chip animation, Push does produce a badge here; only None is skipped.
                if (r != RoundResult.None)
                    handsView.PlayOtherSeatBadge(i, ResultBadge(r), ResultLabel(r), ResultColor(r), 0f);

                // The split slot is drawn only for seats with HasSplit, from SplitRoundResult; for
                // example a main Push and a split Win show PUSH on the seat and WIN on its split
                // slot.
                if (op.HasSplit)
                {
                    var rs = op.SplitRoundResult;
                    if (rs != RoundResult.None)
                        handsView.PlayOtherSeatSplitBadge(i, ResultBadge(rs), ResultLabel(rs), ResultColor(rs), 0f);
                }
            }
        }

        /// <summary>
        /// Any RoundResult not listed maps to BadgeType.None, an empty label and white.
        /// </summary>
        private static BadgeType ResultBadge(RoundResult r) => r switch
        {
            RoundResult.Win      => BadgeType.Win,
            RoundResult.Lose     => BadgeType.Lose,
            RoundResult.Push     => BadgeType.Push,
            RoundResult.SplitWin => BadgeType.Win,
            _                    => BadgeType.None,
        };

        private static string ResultLabel(RoundResult r) => r switch
        {
            RoundResult.Win      => "WIN",
            RoundResult.Lose     => "LOSE",
            RoundResult.Push     => "PUSH",
            RoundResult.SplitWin => "WIN",
            _                    => "",
        };

        // 配色は WIN/LOSE/PUSH 緑/赤/灰。
        private static UnityEngine.Color ResultColor(RoundResult r) => r switch
        {
            RoundResult.Win      => WIN_COLOR,
            RoundResult.Lose     => LOSE_COLOR,
            RoundResult.Push     => PUSH_COLOR,
            RoundResult.SplitWin => WIN_COLOR,
            _                    => UnityEngine.Color.white,
        };

        /// <summary>
        /// Static fields are initialised before any static method first runs, so placing these
        /// after the mappers does not change what ResultColor returns.
        /// </summary>
        private static readonly UnityEngine.Color WIN_COLOR  = new UnityEngine.Color(0.40f, 0.95f, 0.40f);
        private static readonly UnityEngine.Color LOSE_COLOR = new UnityEngine.Color(1.00f, 0.40f, 0.40f);
        private static readonly UnityEngine.Color PUSH_COLOR = new UnityEngine.Color(0.85f, 0.85f, 0.85f);
    }
}
