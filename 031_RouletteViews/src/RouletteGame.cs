using System.Collections.Generic;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Minigame.Shell.Fsm;
using Roulette.Adapters;
using Roulette.Logic;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// Unified entry point. Creates the game session from the launcher session
    /// (or the Inspector fallback values when none was handed over), binds the
    /// scene views to it and routes to Result when the game ends or faults.
    /// </summary>
    public sealed class RouletteGame : MonoBehaviour
    {
        [Header("Editor fallback session")]
        [SerializeField] private string endpoint = GameConstants.DefaultEndpoint;
        [SerializeField] private string mode = "solo";
        [SerializeField] private string roomCode = "";
        [SerializeField] private string playerName = "You";

        [Header("Scene routing")]
        [SerializeField] private string resultSceneName = "Result";
        [SerializeField] private string bootSceneName = "Boot";

        [SerializeField] private bool logEvents = true;

        private RouletteEventBus bus;
        private RoulettePresentationFsm fsm;
        private IGameSession session;
        private LauncherSession launchSession;
        private bool exiting;
        private string resolvedMode = "solo";
        private string resolvedPlayerName = "You";

        // Static to survive scene reloads — the previous ColyseusPvpSession must be
        // fully disposed (leave) before a new one joins, so the next Start awaits it.
        private static System.Threading.Tasks.Task pendingDisposeTask;

        public IGameSession Session => session;
        public IRouletteSessionInput Input => session;
        public RoulettePresentationFsm Fsm => fsm;
        public RouletteEventBus Bus => bus;

        private readonly List<System.IDisposable> subs = new List<System.IDisposable>();

        private void Awake()
        {
            bus = new RouletteEventBus
            {
                OnHandlerException = e => Debug.LogException(e)
            };
            fsm = new RoulettePresentationFsm(bus);
        }

        // Async (rather than Invoke) so we can await the pending PvP dispose before
        // creating the next session.
        private async void Start()
        {
            // Defensive fallback: if Boot scene was skipped (e.g. opened Game in Editor
            // standalone), kick the user back to Boot.
            // The static `BootGate.HasBooted` flag is set in BootController.Awake and
            // survives scene transitions.
            if (!BootGate.HasBooted)
            {
                // Without boot, the game identity, providers and launcher profile are never set
                // up, so the scene goes back to Boot.
                SceneRouter.Load(bootSceneName);
                return;
            }

            if (pendingDisposeTask != null)
            {
                try { await pendingDisposeTask; }
                catch (System.Exception ex) { Debug.LogWarning($"[RouletteGame] pending dispose failed: {ex.GetType().Name}: {ex.Message}"); }
                // Cleared even after failure so a broken leave cannot block every later start.
                pendingDisposeTask = null;
            }

            // Bail if this script-instance was destroyed during the await (scene reload race)
            if (this == null) return;

            // Consumed once, so a later scene reload falls back to the Inspector values unless
            // Boot sets a session again.
            launchSession = PendingSession.ConsumeOrDefault();
            // The session must exist before views bind, and views must bind before session.Start
            // so they see the first events.
            session = CreateSession(launchSession);
            if (logEvents) WireLogging();
            // 結果が出る前に Result へ遷移しても launchSession を引き継げるよう、session のみ残す。
            PendingResult.SetSessionOnly(launchSession);
            BindViews();

            // Registered before Start so a fault raised during start-up still routes to Result.
            subs.Add(bus.Subscribe<SessionFaulted>(f =>
            {
                // Fallback to Result if session fails (server unreachable, fatal error, etc.)
                Debug.LogWarning($"[RouletteGame] session faulted: {f.Reason} → Result へ退避");
                ExitToResult();
            }));

            session.Start();
        }

        private IGameSession CreateSession(LauncherSession s)
        {
            string resolvedEndpoint = s != null ? s.ServerEndpoint : endpoint;
            string resolvedRoom = s != null ? s.RoomCode : roomCode;
            // A launcher session decides the mode itself; the Inspector mode applies only without one,
            // so only "pvp" or "solo" ever comes out.
            resolvedMode = s != null
                ? (s.Mode == LaunchMode.Pvp ? "pvp" : "solo")
                : (mode == "pvp" ? "pvp" : "solo");
            resolvedPlayerName = s != null ? s.PlayerName : playerName;

            // LauncherProfile が有効ならその playerName を優先
            string effectiveName = LauncherProfile.IsActive ? LauncherProfile.PlayerName : resolvedPlayerName;

            if (string.IsNullOrEmpty(effectiveName)) effectiveName = "You";
            // Solo mode also goes through the online session, with mode passed as "solo".
            return new ColyseusPvpSession(bus, fsm, resolvedEndpoint, effectiveName, resolvedMode, resolvedRoom);
        }

        private void BindViews()
        {
            // RouletteEventMmfBinder (演出バインダ) を bus に結ぶ。
            // 複数選別はせず最初の 1 個を採用。
            var mmfBinder = Object.FindAnyObjectByType<RouletteEventMmfBinder>(FindObjectsInactive.Include);
            mmfBinder?.Bind(bus);

            var presenter = Object.FindAnyObjectByType<RoulettePresenter>(FindObjectsInactive.Include);
            presenter?.Bind(session, fsm);

            var betCtrl = Object.FindAnyObjectByType<RouletteBetController>(FindObjectsInactive.Include);
            betCtrl?.Bind(session);

            var players = Object.FindAnyObjectByType<RoulettePlayersPanel>(FindObjectsInactive.Include);
            players?.Bind(session);

            // FSM グラフビューのハイライトコンポーネント (シーン内に配置されていれば接続)
            var highlighter = Object.FindAnyObjectByType<RouletteFsmGraphHighlighter>(FindObjectsInactive.Include);
            highlighter?.Bind(this);

            Debug.Log("[RouletteGame] Bound Roulette views.");
        }

        /// <summary>
        /// この時点のゲーム結果を PendingResult に残し、セッションへ退出を要求して
        /// Result シーンへ遷移する。二度目以降の呼び出しは無視する。
        /// </summary>
        public void ExitToResult()
        {
            // The session fault handler and UI can both call this, so a second call must not post
            // the result or load the scene again.
            if (exiting) return;
            exiting = true;

            var result = new RouletteSessionResult
            {
                FinalChips = session != null ? session.MyChips : 0,
                RoundsPlayed = session != null ? session.RoundIndex : 0,
                Mode = resolvedMode,
                PlayerName = resolvedPlayerName,
            };
            // launchSession と結果を Result シーンへ引き渡す。
            PendingResult.Set(launchSession, result);

            session?.RequestExit();

            SceneRouter.Load(resultSceneName);
        }

        // 現在のチップ数とラウンド数を結果として launcher に通知する。
        public void ReportResultNow()
        {
            if (session == null) return;
            // Sends chips and rounds as they are now, whether or not a round has ended.
            RouletteResultReporter.Report(session.MyChips, session.RoundIndex, resolvedMode, resolvedPlayerName);
        }

        // 終了通知を launcher に送る。
        public void ReportExit()
        {
            RouletteResultReporter.ReportExit();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
            // Subscriptions and the fsm are released before the bus is cleared.
            fsm?.Dispose();
            fsm = null;
            bus?.Clear();
            bus = null;

            if (session != null)
            {
                if (session is ColyseusPvpSession pvp)
                {
                    // Keep the leave Task so the next Start can await it before a new
                    // session joins.
                    pendingDisposeTask = pvp.DisposeAsync();
                }
                else session.Dispose();
                session = null;
            }
        }

        private void WireLogging()
        {
            subs.Add(bus.Subscribe<RoundBegin>(e => Debug.Log($"[RouletteGame] RoundBegin {e.Round}")));
            subs.Add(bus.Subscribe<BettingBegin>(e => Debug.Log($"[RouletteGame] BettingBegin r{e.Round}")));
            subs.Add(bus.Subscribe<SpinningBegin>(e => Debug.Log($"[RouletteGame] SpinningBegin win={e.WinningNumber}")));
            // Reads the session inside the handler, so this relies on the session still being set
            // when PayoutBegin arrives.
            subs.Add(bus.Subscribe<PayoutBegin>(e => Debug.Log($"[RouletteGame] PayoutBegin win={e.WinningNumber} myChips={session.MyChips} delta={session.MyRoundDelta}")));
        }
    }
}
