/*
 * Runs the menu scene. If the boot scene has not run yet, Awake loads it and Start skips all
 * setup. Otherwise Start shows the main panel and wires every button. Both play paths build a PvP
 * LauncherSession with the fixed player name and the default server endpoint, put it in
 * PendingSession and load the game scene. Quick play passes the literal "AUTO" as the room code,
 * while joining passes the typed code trimmed and upper-cased. The friend panel can also generate
 * a random four-character code and copy it to the system clipboard.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using PointSDK;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Poker.Logic;
using Poker.Boundary;

namespace Poker.Views
{
    /// <summary>
    /// メニューシーン制御。PLAY / 友達と遊ぶ / QUIT。
    /// PLAY → ゲームシーンに直行。
    /// 友達と遊ぶ → コード入力サブパネル → ONLINE ゲームシーン。
    /// </summary>
    public sealed class MenuController : MonoBehaviour
    {
        [Header("Main Panel")]
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private Button playButton;
        [SerializeField] private Button friendPlayButton;
        [SerializeField] private Button exitButton;

        [Header("Friend Panel")]
        [SerializeField] private GameObject friendPanel;
        [SerializeField] private TMP_InputField roomCodeInput;
        [SerializeField] private Button generateButton;
        [SerializeField] private Button copyButton;
        [SerializeField] private Button joinButton;
        [SerializeField] private Button backButton;
        [SerializeField] private TMP_Text feedbackText;

        [SerializeField] private string gameSceneName = "Game";
        [SerializeField] private string bootSceneName = "Boot";
        /// <summary>
        /// Set in Awake, which runs before Start on the same object, so Start knows not to wire
        /// buttons while the boot scene is loading.
        /// </summary>
        private bool redirectingToBoot;

        private const string PlayerName = "You";

        private void Awake()
        {
            // 起動制約 — Boot 未経験なら Boot へ redirect。
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                SceneRouter.Load(bootSceneName);
                return;
            }
        }

        private void Start()
        {
            if (redirectingToBoot) return;
            ShowMainPanel();

            if (playButton != null) playButton.onClick.AddListener(OnPlayClicked);
            if (friendPlayButton != null) friendPlayButton.onClick.AddListener(OnFriendPlayClicked);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);
            if (generateButton != null) generateButton.onClick.AddListener(OnGenerateClicked);
            if (copyButton != null) copyButton.onClick.AddListener(OnCopyClicked);
            if (joinButton != null) joinButton.onClick.AddListener(OnJoinClicked);
            // Back only switches panels, so a typed or generated room code stays in the input
            // field.
            if (backButton != null) backButton.onClick.AddListener(ShowMainPanel);
        }

        private void ShowMainPanel()
        {
            if (mainPanel != null) mainPanel.SetActive(true);
            if (friendPanel != null) friendPanel.SetActive(false);
        }

        private void ShowFriendPanel()
        {
            if (mainPanel != null) mainPanel.SetActive(false);
            if (friendPanel != null) friendPanel.SetActive(true);
            // Any message left from a previous visit is cleared whenever the friend panel opens.
            if (feedbackText != null) feedbackText.text = "";
        }

        private void OnPlayClicked()
        {
            var session = new LauncherSession(PlayerName, LaunchMode.Pvp, "AUTO", DefaultEndpoint());
            Launch(session);
        }

        private void OnFriendPlayClicked()
        {
            ShowFriendPanel();
        }

        private void OnExitClicked()
        {
            ResultReporter.ReportExit(null);
            // Application.Quit has no effect when running in the editor.
            Application.Quit();
        }

        private void OnGenerateClicked()
        {
            string code = GenerateCode();
            if (roomCodeInput != null) roomCodeInput.text = code;
            if (feedbackText != null) feedbackText.text = L10n.T("code_generated_msg");
        }

        private void OnCopyClicked()
        {
            // A missing input field and an empty code both take the same "nothing to copy" path.
            if (roomCodeInput == null || string.IsNullOrEmpty(roomCodeInput.text))
            {
                if (feedbackText != null) feedbackText.text = L10n.T("nothing_to_copy_msg");
                return;
            }
            GUIUtility.systemCopyBuffer = roomCodeInput.text;
            if (feedbackText != null) feedbackText.text = string.Format(L10n.T("copied_msg"), roomCodeInput.text);
        }

        private void OnJoinClicked()
        {
            // For example, " ab7k " becomes "AB7K". A missing input field yields an empty code and
            // the enter-code prompt.
            string code = roomCodeInput != null ? roomCodeInput.text.Trim().ToUpperInvariant() : "";
            if (string.IsNullOrEmpty(code))
            {
                if (feedbackText != null) feedbackText.text = L10n.T("enter_room_code_msg");
                return;
            }
            var session = new LauncherSession(PlayerName, LaunchMode.Pvp, code, DefaultEndpoint());
            Launch(session);
        }

        private static string GenerateCode()
        {
            // The set has 31 characters: A–Z without I, L and O, plus the digits 2–9. Four picks
            // give 31^4 = 923,521 possible codes. The int overload of Random.Range excludes its
            // upper bound, so every index is valid.
            const string roomCodeChars = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
            var sb = new System.Text.StringBuilder(4);
            for (int i = 0; i < 4; i++)
                sb.Append(roomCodeChars[
                    UnityEngine.Random.Range(0, roomCodeChars.Length)]);
            return sb.ToString();
        }

        /// <summary>
        /// 接続先は LauncherBridge に集約された既定エンドポイントを使う。
        /// </summary>
        private string DefaultEndpoint() => LauncherBridge.DefaultServerEndpoint();

        private void Launch(LauncherSession s)
        {
            PendingSession.Set(s);
            SceneRouter.Load(gameSceneName);
        }
    }
}
