/*
 * Shows the outcome of a finished roulette session and returns the player to Boot. Start reads
 * what the Game scene left in PendingResult. With no result it shows placeholders and hides the
 * name and point labels. Otherwise it fills the mode, outcome, score, name and point labels,
 * reports the result, and starts a coroutine that awards Gain through PointEarner. That coroutine
 * rewrites the point label with the starting total passed back to it.
 */
using Minigame.Shell;
using Minigame.Shell.Boundary;
using PointSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Roulette.Views
{
    // Result panel: reads PendingResult, shows outcome + final chips, returns to
    // the Boot menu. No roulette logic — the Game scene already settled everything.
    // UI wiring is null-guarded so a partially wired scene does not throw.
    public sealed class RouletteResultController : MonoBehaviour
    {
        [SerializeField] string bootSceneName = "Boot";

        [SerializeField] TMP_Text outcomeText;
        [SerializeField] TMP_Text scoreText;
        [SerializeField] TMP_Text modeText;
        [SerializeField] TMP_Text playerNameText;
        [SerializeField] TMP_Text launcherNameText;
        [SerializeField] TMP_Text currentPointText;
        [SerializeField] Button backButton;
        [SerializeField] Button exitButton;

        /// <summary>
        /// Looked up once in Awake, before Start hands it to the earn coroutine;
        /// FindFirstObjectByType gives null if the scene has none.
        /// </summary>
        PointEarner pointEarner;

        void Awake()
        {
            pointEarner = FindFirstObjectByType<PointEarner>();
        }

        void Start()
        {
            if (backButton != null)
                backButton.onClick.AddListener(OnBackClicked);
            if (exitButton != null)
                exitButton.onClick.AddListener(OnExitClicked);

            if (!PendingResult.HasResult)
            {
                if (outcomeText != null)
                    outcomeText.text = L10n.T("outcome_no_result");
                if (scoreText != null)
                    scoreText.text = L10n.T("score_no_session");
                if (modeText != null)
                    modeText.text = "";
                if (currentPointText != null)
                    currentPointText.gameObject.SetActive(false);
                if (playerNameText != null)
                    playerNameText.gameObject.SetActive(false);
                if (launcherNameText != null)
                    launcherNameText.gameObject.SetActive(false);
                return;
            }

            // An explicit cast: a stored result of any other type throws InvalidCastException
            // here.
            var result = (RouletteSessionResult)PendingResult.Result;
            var session = PendingResult.Session;

            // With no session, the mode reads as solo even when the result itself records another
            // mode.
            if (modeText != null)
                modeText.text = session != null && session.Mode == LaunchMode.Pvp
                    ? string.Format(L10n.T("mode_pvp_format"), session.RoomCode)
                    : L10n.T("mode_solo");

            if (outcomeText != null)
                outcomeText.text = BuildOutcomeText(result);
            if (scoreText != null)
                scoreText.text = BuildScoreText(result);

            // An active launcher profile takes priority over the session's name; only one of the
            // two name labels is left visible.
            if (LauncherProfile.IsActive && launcherNameText != null)
            {
                if (playerNameText != null && playerNameText.gameObject.activeSelf)
                    playerNameText.gameObject.SetActive(false);
                if (!launcherNameText.gameObject.activeSelf)
                    launcherNameText.gameObject.SetActive(true);
                launcherNameText.text = LauncherProfile.PlayerName;
            }
            else if (playerNameText != null)
            {
                if (launcherNameText != null && launcherNameText.gameObject.activeSelf)
                    launcherNameText.gameObject.SetActive(false);
                // Falls back to an empty label when the session or its player name is missing.
                playerNameText.text = session != null && !string.IsNullOrEmpty(session.PlayerName)
                    ? session.PlayerName
                    : "";
            }

            if (currentPointText != null)
            {
                // A negative LauncherCurrentPoint, such as -1, means no starting point total is
                // known, so the label is hidden.
                bool hasPointBaseline = session != null
                    && session.LauncherCurrentPoint >= 0;
                if (currentPointText.gameObject.activeSelf != hasPointBaseline)
                    currentPointText.gameObject.SetActive(hasPointBaseline);

                if (hasPointBaseline)
                {
                    // Example: a baseline of 500 with Gain 30 shows the transition 500 to 530.
                    int after = session.LauncherCurrentPoint + result.Gain;
                    currentPointText.text = string.Format(
                        L10n.T("points_transition_format"),
                        session.LauncherCurrentPoint,
                        after);
                }
            }

            RouletteResultReporter.Report(result.FinalChips, result.RoundsPlayed, result.Mode, result.PlayerName);

            // Award the net profit through the SDK once it is connected and refresh
            // the header to the total it echoes back.
            int sdkGain = result.Gain;
            // Three states: null when chips end exactly at the starting amount, true above it,
            // false below; Gain is floored at 0, so a loss sends 0 with won false.
            bool? won = null;
            if (result.FinalChips != Roulette.Adapters.GameConstants.InitialChips)
                won = result.FinalChips > Roulette.Adapters.GameConstants.InitialChips;
            StartCoroutine(ResultPointEarn.EarnWhenConnected(pointEarner, sdkGain, "Roulette net profit", before =>
            {
                if (currentPointText == null)
                    return;
                if (!currentPointText.gameObject.activeSelf)
                    currentPointText.gameObject.SetActive(true);
                // This can show the label again even if the baseline check hid it. With before =
                // 1200 and sdkGain = 30 it shows 1200 to 1230; with no gain it shows the flat
                // total.
                currentPointText.text = sdkGain > 0
                    ? string.Format(L10n.T("points_transition_format"), before, before + sdkGain)
                    : string.Format(L10n.T("points_flat_format"), before);
            }, won));
        }

        static string BuildOutcomeText(RouletteSessionResult result)
        {
            // Gain is never negative, so this branch covers exactly zero gain and shows a flat 0.
            if (result.Gain <= 0)
                return string.Format(L10n.T("points_flat_format"), 0);

            return string.Format(L10n.T("outcome_gain_format"), result.Gain);
        }

        static string BuildScoreText(RouletteSessionResult result)
        {
            // Three localized lines joined with newlines: final chips, rounds played and net gain.
            return string.Format(L10n.T("score_final_chips_format"), result.FinalChips)
                   + "\n" + string.Format(L10n.T("score_rounds_played_format"), result.RoundsPlayed)
                   + "\n" + string.Format(L10n.T("score_net_gain_format"), result.Gain);
        }

        void OnBackClicked()
        {
            SceneRouter.Load(bootSceneName);
        }

        void OnExitClicked()
        {
            // Reported before Quit, in the same order the menu uses.
            RouletteResultReporter.ReportExit();
            Application.Quit();
        }
    }
}
