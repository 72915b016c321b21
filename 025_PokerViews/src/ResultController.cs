/*
 * Shows the stored session result on the result screen and wires up its two buttons. Awake looks
 * up the shared point earner. Start then registers Back and Exit, and it stops with placeholder
 * texts when no result is pending. Otherwise it fills the mode, outcome, score, name and point
 * labels from the pending result and session. Finally it starts a coroutine that earns the gain
 * through the earner and rewrites the point label with the balance that coroutine reports. Every
 * label and button is optional, and each null reference is skipped.
 */
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Poker.Adapters;
using Poker.Boundary;
using PointSDK;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Poker.Views
{
    // 【責任】
    // 1ミニゲームパターンにおける「ResultScene」用の View コンポーネント。
    // 【処理フロー (このゲーム視点)】
    // 1. PendingResult に保持された SessionResult を受け取って表示する
    // 2. プレイヤーが「Back」を押すと次の Scene (Boot) に戻り、
    //    「Exit」を押すと ResultReporter.ReportExit で終了を報告してアプリを終了する
    public sealed class ResultController : MonoBehaviour
    {
        /// <summary>
        /// Scene name passed to SceneRouter when Back is pressed, and it can be changed in the
        /// inspector.
        /// </summary>
        [SerializeField] private string bootSceneName = "Boot";
        
        // インスペクタから直接 TMP_Text 参照を流し込む余地を残す
        [SerializeField] private TMP_Text outcomeText;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private TMP_Text modeText;
        [SerializeField] private TMP_Text playerNameText;       // ソロモード
        [SerializeField] private TMP_Text launcherNameText;     // LAUNCHER経由
        [SerializeField] private TMP_Text currentPointText;     // 結果画面「現在ポイント」表示
        [SerializeField] private Button backButton;
        [SerializeField] private Button exitButton;

        // ゲーム結果受取時の SDK earn: PointSDKPersistent の PointEarner を本 View で使う
        private PointEarner pointEarner;

        /// <summary>
        /// Runs before Start, so pointEarner is already resolved (or null) when Start launches the
        /// earn coroutine.
        /// </summary>
        private void Awake()
        {
            // PointEarner を runtime で取得
            pointEarner = FindFirstObjectByType<PointEarner>();
            // A missing earner only logs a warning, and Start still runs and hands the null value
            // to the earn coroutine.
            if (pointEarner == null)
            {
                Debug.LogWarning("[ResultController] PointEarner がシーンに見つかりません。" +
                                 "Boot.unity の PointSDKPersistent GO が抜けていないか確認してください。");
            }
        }

        /// <summary>
        /// Listeners are added before the result check, so Back and Exit also work on the no-result
        /// screen.
        /// </summary>
        private void Start()
        {
            // Back / Exit ともに常に登録する。
            if (backButton != null) backButton.onClick.AddListener(OnBackClicked);
            if (exitButton != null) exitButton.onClick.AddListener(OnExitClicked);

            // With no pending result, nothing more is read from PendingResult and no points are
            // earned.
            if (!PendingResult.HasResult)
            {
                if (outcomeText != null) outcomeText.text = L10n.T("no_result");
                if (scoreText != null)   scoreText.text = L10n.T("no_session_msg");
                if (modeText != null)    modeText.text = "";
                // currentPointText も隠す
                if (currentPointText != null) currentPointText.gameObject.SetActive(false);
                // 結果が無いシナリオでは両方非表示
                if (playerNameText != null)   playerNameText.gameObject.SetActive(false);
                if (launcherNameText != null) launcherNameText.gameObject.SetActive(false);
                return;
            }
            
            // 結果を取り出して表示を更新する
            var result = (SessionResult)PendingResult.Result;
            var session = PendingResult.Session;

            if (modeText != null)
                modeText.text = session.Mode == LaunchMode.Pvp
                    ? string.Format(L10n.T("pvp_room"), session.RoomCode)
                    : L10n.T("");

            if (outcomeText != null)
            {
                outcomeText.text = BuildOutcomeText(result);
            }

            if (scoreText != null)
            {
                scoreText.text = BuildScoreText(session, result);
            }

            // LAUNCHER経由: launcher 名を表示し、label 行は隠す
            // ソロモード: session.PlayerName から (無ければ空文字)
            if (LauncherProfile.IsActive && launcherNameText != null)
            {
                // Launcher mode takes precedence, so the player-name label is hidden and the
                // launcher label is forced visible. If launcherNameText is unset, the solo branch
                // below runs even in launcher mode.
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
                // Null and empty player names both end up as an empty label.
                playerNameText.text = string.IsNullOrEmpty(session.PlayerName)
                    ? ""
                    : session.PlayerName;
            }

            // 結果画面に「現在ポイント」を表示。
            // LauncherCurrentPoint が渡された場合はその値と gain 加算後の見込み値を表示する。
            // 値が無い場合は currentPointText を非表示。
            if (currentPointText != null)
            {
                // A negative LauncherCurrentPoint means no point value was passed, so the label is
                // hidden, while zero still shows it.
                bool showPoint = session.LauncherCurrentPoint >= 0;
                if (currentPointText.gameObject.activeSelf != showPoint)
                    currentPointText.gameObject.SetActive(showPoint);

                if (showPoint)
                {
                    string ptUnit = L10n.T("pt");
                    // For example, 500 current points and a gain of 30 give "500 → 530 pt", and a
                    // negative gain lowers the preview.
                    int sdkPreview = session.LauncherCurrentPoint + result.Gain;
                    currentPointText.text = $"{session.LauncherCurrentPoint} → {sdkPreview} {ptUnit}";
                }
            }

            // ゲーム結果受取時の SDK earn: 共通 SDK Scene (PointSDKPersistent) で gain を earn する。
            // 最終チップが開始時の 100 から変わっていなければ勝敗は未設定とする。
            int sdkGain = result.Gain;
            // isWin stays null when the chips end exactly at the starting amount, becomes true
            // above it and false below it.
            bool? isWin = null;
            if (result.FinalChips != GameConstants.InitialChips)
                isWin = result.FinalChips > GameConstants.InitialChips;

            // The callback receives the balance before earning and replaces the preview text, and
            // it shows the label again even if it was hidden for a negative LauncherCurrentPoint.
            // For example, a balance of 200 and a gain of 30 show "200 → 230 pt", while a gain of
            // zero or less shows only "200 pt".
            StartCoroutine(ResultPointEarn.EarnWhenConnected(pointEarner, sdkGain, "Poker net profit", before =>
            {
                if (currentPointText == null) return;
                if (!currentPointText.gameObject.activeSelf)
                    currentPointText.gameObject.SetActive(true);
                string ptUnit = L10n.T("pt");
                currentPointText.text = sdkGain > 0
                    ? $"{before} → {before + sdkGain} {ptUnit}"
                    : $"{before} {ptUnit}";
            }, isWin));
        }

        private string BuildOutcomeText(SessionResult result)
        {
            var pt  = L10n.T("pt");
            // Zero and negative gains both display as "0 pt", so a loss never appears as a
            // negative figure in this label, while the score text still shows the raw gain.
            if (result.Gain > 0)
            {
                return $"+{result.Gain} {pt}";
            }
            else
            {
                return $"0 {pt}";
            }
        }

        private string BuildScoreText(LauncherSession session, SessionResult result)
        {
            // RoomCode 行は modeText へ移管したため scoreText は
            // 終了理由 + 最終チップ + 対局数 + 純利益だけを保持する純粋なスコア行に戻す。
            var pt = L10n.T("pt");
            var reason = BuildReasonLine(result.EndReason);

            var stats = $"{L10n.T("final_chips")}  {result.FinalChips}\n" +
                        $"{L10n.T("rounds_played")}  {result.RoundsPlayed}\n" +
                        $"{L10n.T("net_gain")}  {result.Gain} {pt}";

            // An end reason without text yields an empty line, and then only the three stat lines
            // are returned.
            return string.IsNullOrEmpty(reason) ? stats : $"{reason}\n{stats}";
        }

        /// <summary>
        /// Only three end reasons have a text, and every other value maps to an empty string.
        /// </summary>
        private static string BuildReasonLine(SessionEndReason reason) => reason switch
        {
            SessionEndReason.OpponentsAllBusted => L10n.T("end_reason_opponents_busted"),
            SessionEndReason.SelfBustedOut  => L10n.T("end_reason_self_busted"),
            SessionEndReason.Disconnected   => L10n.T("end_reason_disconnected"),
            _                               => "",
        };

        private void OnBackClicked()
        {
            SceneRouter.Load(bootSceneName);
        }

        private void OnExitClicked()
        {
            // The exit is reported with the session before the application quits.
            ResultReporter.ReportExit(PendingResult.Session);
            Application.Quit();
        }
    }
}
