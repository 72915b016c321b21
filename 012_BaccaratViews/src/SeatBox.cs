using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// Per-seat name + chips + bet summary tile. Pure overlay — no FSM access, only takes
    /// already-resolved values via <see cref="Apply"/> from <see cref="SeatBoxPresenter"/>.
    /// Painted as a soft dark rounded-rect with the seat's display name on the top line and
    /// chips + bets on the bottom line. The "OUT OF CHIPS" tint takes over the background
    /// when <see cref="Apply"/> is told the seat is bust-out.
    /// </summary>
    public sealed class SeatBox : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private TMP_Text nameLabel;
        [SerializeField] private TMP_Text infoLabel;

        [Tooltip("(任意) ラウンド損益バッジ。結果窓 (showdown/intermission) のみ表示。null 可。")]
        [SerializeField] private ChipResultBadge resultBadge;

        [Header("Bust-out tint")]
        [Tooltip("通常時の背景色 (Awake で background.color を上書きしない)。")]
        [SerializeField] private Color normalColor = new Color(0f, 0f, 0f, 0.45f);
        [Tooltip("bustedOut=true 時に背景を切り替える色 (赤茶半透明)。")]
        [SerializeField] private Color bustedColor = new Color(0.55f, 0.1f, 0.1f, 0.6f);

        public RectTransform Rect { get { return transform as RectTransform; } }

        /// <summary>
        /// roundDelta is only read when showResult is true; both have defaults so callers that
        /// don't show results can leave them out.
        /// </summary>
        public void Apply(string name, int chips, int betPlayer, int betBanker, int betTie, bool bustedOut, int roundDelta = 0, bool showResult = false)
        {
            if (nameLabel != null)
            {
                // A null or empty name shows "?" so the tile never has a blank top line.
                nameLabel.text = string.IsNullOrEmpty(name) ? "?" : name;
            }
            if (infoLabel != null)
            {
                // When busted out, chips and bets are not shown at all, even if they are nonzero.
                infoLabel.text = bustedOut
                    ? "OUT OF CHIPS"
                    : string.Format("Chips {0}\nP{1} B{2} T{3}", chips, betPlayer, betBanker, betTie);
            }
            if (background != null)
            {
                // The colour is set on every Apply, so a seat that gets chips back returns to
                // normalColor on its next update.
                background.color = bustedOut ? bustedColor : normalColor;
            }
            if (resultBadge != null)
            {
                if (showResult) resultBadge.Show(roundDelta);
                else resultBadge.Hide();
            }
        }
    }
}
