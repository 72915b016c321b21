/*
 * Shows the finished session on the result scene and credits its net gain as points. Awake finds a
 * PointEarner, and Start hands it to ResultPointEarn.EarnWhenConnected. When PendingResult has no
 * result, Start shows placeholder text and hides the point and name texts. Otherwise it fills
 * mode, outcome, score and name. It previews the point change from the launcher's current point,
 * then starts the earn coroutine, whose callback rewrites that preview with the balance the SDK
 * reports. Back returns to the boot scene; Exit reports the session and quits.
 */
using Blackjack.Adapters;
using Minigame.Shell.Boundary;
using PointSDK;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Blackjack.Views
{
    /// <summary>
    /// Result.unity の制御。手札結果を表示し、Back で Boot シーンへ戻り、
    /// Exit でセッション結果を返してゲーム終了する。
    /// </summary>
    public sealed class ResultController : MonoBehaviour
    {
        [SerializeField]
        private string bootSceneName = "Boot";

        [SerializeField] private TMP_Text outcomeText;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private TMP_Text modeText;
        [SerializeField] private TMP_Text playerNameText;
        [SerializeField] private TMP_Text launcherNameText;
        [SerializeField] private TMP_Text currentPointText;
        [SerializeField] private Button backButton;
        [SerializeField] private Button exitButton;

        private PointEarner pointEarner;

        private void Awake()
        {
            // Done in Awake so the earner, possibly null with only a warning, is ready when Start
            // passes it to the earn coroutine.
            pointEarner = FindFirstObjectByType<PointEarner>();
            if (pointEarner == null)
            {
                Debug.LogWarning(
                    "[ResultController] PointEarner がシーンに見つかりません。Result.unity の PointEarner / Boot.unity の PointSDKPersistent を確認してください。");
            }
        }

        private void Start()
        {
            if (backButton != null) backButton.onClick.AddListener(OnBackClicked);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);

            if (!PendingResult.HasResult)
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

            // The stored result is cast to SessionResult; the session comes from the same
            // PendingResult holder.
            var result = (SessionResult)PendingResult.Result;
            var session = PendingResult.Session;

            if (modeText != null)
            {
                modeText.text = session.Mode == LaunchMode.Pvp
                    ? string.Format(L10n.T("pvp_room"), session.RoomCode)
                    : L10n.T("");
            }

            if (outcomeText != null)
            {
                outcomeText.text = BuildOutcomeText(result);
            }

            if (scoreText != null)
            {
                scoreText.text = BuildScoreText(session, result);
            }

            // 名前表示: ランチャー認証済みならランチャー側の名前のみ、未認証なら自分の名前のみ。
            if (LauncherProfile.IsActive && launcherNameText != null)
            {
                if (playerNameText != null && playerNameText.gameObject.activeSelf)
                {
                    playerNameText.gameObject.SetActive(false);
                }
                if (!launcherNameText.gameObject.activeSelf)
                {
                    launcherNameText.gameObject.SetActive(true);
                }
                launcherNameText.text = LauncherProfile.PlayerName;
            }
            else if (playerNameText != null)
            {
                if (launcherNameText != null && launcherNameText.gameObject.activeSelf)
                {
                    launcherNameText.gameObject.SetActive(false);
                }
                // A null player name is shown as an empty string.
                playerNameText.text = string.IsNullOrEmpty(session.PlayerName) ? "" : session.PlayerName;
            }

            // Live update: show current Point from the launcher session.
            if (currentPointText != null)
            {
                // A negative LauncherCurrentPoint means no known balance, and the point text is
                // hidden. For example, 120 points with a Gain of 30 shows "120 → 150 pt".
                var hasPoint = session.LauncherCurrentPoint >= 0;
                if (currentPointText.gameObject.activeSelf != hasPoint)
                {
                    currentPointText.gameObject.SetActive(hasPoint);
                }
                if (hasPoint)
                {
                    var ptLabel = L10n.T("pt");
                    var after = session.LauncherCurrentPoint + result.Gain;
                    currentPointText.text = $"{session.LauncherCurrentPoint} → {after} {ptLabel}";
                }
            }

            // SDK earn call: the closure updates the point display once the SDK
            // reports the balance. The win flag is left unset when the final chips
            // equal the starting 100.
            var sdkGain = result.Gain;
            // null means a draw. For example, final chips of 130 give true and 80 give false.
            bool? won = null;
            if (result.FinalChips != GameConstants.InitialChips)
            {
                won = result.FinalChips > GameConstants.InitialChips;
            }
            // The callback replaces the earlier preview using the reported balance. It re-shows
            // the text even if it was hidden, and for a Gain of zero or less it shows only the
            // balance, such as "120 pt".
            StartCoroutine(ResultPointEarn.EarnWhenConnected(
                pointEarner,
                sdkGain,
                "Blackjack net profit",
                before =>
                {
                    if (currentPointText == null) { return; }
                    if (!currentPointText.gameObject.activeSelf) { currentPointText.gameObject.SetActive(true); }
                    var ptLabel = L10n.T("pt");
                    currentPointText.text = sdkGain > 0
                        ? $"{before} → {before + sdkGain} {ptLabel}"
                        : $"{before} {ptLabel}";
                },
                won
            ));
        }

        private string BuildOutcomeText(SessionResult result)
        {
            var pointLabel = L10n.T("pt");
            // A zero or negative gain is shown as "0 pt" here, while BuildScoreText prints the raw
            // Gain, including negative values.
            if (result.Gain > 0)
            {
                return $"+{result.Gain} {pointLabel}";
            }
            return $"0 {pointLabel}";
        }

        private string BuildScoreText(LauncherSession session, SessionResult result)
        {
            var pointLabel = L10n.T("pt");
            // Three lines, each with a localized label and its value separated by two spaces; the
            // session argument is not read.
            return $"{L10n.T("final_chips")}  {result.FinalChips}\n" +
                   $"{L10n.T("rounds_played")}  {result.RoundsPlayed}\n" +
                   $"{L10n.T("net_gain")}  {result.Gain} {pointLabel}";
        }

        private void OnBackClicked()
        {
            // Back goes to the boot scene, not directly to the menu.
            Minigame.Shell.SceneRouter.Load(bootSceneName);
        }

        private void OnExitClicked()
        {
            // Unlike the menu's exit, this one reports the finished session before quitting.
            Blackjack.Boundary.ResultReporter.ReportExit(PendingResult.Session);
            Application.Quit();
        }
    }
}
