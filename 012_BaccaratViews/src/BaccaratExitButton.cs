/*
 * Sends one exit request to the session from a button, with an optional confirmation panel in
 * between. The exit button either opens the panel or goes straight to OnConfirmYes, and the Yes
 * button makes the request. The requested flag keeps it to at most one request for the lifetime of
 * this component.
 */
using Baccarat.Adapters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// SYSTEM EXIT Button から session.RequestExit を呼ぶ薄い UI。
    /// confirmPanel 未設定ならモーダル無しで即時 Exit 要求し、設定されていれば確認 dialog を挟む。
    ///
    /// inspector 契約:
    ///   - game        : BaccaratGame 参照 (SerializeField; 未指定なら scene から探す)。
    ///   - exitButton  : SYSTEM EXIT Button
    ///   - confirmPanel / confirmYesButton / confirmNoButton : 確認 dialog (オプショナル)。
    /// </summary>
    public sealed class BaccaratExitButton : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [Header("メイン退出ボタン")]
        [SerializeField] private Button exitButton;
        [Header("確認 dialog (オプショナル)")]
        [SerializeField] private GameObject confirmPanel;
        [SerializeField] private Button confirmYesButton;
        [SerializeField] private Button confirmNoButton;

        // 多重 RequestExit を 1 度に抑える。
        private bool requested;

        /// <summary>
        /// Listeners are added here and removed in OnDestroy. The panel starts hidden, so the
        /// dialog appears only after a click.
        /// </summary>
        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();

            if (exitButton != null)
                exitButton.onClick.AddListener(OnExitClicked);
            if (confirmYesButton != null)
                confirmYesButton.onClick.AddListener(OnConfirmYes);
            if (confirmNoButton != null)
                confirmNoButton.onClick.AddListener(OnConfirmNo);

            if (confirmPanel != null)
                confirmPanel.SetActive(false);
        }

        private void OnDestroy()
        {
            if (exitButton != null)      exitButton.onClick.RemoveListener(OnExitClicked);
            if (confirmYesButton != null) confirmYesButton.onClick.RemoveListener(OnConfirmYes);
            if (confirmNoButton != null)  confirmNoButton.onClick.RemoveListener(OnConfirmNo);
        }

        /// <summary>
        /// confirmPanel が設定されていれば開き、無ければ直接 RequestExit。
        /// </summary>
        private void OnExitClicked()
        {
            // After a request has been made, further clicks neither reopen the dialog nor send
            // another request.
            if (requested) return;
            if (confirmPanel != null)
            {
                confirmPanel.SetActive(true);
                return;
            }
            // With no panel, a click counts as an immediate confirmation.
            OnConfirmYes();
        }

        private void OnConfirmYes()
        {
            if (requested) return;
            // The flag is set before the session check, so even when the session is missing, this
            // component never sends the request again.
            requested = true;
            if (confirmPanel != null) confirmPanel.SetActive(false);

            // ボタン連打対策: 一時無効化。後続操作は session 側で拒否されるが UI も抑止する。
            if (exitButton != null) exitButton.interactable = false;

            var session = game != null ? game.Session : null;
            // With no session, only a warning is logged, and the exit button stays disabled.
            if (session == null)
            {
                Debug.LogWarning("[BaccaratExitButton] session 未取得: RequestExit skip");
                return;
            }
            session.RequestExit();
        }

        private void OnConfirmNo()
        {
            // Cancelling only hides the panel. Because requested is still false, the exit button
            // can be used again.
            if (confirmPanel != null) confirmPanel.SetActive(false);
        }
    }
}
