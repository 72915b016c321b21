/*
 * Shows the session result handed over in PendingResult and credits its Gain as points. Start
 * wires the back button to load Boot, and the exit button to report an exit and quit. With no
 * SessionResult it shows a dash and stops there. Otherwise it fills the outcome and score texts
 * and decides the win flag by comparing the final chips with the starting chips. It then starts a
 * coroutine that earns the points once connected.
 */
using Baccarat.Adapters;
using Baccarat.Boundary;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using PointSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Shell
{
    /// <summary>
    /// Result: PendingResult の最終チップ・ラウンド数・終了理由を表示し、純益 (Gain) を PointEarner で加算する。
    /// 結果の送信は BaccaratGame が済ませている。
    /// </summary>
    public sealed class ResultController : MonoBehaviour
    {
        [SerializeField] private string bootSceneName = "Boot";
        [SerializeField] private TMP_Text outcomeText;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private TMP_Text pointText;
        [SerializeField] private Button backButton;
        [SerializeField] private Button exitButton;
        [SerializeField] private string outcomeFormat = "+{0} pt ({1})";
        [SerializeField] private string scoreFormat = "Chips {0} / Rounds {1}";
        [SerializeField] private string pointFormat = "{0} pt → {1} pt";

        private void Start()
        {
            if (backButton != null) backButton.onClick.AddListener(() => SceneRouter.Load(bootSceneName));
            if (exitButton != null) exitButton.onClick.AddListener(OnExit);
            if (!(PendingResult.Result is SessionResult result))
            {
                if (outcomeText != null) outcomeText.text = "-";
                return;
            }
            if (outcomeText != null) outcomeText.text = string.Format(outcomeFormat, result.Gain, result.EndReason);
            if (scoreText != null) scoreText.text = string.Format(scoreFormat, result.FinalChips, result.RoundsPlayed);

            // Ending level with the starting stack reports no match result.
            bool? won = result.FinalChips == GameConstants.InitialChips ? (bool?)null : result.FinalChips > GameConstants.InitialChips;
            // The point text is written only from the callback's before value: before 120 with
            // Gain 30 shows "120 pt → 150 pt".
            StartCoroutine(ResultPointEarn.EarnWhenConnected(FindFirstObjectByType<PointEarner>(), result.Gain, "Baccarat net profit",
                before => { if (pointText != null) pointText.text = string.Format(pointFormat, before, before + result.Gain); }, won));
        }

        private void OnExit()
        {
            ResultReporter.ReportExit(PendingResult.Session);
            Application.Quit();
        }
    }
}
