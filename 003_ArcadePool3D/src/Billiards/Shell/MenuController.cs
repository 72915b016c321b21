/*
 * Drives the Title menu's main and friend panels and starts matches. Awake sends the player back
 * to Boot if booting never ran; otherwise Start shows the main panel and wires every assigned
 * button. Play and Join both build a Pvp LauncherSession with the player name and the default
 * server endpoint, differing only in room code. Launch then resets the win streak, stores the
 * session and loads the Game scene.
 */
using Minigame.Shell.Boundary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LaunchMode = Minigame.Shell.Boundary.LaunchMode;

namespace Billiards.Shell
{
    // メニュー操作コントローラ。メインパネル (遊ぶ / 友だちと遊ぶ / 終了) とフレンドパネル
    // (ルームコード生成・コピー・参加) を切り替える。どちらの開始ボタンも Session を積んでから
    // Game シーンへ遷移するだけ。
    public sealed class MenuController : MonoBehaviour
    {
        // 自動マッチ用の予約コード。
        public const string AutoMatchCode = "AUTO";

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

        private bool redirectingToBoot;

        private void Awake()
        {
            // Boot を経ずに直接再生された場合は Boot シーンへ戻す。
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                Minigame.Shell.SceneRouter.Load(bootSceneName);
                return;
            }
        }

        private void Start()
        {
            // Awake's early return does not stop Start, so this check keeps a redirecting menu
            // from wiring its buttons.
            if (redirectingToBoot) return;

            ShowMainPanel();

            if (playButton != null) playButton.onClick.AddListener(OnPlayClicked);
            if (friendPlayButton != null) friendPlayButton.onClick.AddListener(ShowFriendPanel);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);

            if (generateButton != null) generateButton.onClick.AddListener(OnGenerateClicked);
            if (copyButton != null) copyButton.onClick.AddListener(OnCopyClicked);
            if (joinButton != null) joinButton.onClick.AddListener(OnJoinClicked);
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
            // Clears any earlier message each time the friend panel opens.
            if (feedbackText != null) feedbackText.text = "";
        }

        // 「遊ぶ」: 予約コード AUTO で自動マッチを開始する。
        private void OnPlayClicked()
        {
            string playerName = ResolvePlayerName();
            // Every Play press uses the same AutoMatchCode rather than a generated code.
            Launch(new LauncherSession(playerName, LaunchMode.Pvp, AutoMatchCode, LauncherBridge.DefaultServerEndpoint(), -1));
        }

        private void OnExitClicked()
        {
            // 終了を通知してからアプリを終了する。
            Billiards.Boundary.ResultReporter.ReportExit(null);
            // The exit is reported before Application.Quit, which has no effect in the editor.
            Application.Quit();
        }

        private void OnGenerateClicked()
        {
            string code = GenerateCode();
            if (roomCodeInput != null) roomCodeInput.text = code;
            // The new code replaces whatever was typed in the input field.
            if (feedbackText != null) feedbackText.text = L10n.T("code_generated_msg");
        }

        private void OnCopyClicked()
        {
            if (roomCodeInput == null || string.IsNullOrEmpty(roomCodeInput.text))
            {
                if (feedbackText != null) feedbackText.text = L10n.T("nothing_to_copy_msg");
                return;
            }
            // The text is copied exactly as typed, without the trimming and upper-casing that Join
            // applies.
            GUIUtility.systemCopyBuffer = roomCodeInput.text;
            if (feedbackText != null) feedbackText.text = string.Format(L10n.T("copied_msg"), roomCodeInput.text);
        }

        // 「参加する」: 入力された Room コードで同コード同士をマッチさせる。
        private void OnJoinClicked()
        {
            // Trims and upper-cases the input, so ' ab3k ' becomes 'AB3K', and typing 'auto'
            // yields AutoMatchCode, the same code Play uses. A null input field gives an empty
            // code and the prompt message.
            string code = roomCodeInput != null ? roomCodeInput.text.Trim().ToUpperInvariant() : "";
            if (string.IsNullOrEmpty(code))
            {
                if (feedbackText != null) feedbackText.text = L10n.T("enter_room_code_msg");
                return;
            }
            Launch(new LauncherSession(ResolvePlayerName(), LaunchMode.Pvp, code, LauncherBridge.DefaultServerEndpoint(), -1));
        }

        // Launcher 由来の LauncherProfile.PlayerName をそのまま採用し、供給がない時だけ "You"。
        private static string ResolvePlayerName()
        {
            // Falls back to 'You' only when the profile is inactive.
            return LauncherProfile.IsActive ? LauncherProfile.PlayerName : "You";
        }

        // 4 桁英大文字数字（O/0/I/1 など紛らわしい文字を除外）。
        private static string GenerateCode()
        {
            const string alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
            var sb = new System.Text.StringBuilder(4);
            // Random.Range with int bounds excludes the upper bound, so indices run from 0 to 30
            // over the 31-character alphabet. O is absent from the alphabet, so a generated code
            // can never equal AutoMatchCode.
            for (int i = 0; i < 4; i++) sb.Append(alphabet[UnityEngine.Random.Range(0, alphabet.Length)]);
            return sb.ToString();
        }

        private void Launch(LauncherSession s)
        {
            // 新しい対戦の開始時に連勝数の起点を揃える。
            BilliardsWinStreak.Reset();
            PendingSession.Set(s);
            Minigame.Shell.SceneRouter.Load(gameSceneName);
        }
    }
}
