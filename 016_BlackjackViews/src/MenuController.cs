/*
 * Drives the menu scene. Awake sends the player to the boot scene when boot has not run, and Start
 * then skips all UI setup. Otherwise Start shows the Home panel and wires every button. Play and
 * Join both build a Pvp LauncherSession that differs only in room code. Launch stores that session
 * in PendingSession before loading the game scene, so the game scene can pick it up. The Friend
 * panel can generate a room code, copy it to the clipboard and join with it, and the feedback text
 * reports each step.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Blackjack.Views
{
    /// <summary>
    /// Menu.unity の制御。Home / FriendPlay パネルの UI と
    /// Play → Game シーン遷移 → Blackjack 開始を担当する。
    /// </summary>
    public sealed class MenuController : MonoBehaviour
    {
        /// <summary>
        /// The same fixed name is put into every session this menu creates.
        /// </summary>
        private const string PlayerName = "You";

        [SerializeField]
        private string gameSceneName = "Game";

        [SerializeField]
        private string bootSceneName = "Boot";

        // ─── Home パネル ─────────────────────────────────────────
        [Header("Main Panel")]
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private Button playButton;
        [SerializeField] private Button friendPlayButton;
        [SerializeField] private Button exitButton;

        // ─── FriendPlay パネル ───────────────────────────────────
        [Header("Friend Panel")]
        [SerializeField] private GameObject friendPanel;
        [SerializeField] private TMP_InputField roomCodeInput;
        [SerializeField] private Button generateButton;
        [SerializeField] private Button copyButton;
        [SerializeField] private Button joinButton;
        [SerializeField] private Button backButton;
        [SerializeField] private TMP_Text feedbackText;

        /// <summary>
        /// Set in Awake so that Start does not wire the UI while the scene is being replaced by the
        /// boot scene.
        /// </summary>
        private bool redirectingToBoot;

        private void Awake()
        {
            // When BootGate reports that boot has not happened, the menu loads the boot scene
            // instead of running.
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                Minigame.Shell.SceneRouter.Load(bootSceneName);
            }
        }

        private void Start()
        {
            if (redirectingToBoot)
            {
                return;
            }

            // Always opens on the Home panel, whatever state the panels were saved in.
            ShowMainPanel();

            if (playButton != null) playButton.onClick.AddListener(OnPlayClicked);
            if (friendPlayButton != null) friendPlayButton.onClick.AddListener(OnFriendPlayClicked);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);

            if (generateButton != null) generateButton.onClick.AddListener(OnGenerateClicked);
            if (copyButton != null) copyButton.onClick.AddListener(OnCopyClicked);
            if (joinButton != null) joinButton.onClick.AddListener(OnJoinClicked);
            // Back reuses ShowMainPanel directly; Friend panel input is not cleared on the way
            // out.
            if (backButton != null) backButton.onClick.AddListener(ShowMainPanel);
        }

        // ─── パネル切替 ──────────────────────────────────────────

        private void ShowMainPanel()
        {
            if (mainPanel != null) mainPanel.SetActive(true);
            if (friendPanel != null) friendPanel.SetActive(false);
        }

        private void ShowFriendPanel()
        {
            if (mainPanel != null) mainPanel.SetActive(false);
            if (friendPanel != null) friendPanel.SetActive(true);
            // Clears the message from any earlier visit to the Friend panel.
            if (feedbackText != null) feedbackText.text = "";
        }

        // ─── Home パネルボタン ───────────────────────────────────

        private void OnPlayClicked()
        {
            // Quick play uses the literal room code "AUTO" in place of a player-chosen code, with
            // the default server endpoint.
            var session = new Minigame.Shell.Boundary.LauncherSession(
                playerName: PlayerName,
                mode: Minigame.Shell.Boundary.LaunchMode.Pvp,
                roomCode: "AUTO",
                serverEndpoint: DefaultEndpoint()
            );
            Launch(session);
        }

        private void OnFriendPlayClicked()
        {
            ShowFriendPanel();
        }

        private void OnExitClicked()
        {
            // The menu holds no session, so it reports the exit with null.
            Blackjack.Boundary.ResultReporter.ReportExit(null);
            Application.Quit();
        }

        // ─── FriendPlay パネルボタン ─────────────────────────────

        private void OnGenerateClicked()
        {
            var code = GenerateCode();
            if (roomCodeInput != null)
            {
                // Writing the code into the input field is what lets Copy and Join use it.
                roomCodeInput.text = code;
            }
            if (feedbackText != null)
            {
                feedbackText.text = L10n.T("code_generated_msg");
            }
        }

        private void OnCopyClicked()
        {
            // Guards both a missing input field and an empty field before touching the clipboard.
            if (roomCodeInput == null || string.IsNullOrEmpty(roomCodeInput.text))
            {
                if (feedbackText != null)
                {
                    feedbackText.text = L10n.T("nothing_to_copy_msg");
                }
                return;
            }
            GUIUtility.systemCopyBuffer = roomCodeInput.text;
            if (feedbackText != null)
            {
                // The localized template receives the copied code as its first format argument.
                feedbackText.text = string.Format(L10n.T("copied_msg"), roomCodeInput.text);
            }
        }

        private void OnJoinClicked()
        {
            // Normalizes typed codes, so " ab7k " becomes "AB7K", matching the uppercase form that
            // GenerateCode produces.
            var roomCode = roomCodeInput != null
                ? roomCodeInput.text.Trim().ToUpperInvariant()
                : "";

            // Whitespace-only input becomes empty after Trim and gets the prompt instead of a
            // launch.
            if (string.IsNullOrEmpty(roomCode))
            {
                if (feedbackText != null)
                {
                    feedbackText.text = L10n.T("enter_room_code_msg");
                }
                return;
            }

            var session = new Minigame.Shell.Boundary.LauncherSession(
                playerName: PlayerName,
                mode: Minigame.Shell.Boundary.LaunchMode.Pvp,
                roomCode: roomCode,
                serverEndpoint: DefaultEndpoint()
            );
            Launch(session);
        }

        // ─── 共通 ──────────────────────────────────────────────

        private static string GenerateCode()
        {
            // 23 letters (no I, L or O) and 8 digits (2–9) make 31 characters. Four independent
            // draws give 31^4 = 923,521 possible codes, and characters may repeat.
            var chars = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
            var sb = new StringBuilder(4);
            for (var i = 0; i < 4; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so the index is always
                // 0–30.
                sb.Append(chars[UnityEngine.Random.Range(0, chars.Length)]);
            }

            return sb.ToString();
        }

        private string DefaultEndpoint()
        {
            return Minigame.Shell.Boundary.LauncherBridge.DefaultServerEndpoint();
        }

        private void Launch(Minigame.Shell.Boundary.LauncherSession s)
        {
            // The session must be stored before the scene load, because the game scene reads it
            // from PendingSession.
            PendingSession.Set(s);
            Minigame.Shell.SceneRouter.Load(gameSceneName);
        }
    }
}
