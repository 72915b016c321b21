using System.Collections;
using Baccarat.Adapters;
using Baccarat.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// UI_BetUndo (Clear button) を制御する View component。
    ///
    /// - 単一の [Clear] button (Undo 機能は持たない)
    /// - 押下で自 bet 全 category (Player / Banker / Tie) を順に取り消す。
    ///   各 category に対し Session.RequestBetUndo(side, 額) を送り、
    ///   最後に animator.ClearAll() で ghost chip を一括消去する。
    /// - 自 bet すべて == 0 のときは disabled。
    /// </summary>
    public sealed class BetUndoController : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private Button clearButton;
        [Tooltip("(任意) chip 演出。Clear 時に自席 ghost chip を全除去する。")]
        [SerializeField] private ChipDropAnimator animator;

        // 取り消し処理の進行中は Clear ボタンを disable して連打を防ぐ。
        private Coroutine clearing;
        /// <summary>
        /// Starts at int.MinValue so the first Update always sees a round change and clears any
        /// leftover ghost chips.
        /// </summary>
        private int      lastRoundIndex = int.MinValue;

        private void Awake()
        {
            if (game     == null) game     = Object.FindAnyObjectByType<BaccaratGame>();
            if (animator == null) animator = Object.FindAnyObjectByType<ChipDropAnimator>();
            if (clearButton != null)
            {
                clearButton.onClick.AddListener(ClearAll);
            }
        }

        private void OnDestroy()
        {
            if (clearButton != null)
            {
                clearButton.onClick.RemoveListener(ClearAll);
            }
        }

        // ────────────────────────── handlers ──────────────────────────

        private void ClearAll()
        {
            var s = game != null ? game.Session : null;
            // Also refuses while a clear is running, so a second press cannot send a second undo
            // for the same wagers.
            if (s == null || !s.IsBettingOpen || clearing != null) return;

            int p = s.BetPlayer;
            int b = s.BetBanker;
            int t = s.BetTie;
            if (p == 0 && b == 0 && t == 0) return;

            // The coroutine is kept so Update can stop it when a new round starts mid-clear.
            clearing = StartCoroutine(ClearRoutine());
        }

        /// <summary>
        /// 自 bet の 3 category を 1 frame ずつ順に取り消す。
        /// 各 category で現在の bet 額を一度だけ送り、最後に ghost chip を一括消去する。
        /// </summary>
        private IEnumerator ClearRoutine()
        {
            var s = game != null ? game.Session : null;
            if (s == null) { clearing = null; yield break; }
            // Amounts are read again here because they may have changed in the frame since the
            // button press.
            int p = s.BetPlayer;
            int b = s.BetBanker;
            int t = s.BetTie;

            // Player category
            if (s.IsBettingOpen && p > 0)
            {
                s.RequestBetUndo(BettingSide.Player, p);
                // One frame between requests keeps the three undo calls in separate frames.
                yield return null;
            }
            // Banker category
            if (s.IsBettingOpen && b > 0)
            {
                s.RequestBetUndo(BettingSide.Banker, b);
                yield return null;
            }
            // Tie category
            if (s.IsBettingOpen && t > 0)
            {
                s.RequestBetUndo(BettingSide.Tie, t);
                yield return null;
            }

            // Ghost chips are removed even if betting closed partway and some categories were
            // never undone.
            if (animator != null) animator.ClearAll();
            clearing = null;
        }

        // ────────────────────────── enable state ──────────────────────────

        private void Update()
        {
            var s = game != null ? game.Session : null;
            if (s == null) return;

            // A new round stops any clear in progress and drops last round's ghost chips.
            if (s.RoundIndex != lastRoundIndex)
            {
                lastRoundIndex = s.RoundIndex;
                if (clearing != null)
                {
                    StopCoroutine(clearing);
                    clearing = null;
                }
                if (animator != null) animator.ClearAll();
            }

            // Clear enabled 条件: IsBettingOpen && 自 bet あり && clearing 中でない。
            bool hasOwn =
                s.BetPlayer > 0 || s.BetBanker > 0 || s.BetTie > 0;

            // Checked every frame, so the button also turns off when bets reach zero from
            // elsewhere.
            bool enable = s.IsBettingOpen && hasOwn && clearing == null;
            if (clearButton != null) clearButton.interactable = enable;
        }
    }
}
