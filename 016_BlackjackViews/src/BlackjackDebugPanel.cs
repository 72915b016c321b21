/*
 * Declares the test scenarios the debug panel can select, plus Inspector layout settings for its
 * auto-built canvas: corner offset, button size and draw order.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Blackjack.Views
{
    /// <summary>
    /// 機能テスト用の debug パネル。
    /// </summary>
    public sealed class BlackjackDebugPanel : MonoBehaviour
    {
        public enum Scenario
        {
            /// <summary>
            /// None is 0, the enum's default, so a Scenario field that was never set means no
            /// scenario is chosen.
            /// </summary>
            None = 0,

            /// <summary>
            /// Later entries get implicit numbers 1, 2, 3 and so on, so inserting one renumbers
            /// every entry after it, and Unity stores enum fields as those numbers.
            /// </summary>
            PlayerNaturalBlackjack,
            PlayerBust,
            PlayerNice21,
            DealerBust,
            Push,
            DealerBlackjack,
            SplitPairAces,
            SplitPairEights,
            SplitH0Bust,
            SplitH1Bust,
            DoubleDown11,
            InsuranceSuccess,
            InsuranceFail,
            SplitMixedTen,
            SplitNaturalBJTrick,
            DoubleAfterInsurance,
            SplitAfterInsurance,
            BothNaturalPush,
            SplitH1NaturalBJ,
            DealerBust5Cards,
            SplitBothNaturalBJ,
        }

        [Header("Layout")]
        [Tooltip("自動生成 Canvas の位置 (右上アンカー基準のオフセット)。")]
        [SerializeField] private Vector2 panelOffset = new Vector2(-12, -12);
        [Tooltip("ボタンサイズ。")]
        [SerializeField] private Vector2 buttonSize = new Vector2(220, 32);
        [Tooltip("Canvas の sortingOrder (大きいほど手前)。")]
        [SerializeField] private int canvasSortingOrder = 999;
    }
}
