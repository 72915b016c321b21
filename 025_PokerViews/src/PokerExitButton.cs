/*
 * Wires the exit button and the optional confirm dialog's Yes/No buttons to handlers when Bind is
 * called, then forwards at most one exit request per Bind to the bound session. A click goes to
 * OnExitClicked, which either shows the confirm panel or goes straight to OnConfirmYes.
 * OnConfirmYes sets the requested latch, hides the panel, disables the exit button and calls
 * RequestExit. Clicks do nothing until Bind has run, because the listeners are only attached
 * there.
 */
using Poker.Adapters;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Views
{
    /// <summary>
    /// Poker 画面に常設する「退出」ボタン。押下で session.RequestExit() を要求し、退出フローを開始させる。
    ///
    /// 確認 UI:
    ///  - confirmPanel を inspector で割り当てるとモーダル表示（Yes / No）。
    ///  - confirmPanel が未割り当ての場合は Yes を押した相当（即時退出）として振る舞う（診断用 fallback）。
    ///
    /// 退出要求後:
    ///  - 多重要求はローカルで抑止し、ボタンを非 interactable にして視覚フィードバック。
    ///  - Poker UI 側は単に RequestExit() を呼んで返るだけ。
    /// </summary>
    public sealed class PokerExitButton : MonoBehaviour
    {
        [Header("メイン退出ボタン")]
        [SerializeField] private Button exitButton;

        [Header("確認 dialog (オプショナル)")]
        [Tooltip("初期 SetActive(false) 推奨。退出押下時に SetActive(true) で表示。")]
        [SerializeField] private GameObject confirmPanel;
        [SerializeField] private Button confirmYesButton;
        [SerializeField] private Button confirmNoButton;

        private IGameSession session;
        private bool requested;

        /// <summary>
        /// Calling Bind again replaces the session, clears the requested latch and re-enables the
        /// exit button, so a new exit request is possible after each Bind.
        /// </summary>
        public void Bind(IGameSession s)
        {
            session = s;
            requested = false;
            Debug.Log($"[PokerExitButton] Bind called. session={(s != null ? "OK" : "NULL")}, exitButton={(exitButton != null ? exitButton.name : "NULL")}, confirmPanel={(confirmPanel != null ? confirmPanel.name : "NULL")}, yes={(confirmYesButton != null ? confirmYesButton.name : "NULL")}, no={(confirmNoButton != null ? confirmNoButton.name : "NULL")}");

            if (exitButton != null)
            {
                // Existing listeners are removed first so that repeated Bind calls do not stack
                // duplicate handlers.
                exitButton.onClick.RemoveAllListeners();
                exitButton.onClick.AddListener(OnExitClicked);
                exitButton.interactable = true;
            }
            if (confirmYesButton != null)
            {
                confirmYesButton.onClick.RemoveAllListeners();
                confirmYesButton.onClick.AddListener(OnConfirmYes);
            }
            if (confirmNoButton != null)
            {
                confirmNoButton.onClick.RemoveAllListeners();
                confirmNoButton.onClick.AddListener(OnConfirmNo);
            }
            if (confirmPanel != null)
            {
                // The panel starts hidden after every Bind, whatever its state in the scene.
                confirmPanel.SetActive(false);
            }
        }

        private void OnExitClicked()
        {
            Debug.Log($"[PokerExitButton] OnExitClicked fired. requested={requested}, confirmPanel={(confirmPanel != null ? "wired" : "NULL")}");
            // Once a request has been made, further clicks are ignored until the next Bind.
            if (requested)
            {
                return;
            }
            if (confirmPanel != null)
            {
                confirmPanel.SetActive(true);
                return;
            }
            // Without a panel, a click behaves exactly like pressing Yes.
            OnConfirmYes();
        }

        private void OnConfirmYes()
        {
            Debug.Log($"[PokerExitButton] OnConfirmYes fired. requested={requested}, session={(session != null ? "OK" : "NULL")}");
            if (requested)
            {
                return;
            }
            // The latch is set before the session null check, so the button stays disabled and
            // further attempts stay blocked even when no request was actually sent.
            requested = true;
            if (confirmPanel != null)
            {
                confirmPanel.SetActive(false);
            }
            if (exitButton != null)
            {
                exitButton.interactable = false;
            }
            if (session == null)
            {
                Debug.LogWarning("[PokerExitButton] session 未 Bind: RequestExit をスキップ。");
                return;
            }
            Debug.Log("[PokerExitButton] RequestExit を送信。");
            session.RequestExit();
        }

        /// <summary>
        /// No only hides the panel and leaves the latch untouched, so the exit button can be
        /// pressed again.
        /// </summary>
        private void OnConfirmNo()
        {
            if (confirmPanel != null)
            {
                confirmPanel.SetActive(false);
            }
        }
    }
}
