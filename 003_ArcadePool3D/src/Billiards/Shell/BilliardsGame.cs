/*
 * Guards entry to the Game scene and turns a match outcome into a Result-scene load. Awake sends
 * the player back to Boot when BootGate reports that booting never happened. Otherwise it consumes
 * the pending session, records it as the pending result's session and, for Pvp, attaches a
 * configured PvpMatchDriver. The first MatchOutcomeNotifier event starts a coroutine that waits,
 * builds a SessionResult scored from the win streak, reports it, stores it and loads the Result
 * scene.
 */
using System.Collections;
using Billiards.Adapters;
using Billiards.Boundary;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using UnityEngine;
using LaunchMode = Minigame.Shell.Boundary.LaunchMode;

namespace Billiards.Shell
{
    // ビリヤード固有の Game シーンシェル。起動経路の検査、PendingSession からのセッション受け取り、
    // Pvp 時の PvpMatchDriver 追加、MatchOutcomeNotifier による勝敗確定から Result シーンへの遷移を担う。
    public sealed class BilliardsGame : MonoBehaviour
    {
        // PendingSession から受け取ったこの対戦のセッション。
        private LauncherSession launcherSession;
        // Boot シーンへリダイレクト中は勝敗通知を無視する。
        private bool redirectingToBoot;
        // OnMatchOver が 1 試合に複数回発火しても結果送信・Result 遷移を 1 回に抑える。
        private bool finished;

        [Tooltip("勝敗確定から Result シーン遷移までの待機秒 (in-game 勝敗 UI を見せる猶予)。")]
        [SerializeField] private float resultDelaySeconds = 0.5f;
        [SerializeField] private string resultSceneName = "Result";
        [SerializeField] private string bootSceneName = "Boot";

        private void Awake()
        {
            // Boot を経ずに直接再生された場合は Boot シーンへ戻す。
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                SceneRouter.Load(bootSceneName);
                // Returning here leaves PendingSession unconsumed and adds no match driver.
                return;
            }
            launcherSession = PendingSession.ConsumeOrDefault();
            PendingResult.SetSessionOnly(launcherSession);
            // Pvp のときだけ対戦駆動(PvpMatchDriver)を載せる。
            if (launcherSession != null && launcherSession.Mode == LaunchMode.Pvp)
            {
                gameObject.AddComponent<ArcadePool3D.Flow.Match.PvpMatchDriver>().Configure(launcherSession);
            }
        }

        /// <summary>
        /// The event is static, so unsubscribing on disable keeps a destroyed shell from being
        /// called by later matches.
        /// </summary>
        private void OnEnable() => MatchOutcomeNotifier.OnMatchOver += HandleMatchOver;
        private void OnDisable() => MatchOutcomeNotifier.OnMatchOver -= HandleMatchOver;

        private void HandleMatchOver(bool localWon, string winnerLabel)
        {
            if (finished || redirectingToBoot) return;  // 2 回目以降 / リダイレクト中は無視
            finished = true;

            StartCoroutine(GoToResult(localWon, winnerLabel));
        }

        private IEnumerator GoToResult(bool localWon, string winnerLabel)
        {
            // マッチ終了を示す UI（勝敗）を一呼吸見せてから Result へ。0 秒なら即遷移。
            if (resultDelaySeconds > 0f) yield return new WaitForSeconds(resultDelaySeconds);

            // Prefers the session stored in PendingResult and falls back to the one consumed in
            // Awake.
            LauncherSession session = PendingResult.Session ?? launcherSession;

            // 対戦終了時点の連勝数からスコアを出し、連勝数はリセットする。
            int streakAtEnd = BilliardsWinStreak.Wins;
            // Example: a streak of 3 wins gives a score of 300, and no streak gives 0.
            int score = 100 * streakAtEnd;
            BilliardsWinStreak.Reset();

            bool isPvp = session != null && session.Mode == LaunchMode.Pvp;
            SessionResult result = new SessionResult(localWon, winnerLabel, score, isPvp);

            ResultReporter.Report(session, result);

            PendingResult.Set(session, result);
            try
            {
                SceneRouter.Load(resultSceneName);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[BilliardsGame] Result シーン遷移失敗: {e.Message}. Build Settings の Scenes In Build に '{resultSceneName}' を追加してください。");
            }
        }
    }
}
