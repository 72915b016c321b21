/*
 * Sends the player to the Result scene in one of two ways. Pressing the exit button first sends
 * the server an exit action, and entering the Closed phase leads there after a set delay. Both
 * paths end in GoToResult, whose leaving flag ensures the pending result is set and the scene is
 * loaded only once. The result is built from the session's last game, or is null when no game was
 * completed.
 */
using System;
using System.Collections;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Reversi.Adapters;
using Reversi.Adapters.Fsm;
using Reversi.Boundary;
using UnityEngine;
using UnityEngine.UI;

namespace Reversi.Views
{
    /// <summary>
    /// Reversi ゲームの「離脱導線」と「終局→Result 遷移」:
    /// <para>・TopBar の退出ボタン: onClick で server へ exitAction → Result へ。</para>
    /// <para>・Closed (対局終了/切断) 突入 N 秒後: 自動で Result へ。</para>
    /// </summary>
    public sealed class ReversiExitFlow : MonoBehaviour
    {
        [Tooltip("Closed 突入から Result 遷移までの待機秒 (接続喪失メッセージを読ませる時間)。")]
        [SerializeField] private float closedToResultDelaySec = 2.5f;

        [SerializeField] private string resultSceneName = "Result";

        private ReversiColyseusSession session;
        private LauncherSession launcherSession;
        private IDisposable closedSub;
        private bool leaving;

        public void Bind(ReversiEventBus bus, ReversiColyseusSession session, LauncherSession launcherSession)
        {
            this.session = session;
            this.launcherSession = launcherSession;

            // The button is found by this fixed hierarchy path; if the path changes, only a
            // warning is logged, and the automatic route from Closed still works.
            GameObject exitGo = GameObject.Find("Canvas/Game/TopBar/ExitButton");
            Button btn = exitGo != null ? exitGo.GetComponent<Button>() : null;
            if (btn != null)
            {
                btn.onClick.AddListener(RequestExit);
            }
            else
            {
                Debug.LogWarning("[ReversiExitFlow] ExitButton が見つかりません (Canvas/Game/TopBar/ExitButton)。");
            }

            closedSub = bus.Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Closed) return;
                // Each entry into Closed starts its own delayed coroutine; any extra ones do
                // nothing once leaving is set.
                StartCoroutine(GoToResultAfter(closedToResultDelaySec));
            });
        }

        private void OnDestroy()
        {
            closedSub?.Dispose();
        }

        public void RequestExit()
        {
            // Once the transition has begun the exit action is skipped, so a double tap sends it
            // at most once.
            if (leaving) return;

            session?.SendExitAction();
            GoToResult();
        }

        private IEnumerator GoToResultAfter(float delaySec)
        {
            yield return new WaitForSeconds(delaySec);
            GoToResult();
        }

        private void GoToResult()
        {
            if (leaving) return;
            leaving = true;

            // The result is handed to PendingResult before the scene load is requested, even when
            // BuildResult returned null.
            PendingResult.Set(launcherSession, BuildResult());
            SceneRouter.Load(resultSceneName);
        }

        private ReversiSessionResult BuildResult()
        {
            if (session == null || !session.HasCompletedGame) return null;

            bool draw = session.LastWinningColor == 3;      // 3 = 引き分け

            // A win requires a nonzero own colour equal to the winning colour; for example,
            // LastMyColor 0 always yields lose unless the game was a draw.
            string outcome = draw
                ? "draw"
                : (session.LastMyColor != 0 && session.LastWinningColor == session.LastMyColor ? "win" : "lose");

            // Any value other than 2, including 0, is reported as black.
            string myColor = session.LastMyColor == 2 ? "white" : "black";
            return new ReversiSessionResult(outcome, myColor, session.LastBlackCount, session.LastWhiteCount, session.LastGamesWon, session.LastChips, session.GamesPlayedCount);
        }
    }
}
