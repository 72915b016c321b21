/*
 * Sends the player to the Boot scene if the shell has not booted; otherwise it wires the menu
 * buttons and starts on the main panel. Quick play and join both build a PvP LauncherSession with
 * the default server endpoint and -1 as the last argument. They store it in PendingSession and
 * then load the Game scene. The friend panel makes a four-character room code, copies it to the
 * clipboard and shows localized feedback for each action.
 */
using System.Text;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Roulette.Views
{
    // Welcome panel + friend panel for Roulette. Owns no roulette logic — it only
    // hands a session to the shell and loads the Game scene. Visibility is toggled
    // with SetActive.
    public sealed class MenuController : MonoBehaviour
    {
        [SerializeField] string gameSceneName = "Game";
        [SerializeField] string bootSceneName = "Boot";

        [Header("Main Panel")]
        [SerializeField] GameObject mainPanel;
        [SerializeField] Button playButton;
        [SerializeField] Button friendPlayButton;
        [SerializeField] Button exitButton;

        [Header("Friend Panel")]
        [SerializeField] GameObject friendPanel;
        [SerializeField] TMP_InputField roomCodeInput;
        [SerializeField] Button generateButton;
        [SerializeField] Button copyButton;
        [SerializeField] Button joinButton;
        [SerializeField] Button backButton;
        [SerializeField] TMP_Text feedbackText;

        // ── Shell integration ──────────────────────────────────────────
        // PlayerName comes from the launcher profile when one is active.
        static string PlayerName =>
            LauncherProfile.IsActive ? LauncherProfile.PlayerName : "You";

        /// <summary>
        /// Set in Awake when a Boot redirect is under way, so Start leaves this soon-to-be-replaced
        /// scene unwired.
        /// </summary>
        bool redirectingToBoot;

        void Awake()
        {
            // Awake runs before any Start, so the redirect begins before buttons or panels are
            // touched.
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                SceneRouter.Load(bootSceneName);
            }
        }

        void Start()
        {
            // Without this return, listeners would be added and panels shown in a scene that is
            // already being left.
            if (redirectingToBoot)
                return;

            // Forces the starting state, main panel on and friend panel off, whatever the scene
            // saved.
            ShowMainPanel();

            if (playButton != null)
                playButton.onClick.AddListener(OnPlayClicked);
            if (friendPlayButton != null)
                friendPlayButton.onClick.AddListener(OnFriendPlayClicked);
            if (exitButton != null)
                exitButton.onClick.AddListener(OnExitClicked);

            if (generateButton != null)
                generateButton.onClick.AddListener(OnGenerateClicked);
            if (copyButton != null)
                copyButton.onClick.AddListener(OnCopyClicked);
            if (joinButton != null)
                joinButton.onClick.AddListener(OnJoinClicked);
            // Back goes straight to ShowMainPanel; any feedback text stays until the friend panel
            // is opened again.
            if (backButton != null)
                backButton.onClick.AddListener(ShowMainPanel);
        }

        void ShowMainPanel()
        {
            if (mainPanel != null)
                mainPanel.SetActive(true);
            if (friendPanel != null)
                friendPanel.SetActive(false);
        }

        void ShowFriendPanel()
        {
            if (mainPanel != null)
                mainPanel.SetActive(false);
            if (friendPanel != null)
                friendPanel.SetActive(true);

            // Clears feedback left from an earlier visit to the friend panel.
            if (feedbackText != null)
                feedbackText.text = "";
        }

        void OnPlayClicked()
        {
            // Quick play passes the fixed room code "AUTO" in place of a typed code; the rest
            // matches OnJoinClicked.
            var session = new LauncherSession(PlayerName, LaunchMode.Pvp,
                "AUTO", LauncherBridge.DefaultServerEndpoint(), -1);
            Launch(session);
        }

        void OnFriendPlayClicked()
        {
            ShowFriendPanel();
        }

        void OnExitClicked()
        {
            // The exit is reported before Quit, since nothing after Quit is relied on to run.
            RouletteResultReporter.ReportExit();
            Application.Quit();
        }

        void OnGenerateClicked()
        {
            string code = GenerateCode();
            if (roomCodeInput != null)
                roomCodeInput.text = code;

            if (feedbackText != null)
                feedbackText.text = L10n.T("msg_code_generated");
        }

        void OnCopyClicked()
        {
            // A missing input field and an empty code both count as nothing to copy.
            if (roomCodeInput == null || string.IsNullOrEmpty(roomCodeInput.text))
            {
                if (feedbackText != null)
                    feedbackText.text = L10n.T("msg_nothing_to_copy");
                return;
            }

            // Puts the code on the system clipboard for the player to paste elsewhere.
            GUIUtility.systemCopyBuffer = roomCodeInput.text;

            if (feedbackText != null)
                feedbackText.text = string.Format(L10n.T("msg_copied_format"), roomCodeInput.text);
        }

        void OnJoinClicked()
        {
            // Trimming and uppercasing turn " ab3k " into "AB3K", the form GenerateCode produces;
            // with no input field the code is empty and the prompt below is shown.
            string code = roomCodeInput != null
                ? roomCodeInput.text.Trim().ToUpperInvariant()
                : "";

            if (string.IsNullOrEmpty(code))
            {
                if (feedbackText != null)
                    feedbackText.text = L10n.T("msg_enter_room_code");
                return;
            }

            var session = new LauncherSession(PlayerName, LaunchMode.Pvp,
                code, LauncherBridge.DefaultServerEndpoint(), -1);
            Launch(session);
        }

        static string GenerateCode()
        {
            // 31 symbols, so four picks give 31^4 = 923,521 possible codes; Random.Range with int
            // bounds excludes the upper bound, so indexes run 0–30.
            const string chars = "ABCDEFGHJKMNPQRSTUVWXYZ23456789"; // no I, O, 1, 0
            var sb = new StringBuilder(4);
            for (int i = 0; i < 4; i++)
                sb.Append(chars[Random.Range(0, chars.Length)]);
            return sb.ToString();
        }

        void Launch(LauncherSession s)
        {
            // The session is stored first so it is already in place when the Game scene loads.
            PendingSession.Set(s);
            SceneRouter.Load(gameSceneName);
        }
    }
}
