/*
 * Holds the shell-side MonoBehaviours for the Reversi menu and result scenes. The language button
 * waits for localization to initialize. If the active profile disables switching, it pins English
 * and hides itself; otherwise its click steps through a preferred list of locale codes and
 * relabels the button. The menu sends the player to the boot scene until BootGate reports a boot.
 * After that it builds a LauncherSession for single or friend play, stores it with
 * PendingSession.Set and loads the game scene. The result screen reads PendingResult, fills its
 * texts, reports the outcome and starts a point-earning coroutine whose callback rewrites the
 * point line.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;
using Reversi.Settings;

namespace Reversi.Shell
{
    /// <summary>
    /// Language switcher button: cycles through available locales on click.
    /// Waits for the Unity Localization system to initialize on Start.
    /// </summary>
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Next is attached to this only after localization has initialized; if it is unassigned
        /// the label is still refreshed but clicks do nothing.
        /// </summary>
        [SerializeField] Button button;

        /// <summary>
        /// Entries are compared with Locale.Identifier.Code by exact string equality; codes with no
        /// matching available locale are skipped while cycling.
        /// </summary>
        [Tooltip("循環順。空なら LocalizationSettings の AvailableLocales 順をそのまま使う。")]
        [SerializeField] string[] preferredOrder = { "en", "ja", "zh-Hant", "zh-Hans", "ko" };
        /// <summary>
        /// Optional; UpdateLabel returns at once when this is unassigned.
        /// </summary>
        [SerializeField] TMP_Text label;

        /// <summary>
        /// Runs as a coroutine so both branches can wait for the localization initialization before
        /// reading AvailableLocales or setting SelectedLocale.
        /// </summary>
        IEnumerator Start()
        {
            // 言語ボタン非表示向け: アサイン済み profile の enableLanguageSwitcher=false のときは
            // EN に固定して自身を非表示する。
            Reversi.Settings.ReversiAssetProfile profile = Reversi.Settings.ReversiAssetProfile.LoadActive();
            // A missing profile counts as switching enabled; only an explicit false takes the
            // hidden path.
            if (profile != null && !profile.enableLanguageSwitcher)
            {
                yield return LocalizationSettings.InitializationOperation;
                Locale enLocale = FindLocale("en");
                // If no "en" locale is available the current selection is kept, but the object is
                // still hidden below.
                if (enLocale != null)
                {
                    LocalizationSettings.SelectedLocale = enLocale;
                }
                // Leaving here means the click listener is never added on this path.
                gameObject.SetActive(false);
                yield break;
            }

            yield return LocalizationSettings.InitializationOperation;
            if (button != null)
            {
                button.onClick.AddListener(Next);
            }
            UpdateLabel();
        }

        public void Next()
        {
            var locales = LocalizationSettings.AvailableLocales.Locales;
            // With no locales nothing changes and the label is not refreshed.
            if (locales == null || locales.Count == 0)
            {
                return;
            }
            // 現 locale の順位から1つ進める（preferredOrder に無い locale は先頭扱い）。
            var selected = LocalizationSettings.SelectedLocale;
            // Fallback order is AvailableLocales itself: a missing or unlisted selection gives pos
            // -1, which wraps to index 0; with 3 locales and index 2 selected, (2+1)%3 picks index
            // 0.
            if (preferredOrder == null || preferredOrder.Length == 0)
            {
                int pos = selected != null ? locales.IndexOf(selected) : -1;
                LocalizationSettings.SelectedLocale = locales[(pos + 1) % locales.Count];
                UpdateLabel();
                return;
            }
            // A code absent from preferredOrder gives -1, so next becomes 0 and cycling starts
            // from the first entry.
            int currentIndex = selected != null ? IndexInOrder(selected.Identifier.Code) : -1;
            int next = (currentIndex + 1) % preferredOrder.Length;
            // Scans at most Length entries from next, wrapping, and takes the first one that
            // exists. Example with the default order: from "zh-Hans" (3) next is "ko" (4); if "ko"
            // is unavailable idx wraps to 0 and "en" is chosen. If no entry exists the selection
            // is left unchanged.
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                int idx = (next + i) % preferredOrder.Length;
                var candidate = FindLocale(preferredOrder[idx]);
                if (candidate != null)
                {
                    LocalizationSettings.SelectedLocale = candidate;
                    UpdateLabel();
                    return;
                }
            }
        }

        /// <summary>
        /// Linear search returning the first matching position, so with duplicate codes the
        /// earliest one wins; -1 when absent.
        /// </summary>
        int IndexInOrder(string code)
        {
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                if (preferredOrder[i] == code) return i;
            }
            return -1;
        }

        /// <summary>
        /// Locale.Identifier.Code ("en","ja","zh-Hant",...) で AvailableLocales を検索する。
        /// GetLocale は ISO コードから解決できないため、自前探索することで zh-Hans / zh-Hant の
        /// ぶつかりを回避する。
        /// </summary>
        static Locale FindLocale(string code)
        {
            foreach (var l in LocalizationSettings.AvailableLocales.Locales)
            {
                // Case-sensitive match; the first locale with that code is returned.
                if (l.Identifier.Code == code) return l;
            }
            return null;
        }

        void UpdateLabel()
        {
            if (label == null)
            {
                return;
            }
            var selected = LocalizationSettings.SelectedLocale;
            // Shown when no locale is selected yet.
            if (selected == null)
            {
                label.text = "Lang";
                return;
            }
            // Native names exist only for these five codes; any other code is displayed as its raw
            // identifier.
            switch (selected.Identifier.Code)
            {
                case "en":
                    label.text = "English";
                    break;
                case "ja":
                    label.text = "日本語";
                    break;
                case "zh-Hant":
                    label.text = "繁體中文";
                    break;
                case "zh-Hans":
                    label.text = "简体中文";
                    break;
                case "ko":
                    label.text = "한국어";
                    break;
                default:
                    label.text = selected.Identifier.Code;
                    break;
            }
        }
    }

    /// <summary>
    /// Feeds the base class the active profile's language settings, or null when no profile loads.
    /// </summary>
    public sealed class LocalizedBadgeText : FenmeLia.Shared.Views.LocalizedBadgeTextBase
    {
        protected override SceneLanguageSettings ResolveLanguageSettings()
        {
            ReversiAssetProfile profile = ReversiAssetProfile.LoadActive();
            return profile != null ? profile.languageSettings : null;
        }
    }

    /// <summary>
    /// The negative execution order makes this component's Unity callbacks run before scripts at
    /// the default order of 0.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class MMFGate : FenmeLia.Shared.Views.MMFGateBase
    {
    }

    /// <summary>
    /// Reversi title screen with a Single Play button and a 2-player
    /// (Friend Play) panel: a 4-char room code is generated for the local
    /// player to share with a friend, who joins by entering it.
    /// </summary>
    public sealed class MenuController : MonoBehaviour
    {
        /// <summary>
        /// The same name goes into every session this menu creates, single or friend play.
        /// </summary>
        private const string PlayerName = "You";

        [SerializeField]
        private string gameSceneName = "Game";

        [SerializeField]
        private string bootSceneName = "Boot";

        [Header("Main Panel")]
        [SerializeField]
        private GameObject mainPanel;

        [SerializeField]
        private Button playButton;

        [SerializeField]
        private Button friendPlayButton;

        [SerializeField]
        private Button exitButton;

        [Header("Friend Panel")]
        [SerializeField]
        private GameObject friendPanel;

        [SerializeField]
        private TMP_InputField roomCodeInput;

        [SerializeField]
        private Button generateButton;

        [SerializeField]
        private Button copyButton;

        [SerializeField]
        private Button joinButton;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private TMP_Text feedbackText;

        /// <summary>
        /// Set in Awake so Start skips all UI wiring while the boot scene is loading.
        /// </summary>
        bool redirectingToBoot;

        /// <summary>
        /// Awake runs before Start, so the redirect decision is made before any button is wired.
        /// </summary>
        void Awake()
        {
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                Minigame.Shell.SceneRouter.Load(bootSceneName);
                return;
            }
        }

        private void Start()
        {
            if (redirectingToBoot)
            {
                return;
            }

            // Forces the main panel visible and the friend panel hidden, whatever state the scene
            // was saved in.
            ShowMainPanel();

            if (playButton != null)
            {
                playButton.onClick.AddListener(OnPlayClicked);
            }

            if (friendPlayButton != null)
            {
                friendPlayButton.onClick.AddListener(OnFriendPlayClicked);
            }

            if (exitButton != null)
            {
                exitButton.onClick.AddListener(OnExitClicked);
            }

            if (generateButton != null)
            {
                generateButton.onClick.AddListener(OnGenerateClicked);
            }

            if (copyButton != null)
            {
                copyButton.onClick.AddListener(OnCopyClicked);
            }

            if (joinButton != null)
            {
                joinButton.onClick.AddListener(OnJoinClicked);
            }

            if (backButton != null)
            {
                // Back only swaps panels; the typed room code stays in the input.
                backButton.onClick.AddListener(ShowMainPanel);
            }
        }

        private void ShowMainPanel()
        {
            if (mainPanel != null)
            {
                mainPanel.SetActive(true);
            }

            if (friendPanel != null)
            {
                friendPanel.SetActive(false);
            }
        }

        private void ShowFriendPanel()
        {
            if (mainPanel != null)
            {
                mainPanel.SetActive(false);
            }

            if (friendPanel != null)
            {
                friendPanel.SetActive(true);
            }

            if (feedbackText != null)
            {
                // Feedback is cleared each time the friend panel opens.
                feedbackText.text = "";
            }
        }

        // ---- Single Play ----

        private void OnPlayClicked()
        {
            // Single play uses the same Pvp mode and constructor as joining; only the room code
            // differs, "AUTO" here versus the typed code in OnJoinClicked.
            Minigame.Shell.Boundary.LauncherSession session = new Minigame.Shell.Boundary.LauncherSession(
                PlayerName,
                Minigame.Shell.Boundary.LaunchMode.Pvp,
                "AUTO",
                DefaultEndpoint(),
                -1);

            Launch(session);
        }

        // ---- Friend Play ----

        private void OnFriendPlayClicked()
        {
            ShowFriendPanel();
        }

        private void OnExitClicked()
        {
            // No session exists on the menu, so the exit report gets null.
            Reversi.Boundary.ResultReporter.ReportExit(null);
            Application.Quit();
        }

        private void OnGenerateClicked()
        {
            string code = GenerateCode();
            if (roomCodeInput != null)
            {
                // Overwrites anything already typed.
                roomCodeInput.text = code;
            }

            if (feedbackText != null)
            {
                feedbackText.text = L10n.T("code_generated_msg");
            }
        }

        private void OnCopyClicked()
        {
            if (roomCodeInput == null || string.IsNullOrEmpty(roomCodeInput.text))
            {
                if (feedbackText != null)
                {
                    feedbackText.text = L10n.T("nothing_to_copy_msg");
                }

                return;
            }

            // Copies the raw input, not trimmed or uppercased as OnJoinClicked does.
            GUIUtility.systemCopyBuffer = roomCodeInput.text;

            if (feedbackText != null)
            {
                // The localized "copied_msg" string must contain a {0} placeholder for the code.
                feedbackText.text = string.Format(L10n.T("copied_msg"), roomCodeInput.text);
            }
        }

        private void OnJoinClicked()
        {
            // Trimming and uppercasing turn "  ab3k " into "AB3K", so codes typed in lowercase
            // match generated ones; a missing input field yields "" and the empty-code message.
            string code = roomCodeInput != null ? roomCodeInput.text.Trim().ToUpperInvariant() : "";
            if (string.IsNullOrEmpty(code))
            {
                if (feedbackText != null)
                {
                    feedbackText.text = L10n.T("enter_room_code_msg");
                }

                return;
            }

            Minigame.Shell.Boundary.LauncherSession session = new Minigame.Shell.Boundary.LauncherSession(
                PlayerName,
                Minigame.Shell.Boundary.LaunchMode.Pvp,
                code,
                DefaultEndpoint(),
                -1);

            Launch(session);
        }

        // ---- Room code generation ----

        private static string GenerateCode()
        {
            // 31 symbols: the alphabet without I, L and O, plus digits without 0 and 1, giving
            // 31^4 = 923,521 possible codes.
            const string alphabet = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
            var sb = new System.Text.StringBuilder(4);
            for (int i = 0; i < 4; i++)
            {
                // Random.Range with ints excludes the upper bound, so indices run 0 to 30.
                sb.Append(alphabet[UnityEngine.Random.Range(0, alphabet.Length)]);
            }

            return sb.ToString();
        }

        private string DefaultEndpoint()
        {
            return Minigame.Shell.Boundary.LauncherBridge.DefaultServerEndpoint();
        }

        private void Launch(Minigame.Shell.Boundary.LauncherSession s)
        {
            // The session is stored before the scene load so the game scene can read it.
            PendingSession.Set(s);
            Minigame.Shell.SceneRouter.Load(gameSceneName);
        }
    }

    public sealed class ReversiResultController : MonoBehaviour
    {
        [SerializeField]
        private string bootSceneName = "Boot";

        [SerializeField]
        private TMP_Text outcomeText;

        [SerializeField]
        private TMP_Text scoreText;

        [SerializeField]
        private TMP_Text modeText;

        [SerializeField]
        private TMP_Text playerNameText;

        [SerializeField]
        private TMP_Text launcherNameText;

        [SerializeField]
        private TMP_Text currentPointText;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Button exitButton;

        private PointSDK.PointEarner pointEarner;

        private void Awake()
        {
            // A missing earner is only logged; the null is still passed to EarnWhenConnected in
            // Start.
            pointEarner = UnityEngine.Object.FindFirstObjectByType<PointSDK.PointEarner>();
            if (pointEarner == null)
            {
                Debug.LogWarning("[ReversiResult] PointEarner がシーンに見つかりません (Boot の PointSDKPersistent を確認)。");
            }
        }

        private void Start()
        {
            if (backButton != null)
            {
                backButton.onClick.AddListener(OnBackClicked);
            }

            if (exitButton != null)
            {
                exitButton.onClick.AddListener(OnExitClicked);
            }

            // Without a result only the placeholder texts are shown, and the name and point lines
            // are hidden.
            if (!Minigame.Shell.Boundary.PendingResult.HasResult)
            {
                if (outcomeText != null)
                {
                    outcomeText.text = L10n.T("no_result");
                }

                if (scoreText != null)
                {
                    scoreText.text = L10n.T("no_session_msg");
                }

                if (modeText != null)
                {
                    modeText.text = "";
                }

                if (currentPointText != null)
                {
                    currentPointText.gameObject.SetActive(false);
                }

                if (playerNameText != null)
                {
                    playerNameText.gameObject.SetActive(false);
                }

                if (launcherNameText != null)
                {
                    launcherNameText.gameObject.SetActive(false);
                }

                return;
            }

            // The cast assumes the pending result is a ReversiSessionResult; any other type throws
            // InvalidCastException here.
            Reversi.Boundary.ReversiSessionResult result =
                (Reversi.Boundary.ReversiSessionResult)Minigame.Shell.Boundary.PendingResult.Result;
            var session = Minigame.Shell.Boundary.PendingResult.Session;

            if (modeText != null && session != null)
            {
                modeText.text = session.Mode == Minigame.Shell.Boundary.LaunchMode.Pvp
                    ? string.Format(L10n.T("pvp_room"), session.RoomCode)
                    : L10n.T("");
            }

            if (outcomeText != null)
            {
                outcomeText.text = BuildOutcomeText(result);
            }

            if (scoreText != null)
            {
                scoreText.text = BuildScoreText(result);
            }

            // ShowNames may fill the point line with a projected total before the earning callback
            // overwrites it.
            ShowNames(session);

            // The result is reported only when a session exists.
            if (session != null)
            {
                Reversi.Boundary.ResultReporter.Report(session, result);
            }

            int sdkGain = result.Chips;

            // pointWin stays null for a draw, a single game with any other result string, zero
            // games, or an exact split. Example: 3 wins of 5 gives 6 > 5, so true; 1 of 4 gives
            // false; 2 of 4 stays null.
            bool? pointWin = null;
            if (result.GamesPlayed == 1)
            {
                if (result.Result == "win")
                {
                    pointWin = true;
                }
                else if (result.Result == "lose")
                {
                    pointWin = false;
                }
            }
            else if (result.GamesPlayed > 1 && result.GamesWon * 2 != result.GamesPlayed)
            {
                pointWin = result.GamesWon * 2 > result.GamesPlayed;
            }
            // The callback gets the point total before the gain. It reactivates the line ShowNames
            // may have hidden and shows "before → before+gain pt", or only the total when the gain
            // is 0 or less.
            StartCoroutine(PointSDK.ResultPointEarn.EarnWhenConnected(pointEarner, sdkGain, "Reversi session reward", before =>
            {
                if (currentPointText == null)
                {
                    return;
                }

                if (!currentPointText.gameObject.activeSelf)
                {
                    currentPointText.gameObject.SetActive(true);
                }

                string ptUnit = L10n.T("pt");
                currentPointText.text = sdkGain > 0
                    ? string.Format("{0} → {1} {2}", before, before + sdkGain, ptUnit)
                    : string.Format("{0} {1}", before, ptUnit);
            }, pointWin));
        }

        private void ShowNames(Minigame.Shell.Boundary.LauncherSession session)
        {
            // The launcher profile's name takes precedence, but only when a launcher text exists
            // to hold it.
            if (Minigame.Shell.Boundary.LauncherProfile.IsActive && launcherNameText != null)
            {
                if (playerNameText != null)
                {
                    playerNameText.gameObject.SetActive(false);
                }

                launcherNameText.gameObject.SetActive(true);
                launcherNameText.text = Minigame.Shell.Boundary.LauncherProfile.PlayerName;
            }
            else if (playerNameText != null)
            {
                if (launcherNameText != null)
                {
                    launcherNameText.gameObject.SetActive(false);
                }

                // The active state of playerNameText is left as the scene has it.
                playerNameText.text = session != null ? session.PlayerName : "";
            }

            if (currentPointText != null)
            {
                // A negative LauncherCurrentPoint hides the line. Example: 120 points and 30 chips
                // show "120 → 150 pt".
                bool hasPoints = session != null && session.LauncherCurrentPoint >= 0;
                currentPointText.gameObject.SetActive(hasPoints);
                if (hasPoints)
                {
                    // Re-reads PendingResult with the same cast Start already made.
                    Reversi.Boundary.ReversiSessionResult current =
                        (Reversi.Boundary.ReversiSessionResult)Minigame.Shell.Boundary.PendingResult.Result;
                    int after = session.LauncherCurrentPoint + current.Chips;
                    currentPointText.text = string.Format("{0} → {1} {2}", session.LauncherCurrentPoint, after, L10n.T("pt"));
                }
            }
        }

        private static string BuildOutcomeText(Reversi.Boundary.ReversiSessionResult result)
        {
            // Any result string other than "win" or "draw" shows the lose label.
            string outcome = result.Result == "win"
                ? L10n.T("win_label")
                : result.Result == "draw" ? L10n.T("draw_label") : L10n.T("lose_label");

            // The reward suffix is added only for positive chips.
            if (result.Chips <= 0)
            {
                return outcome;
            }

            return string.Format("{0}  +{1} {2}", outcome, result.Chips, L10n.T("pt"));
        }

        private static string BuildScoreText(Reversi.Boundary.ReversiSessionResult result)
        {
            // Builds three lines: stone counts, wins over games played, and a reward line that
            // appears even when chips are 0 ("+0").
            return string.Format(
                       "{0} {1}  -  {2} {3}\n",
                       L10n.T("black_label"),
                       result.BlackCount,
                       L10n.T("white_label"),
                       result.WhiteCount) +

                   string.Format(
                       "{0} {1} / {2} {3}\n",
                       L10n.T("wins_label"),
                       result.GamesWon,
                       L10n.T("games_played_label"),
                       result.GamesPlayed) +

                   string.Format("{0} +{1} {2}", L10n.T("reward_label"), result.Chips, L10n.T("pt"));
        }

        private void OnBackClicked()
        {
            // Back goes to the boot scene, not straight to the menu.
            Minigame.Shell.SceneRouter.Load(bootSceneName);
        }

        private void OnExitClicked()
        {
            // Unlike the menu's exit, this passes the stored session, which may itself be null.
            Reversi.Boundary.ResultReporter.ReportExit(Minigame.Shell.Boundary.PendingResult.Session);
            Application.Quit();
        }
    }

    /// <summary>
    /// Empty subclass; all behaviour comes from the base class.
    /// </summary>
    public sealed class ReversiTitleLauncherDisplay : Minigame.Shell.TitleLauncherDisplayBase
    {
    }

    /// <summary>
    /// Empty subclass; all behaviour comes from the base class.
    /// </summary>
    public sealed class SimpleCameraShake : FenmeLia.Shared.Views.SimpleCameraShakeBase
    {
    }
}
