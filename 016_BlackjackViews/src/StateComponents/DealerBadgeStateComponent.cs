/*
 * Shows the dealer's role badge when DealerBadgeBegin arrives, choosing badge type, label and
 * colour from the payload's Badge string. Only the strings Bust, Nice21 and Blackjack produce a
 * badge; any other value is only logged.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using Blackjack.Views.Panels;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// ディーラー役バッジ演出。
    /// DealerBadgeBegin payload を購読し、Bust/Nice21/Blackjack 各々で
    /// handsView.PlayDealerBadge を発火する。
    /// </summary>
    public sealed class DealerBadgeStateComponent : StateComponentBase
    {
        [UnityEngine.Tooltip("dealer バッジを表示する HandsView (旧 RoundOrchestrator.handsView と同一を割当)。")]
        [UnityEngine.SerializeField] private HandsView handsView;

        /// <summary>
        /// These three colours are the same values PlayerBadgeStateComponent uses, so dealer and
        /// player badges of one kind match.
        /// </summary>
        private static readonly Color BUST_COLOR     = new Color(1f, 0.4f, 0.4f);     // 赤
        private static readonly Color NICE21_COLOR   = new Color(0.3f, 1f, 0.7f);     // mint
        private static readonly Color GOLD_COLOR     = new Color(1f, 0.85f, 0.2f);    // 金

        protected override void SubscribeAll()
        {
            Subscribe<DealerBadgeBegin>(ev =>
            {
                // Without a HandsView the event is dropped before the switch, so not even the
                // unknown-badge log is written.
                if (handsView == null) return;
                // Matching is an exact, case-sensitive string comparison, so 'bust' falls to the
                // default branch.
                switch (ev.Badge)
                {
                    case "Bust":
                        Log($"DealerBadgeBegin(Bust) → PlayDealerBadge");
                        handsView.PlayDealerBadge(
                            BadgeType.Bust, "バースト", BUST_COLOR, 0f);
                        break;
                    case "Nice21":
                        Log($"DealerBadgeBegin(Nice21) → PlayDealerBadge");
                        handsView.PlayDealerBadge(
                            BadgeType.Nice21, "ナイス21", NICE21_COLOR, 0f);
                        break;
                    case "Blackjack":
                        Log($"DealerBadgeBegin(Blackjack) → PlayDealerBadge");
                        handsView.PlayDealerBadge(
                            BadgeType.Blackjack, "ブラックジャック", GOLD_COLOR, 0f);
                        break;
                    default:
                        // バッジ対象外の値は無視する。
                        Log($"DealerBadgeBegin unknown badge='{ev.Badge}' (ignored)");
                        break;
                }
            });
        }
    }
}
