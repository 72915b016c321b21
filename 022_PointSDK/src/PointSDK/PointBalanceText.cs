/*
 * Shows the point balance from the scene's PointViewer in a TextMeshPro label and hides it while
 * no balance is known or after the connection drops. At Start it finds the first PointViewer and
 * shows its last known balance if that value is not negative. It then subscribes to the viewer's
 * balance and connection events, and OnDestroy unsubscribes from both. A balance event both
 * updates the text and shows the target, while a disconnect only hides it, so the label reappears
 * with the next balance event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PointSDK
{
    /// <summary>
    /// ポイント残高を TextMeshPro で表示し、接続状態に応じて自身（またはペア部品）を
    /// 非アクティブ化するコンポーネント。
    ///
    /// シーン内の <see cref="PointViewer"/> を起動時に自動でキャッシュし、
    /// 以降は同コンポーネント経由で残高/接続状態の変化を受け取る。
    /// 参照は Inspector に明示的に書かせない（紐付け漏れで無効化されるのを防ぐ）。
    ///
    /// 使い方:
    ///   1) シーンの固定 UI GameObject にアタッチする
    ///   2) ポイントを表示したい TMP_Text を Balance Text に渡す
    ///   3) format は &quot;{0}&quot; に数値が入る。例: &quot;{0} pt&quot;, &quot;{0} 点&quot;, &quot;PT: {0}&quot;
    ///   4) hideRootWhenOffline が未指定の場合、Balance Text 自身の GameObject を隠す。
    ///      背景や "Points" ラベルなど複数部品がセットになっている場合は、その親 GameObject を
    ///      hideRootWhenOffline に指定するとパネルごと消える。
    ///
    /// 残高が未確定の間は表示をオフにし、最初の残高通知を受けてオンにする。
    /// 切断を受けると再び表示をオフにする。
    /// </summary>
    public class PointBalanceText : MonoBehaviour
    {
        [Tooltip("残高を表示する TMP_Text")]
        [SerializeField] private TMP_Text balanceText;

        [Tooltip("{0} に残高数値が入る。例: '{0} pt' / '{0} 点' / 'PT: {0}'")]
        [SerializeField] private string format = "{0} pt";

        [Tooltip("オフライン時に非アクティブ化するルート GameObject。\n" +
                 "未指定なら Balance Text 自身の GameObject を隠す。\n" +
                 "アイコン+背景+テキストの一式パネルごと消したい場合は親 GO を指定する。")]
        [SerializeField] private GameObject hideRootWhenOffline;

        /// <summary>
        /// Set once in Start and kept for OnDestroy, which unsubscribes through the same reference.
        /// </summary>
        private PointViewer linkedViewer;

        private void Start()
        {
            // Looked up only once; a PointViewer created after Start is never linked, and the
            // label stays hidden.
            linkedViewer = FindFirstObjectByType<PointViewer>();
            if (linkedViewer == null)
            {
                Debug.LogWarning("[PointBalanceText] '" + name + "': シーン内に PointViewer が見つかりません。");
                SetVisible(false);
                return;
            }

            // 既に確定した残高があれば先に表示。無ければ初回通知待ちで非表示にしておく。
            if (linkedViewer.LastKnownBalance >= 0)
            {
                ApplyBalance(linkedViewer.LastKnownBalance);
                SetVisible(true);
            }
            else
            {
                SetVisible(false);
            }

            // Subscribed only after the initial state is shown, and only when a viewer was found.
            linkedViewer.OnBalanceChanged += HandleBalanceChanged;
            linkedViewer.OnConnectionChanged += HandleConnection;
        }

        private void OnDestroy()
        {
            if (linkedViewer == null) return;
            linkedViewer.OnBalanceChanged -= HandleBalanceChanged;
            linkedViewer.OnConnectionChanged -= HandleConnection;
        }

        private void HandleBalanceChanged(long balance)
        {
            ApplyBalance(balance);
            SetVisible(true);
        }

        private void HandleConnection(bool connected)
        {
            // A reconnect does not show the label again; it becomes visible only on the next
            // balance event.
            if (!connected) SetVisible(false);
        }

        private void ApplyBalance(long balance)
        {
            if (balanceText == null) return;
            // N0 gives group separators and no decimals under the current culture. For example,
            // 1234567 becomes 1,234,567 in an English culture, so the default format shows
            // 1,234,567 pt.
            balanceText.text = string.Format(format, balance.ToString("N0"));
        }

        private void SetVisible(bool visible)
        {
            // Prefers hideRootWhenOffline, falls back to the label's own GameObject, and does
            // nothing if neither is set.
            GameObject target = hideRootWhenOffline != null
                ? hideRootWhenOffline
                : balanceText != null ? balanceText.gameObject : null;
            // Comparing activeSelf first avoids calling SetActive when the state already matches.
            if (target != null && target.activeSelf != visible)
                target.SetActive(visible);
        }
    }
}
