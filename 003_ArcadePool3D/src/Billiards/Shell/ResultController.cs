/*
 * Drives the result screen. On Start it wires the back and exit buttons, then fills its labels
 * from PendingResult. With no result it shows placeholder texts and hides both name labels. With a
 * result it shows the mode, win or lose, the gain, and either the launcher profile name or the
 * session's player name. It then attaches a ResultPointEarner whose callback shows the point
 * balance before and after the gain. Back reloads the boot scene, and exit reports to the launcher
 * before quitting. SessionResult is the immutable outcome record read here.
 */
using Billiards.Boundary;
using Billiards.PointSdk;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Billiards.Shell
{
    public sealed class ResultController : MonoBehaviour
    {
        [SerializeField] private TMP_Text outcomeText;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private TMP_Text modeText;
        [SerializeField] private TMP_Text playerNameText;
        [SerializeField] private TMP_Text launcherNameText;
        [SerializeField] private TMP_Text currentPointText;
        [SerializeField] private Button backButton;
        [SerializeField] private Button exitButton;
        [SerializeField] private string bootSceneName = "Boot";

        private void Start()
        {
            if (backButton != null) backButton.onClick.AddListener(OnBackClicked);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);

            if (!PendingResult.HasResult)
            {
                if (outcomeText != null) outcomeText.text = L10n.T("no_result");
                if (scoreText != null) scoreText.text = L10n.T("no_session_msg");
                if (modeText != null) modeText.text = "";
                if (playerNameText != null) playerNameText.gameObject.SetActive(false);
                if (launcherNameText != null) launcherNameText.gameObject.SetActive(false);
                return;
            }

            // This is a direct cast, so a stored result of any other type throws here instead of
            // becoming null.
            var result = (SessionResult)PendingResult.Result;
            var session = PendingResult.Session;

            if (modeText != null)
            {
                modeText.text = session != null && session.Mode == LaunchMode.Pvp
                    ? string.Format(L10n.T("pvp_room"), session.RoomCode)
                    : L10n.T("solo_match");
            }
            if (outcomeText != null)
                outcomeText.text = result.LocalWon ? L10n.T("win_label") : L10n.T("lose_label");
            if (scoreText != null)
            {
                string pt = L10n.T("pt");
                scoreText.text = $"{L10n.T("net_gain")}  +{result.Gain} {pt}";
            }

            // The launcher name is used only when the profile is active and its label is assigned.
            // Otherwise the session name is shown, and a null session leaves that label blank.
            if (LauncherProfile.IsActive && launcherNameText != null)
            {
                if (playerNameText != null) playerNameText.gameObject.SetActive(false);
                launcherNameText.gameObject.SetActive(true);
                launcherNameText.text = LauncherProfile.PlayerName;
            }
            else if (playerNameText != null)
            {
                if (launcherNameText != null) launcherNameText.gameObject.SetActive(false);
                string name = session != null ? session.PlayerName : "";
                playerNameText.text = string.IsNullOrEmpty(name) ? "" : name;
            }

            // With no session or a negative LauncherCurrentPoint, the point label is hidden up
            // front. The earner callback below can show it again.
            if (currentPointText != null
                && (session == null || session.LauncherCurrentPoint < 0))
                currentPointText.gameObject.SetActive(false);

            int sdkGain = result.Gain;
            var earner = gameObject.AddComponent<ResultPointEarner>();
            // The callback gets the balance before earning. For example, before 120 with a gain of
            // 30 shows "120 → 150 pt", while a gain of 0 or less shows only "120 pt".
            earner.EarnGain(sdkGain, before =>
            {
                if (currentPointText == null) return;
                if (!currentPointText.gameObject.activeSelf)
                    currentPointText.gameObject.SetActive(true);
                string pt = L10n.T("pt");
                currentPointText.text = sdkGain > 0
                    ? $"{before} → {before + sdkGain} {pt}"
                    : $"{before} {pt}";
            }, matchWon: result.LocalWon);
        }

        private void OnBackClicked()
        {
            SceneRouter.Load(bootSceneName);
        }

        private void OnExitClicked()
        {
            // The exit report is sent before Application.Quit, which does nothing when running in
            // the Unity Editor.
            ResultReporter.ReportExit(PendingResult.Session);
            UnityEngine.Application.Quit();
        }
    }

    /// <summary>
    /// Immutable outcome record; a null winner label is stored as an empty string.
    /// </summary>
    public sealed class SessionResult : SessionResultBase
    {
        public bool LocalWon { get; }
        public string WinnerLabel { get; }
        public override int Gain { get; }
        public override bool IsPvp { get; }

        public SessionResult(bool localWon, string winnerLabel, int gain, bool isPvp)
        {
            LocalWon = localWon;
            WinnerLabel = winnerLabel ?? "";
            Gain = gain;
            IsPvp = isPvp;
        }
    }
}
