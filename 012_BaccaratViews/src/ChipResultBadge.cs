/*
 * Shows a signed win or loss amount, together with a WIN or LOSE badge, by toggling three scene
 * GameObjects. Show(delta) writes the label and activates the badges that match the sign of delta.
 * Hide deactivates all three. Both latch the last applied state, so calling them every frame does
 * no repeated work. When selfDriven is set, Update does the driving itself: it reads the phase,
 * preferring the FSM's phase over the session's, and shows the session's RoundDelta during
 * Showdown and Intermission. Other instances are driven from outside through Show and Hide.
 */
using Baccarat.Logic;
using UnityEngine;
using TMPro;

namespace Baccarat.Views
{
    /// <summary>
    /// 結果表示中の損益バッジ (CHIPRESULT / WIN / LOSE)。
    ///
    /// scene 側に配置した 3 インスタンス
    /// (Badge_ChipResult / Badge_Win / Badge_Lose) のうち、delta に応じて対象を表示する。
    /// selfDriven のときは Compare / PayFinish の間だけ Session.RoundDelta を表示し、
    /// それ以外では非表示にする。
    ///
    /// 各 root は scene で初期非表示 (inactive)。本スクリプトが SetActive で制御する。
    /// </summary>
    public sealed class ChipResultBadge : MonoBehaviour
    {
        [Header("Badges (scene 配置済み、初期 inactive)")]
        [Tooltip("Badge_ChipResult インスタンス (損益数値を出す本体)。")]
        [SerializeField] private GameObject chipResultRoot;

        [Tooltip("Badge_ChipResult 内の数値ラベル (TMP)。+N / -N を書き込む。")]
        [SerializeField] private TMP_Text chipResultLabel;

        [Tooltip("Badge_Win インスタンス (delta>0 時に表示)。")]
        [SerializeField] private GameObject winRoot;

        [Tooltip("Badge_Lose インスタンス (delta<0 時に表示)。")]
        [SerializeField] private GameObject loseRoot;

        [Header("表示書式")]
        [Tooltip("正の損益に付ける接頭辞 (負は数値が元から '-' を持つ)。")]
        [SerializeField] private string positivePrefix = "+";
        [Tooltip("delta==0 (push / 未bet) を非表示にする。")]
        [SerializeField] private bool hideOnZero = true;

        [Header("Self drive (MyChips 用)")]
        [Tooltip("true なら session を直接読んで自席 roundDelta を表示。SeatBox では false。")]
        [SerializeField] private bool selfDriven;
        /// <summary>
        /// Only used when selfDriven is true. Awake searches the scene for it only in that case.
        /// </summary>
        [SerializeField] private BaccaratGame game;

        // 最後にラッチした表示値と表示状態 (二重適用防止)。
        private int  shownDelta;
        /// <summary>
        /// isShown starts false. Together with shownDelta, it lets Show and Hide return early when
        /// nothing would change.
        /// </summary>
        private bool isShown;

        private void Awake()
        {
            if (selfDriven && game == null)
                game = UnityEngine.Object.FindAnyObjectByType<BaccaratGame>();

            // HideImmediate is called directly because isShown is still false, and Hide would
            // return without touching the badges.
            HideImmediate();
        }

        private void Update()
        {
            // Externally driven instances are never touched by Update.
            if (!selfDriven) return;

            var s = game != null ? game.Session : null;
            if (s == null) { Hide(); return; }

            // FSM があればその phase を、なければ Session の phase を使う。
            bool isResultWindow = IsResultWindow(game.Fsm != null
                ? game.Fsm.CurrentPhase
                : s.CurrentPhase);
            // Update calls Show every frame inside the window. After the first frame, the latch in
            // Show makes this a no-op until RoundDelta changes.
            if (isResultWindow)
                Show(s.RoundDelta);
            else
                Hide();
        }

        public static bool IsResultWindow(RoundPhase phase)
        {
            // These two phases count as the result window. Every other phase hides the badge in
            // self-driven mode.
            return phase == RoundPhase.Showdown || phase == RoundPhase.Intermission;
        }

        /// <summary>
        /// 与えられた損益を表示して badge を出す。外部から駆動する場合の明示 API。
        /// </summary>
        public void Show(int delta)
        {
            // Example: with hideOnZero true, a delta of 0 hides the badge. With hideOnZero false,
            // the label shows "0" and neither WIN nor LOSE is active.
            if (hideOnZero && delta == 0)
            {
                Hide();
                return;
            }
            // 毎フレーム呼ばれ得るので、同一値が続く間は再適用しない。
            if (isShown && delta == shownDelta) return;

            // The value is latched before any UI is touched, so the next frame with the same delta
            // returns early.
            shownDelta = delta;
            isShown    = true;

            if (chipResultLabel != null)
            {
                // 正なら + 接頭辞を付け、負なら数値に負符号が既にあるので接頭は付けない。
                chipResultLabel.text = (delta > 0 ? positivePrefix : "") + delta.ToString();
            }

            SetActiveSafe(chipResultRoot, true);
            // Example: a delta of 150 shows "+150" with WIN on and LOSE off. A delta of -80 shows
            // "-80" with LOSE on. chipResultRoot is active in both cases.
            SetActiveSafe(winRoot, delta > 0);
            SetActiveSafe(loseRoot, delta < 0);
        }

        /// <summary>badge を即時非表示にする。</summary>
        public void Hide()
        {
            // Hide returns early while nothing is shown, so calling it every frame outside the
            // result window costs nothing.
            if (!isShown) return;
            isShown = false;
            // Resetting the latch means the next Show applies its value in full, even if it equals
            // the previous value.
            shownDelta = 0;
            HideImmediate();
        }

        private void HideImmediate()
        {
            SetActiveSafe(chipResultRoot, false);
            SetActiveSafe(winRoot, false);
            SetActiveSafe(loseRoot, false);
        }

        private static void SetActiveSafe(GameObject go, bool on)
        {
            // SetActive is only called when the state actually differs, which avoids repeated
            // enable and disable callbacks on the badge objects.
            if (go != null && go.activeSelf != on) go.SetActive(on);
        }
    }
}
