/*
 * Boots the Blackjack game scene. On Start it first waits for any asynchronous dispose left over
 * from the previous scene instance. It then takes the pending launcher session and builds a
 * Colyseus PvP session from it. That session is wired to the presentation FSM, the round
 * orchestrator, the FSM debug views and the session guard, and only then is session.Start called.
 * OnDestroy undoes the wiring and stores the PvP session's dispose task in a static field, so the
 * next instance's Start can await it.
 */
using Blackjack.Adapters;
using Blackjack.Boundary;
using Blackjack.Adapters.Fsm;
using Blackjack.Logic;
using Minigame.Shell.Boundary;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// BJ シーンのブートストラップ。
    /// セッションを生成し、FSM / RoundOrchestrator / SessionGuard に bind する。
    /// </summary>
    public sealed class BlackjackGame : MonoBehaviour
    {
        /// <summary>
        /// Optional: when unassigned, both Bind in Start and Unbind in OnDestroy are skipped.
        /// </summary>
        [SerializeField] private RoundOrchestrator orchestrator;
        [Tooltip("freeze / AFK 検知でセッションを Result に飛ばす番人。\n未割当時は同 GameObject から取得、それも無ければ実行時に追加 (しきい値はデフォルト値)。")]
        [SerializeField] private SessionGuard sessionGuard;

        private IGameSession session;
        private LauncherSession launcherSession;

        /// <summary>FSM runtime instance (debug overlay reads this).</summary>
        private Blackjack.Adapters.Fsm.BlackjackPresentationFsm fsm;

        /// <summary>
        /// Static so the task outlives this component. OnDestroy stores the PvP dispose task here,
        /// and the next instance's Start awaits it and then clears it.
        /// </summary>
        private static Task pendingDisposeTask;

        private async void Start()
        {
            if (pendingDisposeTask != null)
            {
                // A failure in the previous session's dispose is logged and swallowed, so the new
                // scene still boots.
                try { await pendingDisposeTask; }
                catch (Exception ex) { BlackjackLog.Log($"pendingDisposeTask exception (ignored): {ex.GetType().Name}: {ex.Message}"); }
                pendingDisposeTask = null;
            }

            // Unity's overloaded == is true once the component has been destroyed. If the scene
            // was left during the await, this stops a session being built on a dead object.
            if (this == null) return;

            launcherSession = PendingSession.ConsumeOrDefault();
            session = CreateSession(launcherSession);
            // All subscriptions and binds happen before session.Start at the end, so nothing
            // raised from the start is missed.
            session.OnSessionFinished += OnSessionFinished;
            PendingResult.SetSessionOnly(launcherSession);

            session.EventBus.OnHandlerException = ex => Debug.LogException(ex);

            fsm = new BlackjackPresentationFsm(session.EventBus);
            session.OnPhaseEnter += fsm.OnRawPhaseChange;

            if (orchestrator != null) orchestrator.Bind(session);
            FindAnyObjectByType<BlackjackFsmGraphHighlighter>(FindObjectsInactive.Include)?.Bind(fsm, session.EventBus);
            var overlay = FindAnyObjectByType<BlackjackFsmDebugOverlay>(FindObjectsInactive.Include);
            // Searches include inactive objects. An overlay component is added here only when the
            // scene has none at all.
            if (overlay == null) overlay = gameObject.AddComponent<BlackjackFsmDebugOverlay>();
            overlay.Bind(fsm);

            if (sessionGuard == null) sessionGuard = GetComponent<SessionGuard>();
            if (sessionGuard == null) sessionGuard = gameObject.AddComponent<SessionGuard>();
            sessionGuard.Bind(session);

            session.Start();
        }

        private IGameSession CreateSession(LauncherSession s)
        {
            // An active launcher profile's name takes priority over the name carried in the
            // launcher session.
            string playerName = LauncherProfile.IsActive
                ? LauncherProfile.PlayerName
                : s.PlayerName;
            return new ColyseusPvpSession(s.ServerEndpoint, playerName, s.RoomCode);
        }

        private void OnSessionFinished(SessionResult result)
        {
            ResultReporter.Report(launcherSession, result);
        }

        private void OnDestroy()
        {
            if (orchestrator != null) orchestrator.Unbind();

            if (session != null)
            {
                session.OnSessionFinished -= OnSessionFinished;

                if (fsm != null)
                {
                    // Disconnect raw phase-change subscription first
                    session.OnPhaseEnter -= fsm.OnRawPhaseChange;
                    fsm.Dispose();
                    fsm = null;
                }

                // PvP sessions are disposed asynchronously and the task is not awaited here. Other
                // session types are disposed synchronously.
                if (session is ColyseusPvpSession pvp)
                {
                    pendingDisposeTask = pvp.DisposeAsync();
                }
                else
                {
                    session.Dispose();
                }
                session = null;
            }
        }
    }
}
