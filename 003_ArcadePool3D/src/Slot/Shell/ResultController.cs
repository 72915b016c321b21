/*
 * Result screen that reads the slot result left in PendingResult and fills the outcome, score,
 * player-name and point texts from it. Start wires the back and exit buttons and shows a no-result
 * message when nothing is pending. Otherwise it formats the net gain and final coins, chooses the
 * launcher or session player name, and shows a point transition. It then adds a ResultPointEarner
 * to settle points, through escrow in launcher mode or by net gain otherwise. Back returns to
 * Boot, whose Awake empties the handoff slots.
 */
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Slot.PointSdk;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Slot.Shell
{
    /// <summary>
    /// 受け渡し器（PendingResult）に入った結果を表示し、Boot 経由でタイトルに戻す画面の制御。
    /// </summary>
    public sealed class ResultController : MonoBehaviour
    {
        [SerializeField] private TMP_Text outcomeText;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private TMP_Text playerNameText;
        [SerializeField] private TMP_Text launcherNameText;
        [SerializeField] private TMP_Text currentPointText;
        [SerializeField] private Button backButton;
        [SerializeField] private Button exitButton;

        [SerializeField] private string bootSceneName = "Boot";

        private void Start()
        {
            // The listeners are added before the no-result return so both buttons still work on
            // the empty screen.
            if (backButton != null) backButton.onClick.AddListener(OnBackClicked);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);

            if (!PendingResult.HasResult)
            {
                if (outcomeText != null) outcomeText.text = L10n.T("no_result");
                if (scoreText != null) scoreText.text = L10n.T("no_session_msg");
                if (currentPointText != null) currentPointText.gameObject.SetActive(false);
                if (playerNameText != null) playerNameText.gameObject.SetActive(false);
                if (launcherNameText != null) launcherNameText.gameObject.SetActive(false);
                return;
            }

            // The cast requires the pending result to be a SessionResult; any other type throws
            // here.
            var result = (SessionResult)PendingResult.Result;
            var session = PendingResult.Session;

            int net = result.Gain;
            // Only a positive net uses the gain wording; zero and losses use the flat format with
            // the signed value.
            if (outcomeText != null)
                outcomeText.text = net > 0
                    ? string.Format(L10n.T("outcome_gain_format"), net)
                    : string.Format(L10n.T("points_flat_format"), net);
            if (scoreText != null)
                scoreText.text = string.Format(L10n.T("score_final_coins_format"), result.FinalCoins)
                                 + "\n" + string.Format(L10n.T("score_net_gain_format"), net);

            // ランチャーから起動した場合は、スロット独自のプレイヤー名（playerNameText）の
            // 代わりにランチャーで設定した名前を表示する。
            bool launcherIdentity =
                LauncherProfile.IsActive &&
                launcherNameText != null;

            // Only one name text stays visible. The launcher name wins when a launcher profile is
            // active and its text is assigned.
            if (launcherIdentity)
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
                playerNameText.text = session != null && !string.IsNullOrEmpty(session.PlayerName)
                    ? session.PlayerName
                    : "";
            }

            if (currentPointText != null)
            {
                // セッションが現在 Point を持っている場合だけ表示し、値を捏造しない。
                bool hasDest = session != null && session.LauncherCurrentPoint >= 0;
                if (currentPointText.gameObject.activeSelf != hasDest)
                    currentPointText.gameObject.SetActive(hasDest);

                if (hasDest)
                {
                    int gain = result.Gain;
                    int before = session.LauncherCurrentPoint;
                    // Example: before 100 and gain -30 pass 100 and 70 to the transition format.
                    int after = before + gain;
                    currentPointText.text = string.Format(L10n.T("points_transition_format"), before, after);
                }
            }

            // ランチャーモードでは「開始残高 -> 結果の残高」を表示し、エスクローを清算する。
            if (result.LauncherMode)
            {
                // In launcher mode, this replaces the session-based text with start balance to
                // final coins and forces it visible.
                if (currentPointText != null)
                {
                    if (!currentPointText.gameObject.activeSelf)
                        currentPointText.gameObject.SetActive(true);
                    currentPointText.text = string.Format(
                        L10n.T("points_transition_format"),
                        SlotLauncherStake.StartBalance, result.FinalCoins);
                }

                // A new ResultPointEarner is added each time Start runs on this object.
                // SettleEscrow receives both the final coins and the net.
                gameObject.AddComponent<ResultPointEarner>()
                    .SettleEscrow(result.FinalCoins, net);
            }
            else
            {
                // 差分の Point 反映は ResultPointEarner に任せ、反映前の値を受け取って表示する。
                gameObject.AddComponent<ResultPointEarner>().SettleNet(net, before =>
                {
                    // Runs when ResultPointEarner reports the point value before net is applied,
                    // and overwrites any text set above.
                    if (currentPointText == null)
                        return;
                    if (!currentPointText.gameObject.activeSelf)
                        currentPointText.gameObject.SetActive(true);

                    // A zero net shows only the unchanged value; for example, before 50 shows a
                    // flat 50.
                    currentPointText.text = net != 0
                        ? string.Format(L10n.T("points_transition_format"), before, before + net)
                        : string.Format(L10n.T("points_flat_format"), before);
                });
            }
        }

        private void OnBackClicked()
        {
            // Going through Boot rather than Title lets Boot clear PendingResult and the other
            // handoff state.
            SceneRouter.Load(bootSceneName);
        }

        private void OnExitClicked()
        {
            Application.Quit();
        }
    }
}
