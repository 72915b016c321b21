using System;
using System.Threading.Tasks;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Poker.Adapters;
using Poker.Adapters.Fsm;
using Poker.Boundary;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Poker.Views
{
    // ゲーム scene のエントリ: セッション生成から結果報告 → Result 遷移までを束ねる (gwent GwentGame の Poker 版)。
    // safety-net: 旧名 BlackjackGame（Blackjack 統合前）の参照を促す。
    [MovedFrom(true, sourceClassName: "BlackjackGame")]
    public sealed class PokerGame : MonoBehaviour
    {
        [Tooltip("セッション終了時に遷移する Result シーン名。")]
        [SerializeField]
        private string resultSceneName = "Result";

        [Tooltip("Boot 未通過 (Editor 直接 Play 等) で自分自身を破棄して再起動する Boot シーン名。")]
        [SerializeField]
        private string bootSceneName = "Boot";

        [Tooltip("freeze / AFK 検知でセッションを Result に飛ばす番人。\n未割当時は同 GameObject から取得、それも無ければ実行時に追加 (しきい値はデフォルト値)。")]
        [SerializeField]
        private SessionGuard sessionGuard;

        private IGameSession session;
        private LauncherSession launcherSession;

        // PresentationFsm (Poker cluster 第二軸)。
        // BindSession 経由で session を受け取り、presentation subscriber はこの derived state に subscribe できる。
        private PokerPresentationFsm fsm;

        // 前ラウンドの Dispose (ColyseusRoom.LeaveAsync) が未完了なら次ラウンドの Start で await して完了を保証する (gwent と同じ)。
        private static Task pendingDisposeTask;

        /// <summary>
        /// This is null before Start finishes creating the session, and null again after OnDestroy.
        /// </summary>
        public IGameSession Session => session;

        private async void Start()
        {
            // 全ゲームは Boot 経由で起動する前提。
            // 直接 Play で来た = Editor の直接開始 → Boot シーンから起動し直す。
            if (!BootGate.HasBooted)
            {
                SceneRouter.Load(bootSceneName);
                return;
            }

            // 直前ラウンドの Dispose (ColyseusRoom.LeaveAsync) が未完了なら、ここで await して leave 完了を保証する。
            if (pendingDisposeTask != null)
            {
                // Waiting here means the previous room's leave has finished before a new session
                // is created. An exception from it is only logged, so a failed leave never blocks
                // the next round.
                try { await pendingDisposeTask; }
                catch (Exception e) { PokerLog.Warn("pendingDisposeTask exception (ignored): " + e.GetType().Name + ": " + e.Message); }
                // Cleared so that the task from the previous round is awaited only once and later
                // starts do not await it again.
                pendingDisposeTask = null;
            }

            // await 中に scene が破棄されていたら中断する。
            if (this == null) return;

            // This must run after the boot and dispose checks. Returning early above therefore
            // leaves any pending launcher session unconsumed.
            launcherSession = PendingSession.ConsumeOrDefault();
            session = CreateSession(launcherSession);
            session.OnSessionFinished += OnSessionFinished;
            session.EventBus.OnHandlerException = delegate(System.Exception e) { Debug.LogException(e); };

            // session と同じ EventBus を共有してスタート。
            fsm = new PokerPresentationFsm(session.EventBus);
            fsm.BindSession(session);
            if (session is ColyseusPvpSession pvpForFsm)
            {
                pvpForFsm.BindFsm(fsm);
            }
            // PendingResult にセッションを残しておくと、ゲーム中にアプリが kill されても Result 再表示が出せる (Gwent 踏襲)。
            PendingResult.SetSessionOnly(launcherSession);

            // freeze / AFK 番人: 未割当なら同 GameObject から取得、無ければ追加する。
            if (sessionGuard == null)
            {
                sessionGuard = GetComponent<SessionGuard>();
            }
            if (sessionGuard == null)
            {
                sessionGuard = gameObject.AddComponent<SessionGuard>();
            }
            // The guard is bound before the session starts, so freeze and AFK detection covers the
            // whole session.
            sessionGuard.Bind(session);

            BindViews();

            // Start runs last, so every view, guard and FSM binding is in place before the session
            // can raise events.
            session.Start();
        }

        // シーンを引くのは「シーンを構成する」Views 層の責務 (gwent の BindViews と同流儀)。
        private void BindViews()
        {
            PokerRoundDirector director = FindAnyObjectByType<PokerRoundDirector>();
            director?.Bind(session);
            director?.BindFsm(fsm);
            FindAnyObjectByType<PokerActionPanel>()?.Bind(session, director);
            FindAnyObjectByType<PokerExitButton>()?.Bind(session);
            FindAnyObjectByType<PokerEventMmfBinder>()?.Bind(session.EventBus);
            FindAnyObjectByType<PokerBadgeSpawner>()?.Bind(session.EventBus);

            // Turn Action badge: シーンに無ければ AddComponent して Bind する。
            PokerTurnActionBadge turnActionBadge = FindAnyObjectByType<PokerTurnActionBadge>();
            // A badge that is missing is added to this GameObject, so the binding always happens.
            // The optional views above are skipped silently when absent.
            if (turnActionBadge == null)
            {
                turnActionBadge = gameObject.AddComponent<PokerTurnActionBadge>();
            }
            turnActionBadge.Bind(session);

            FindAnyObjectByType<PokerFsmDebugOverlay>()?.Bind(fsm);
            FindAnyObjectByType<PokerFsmGraphHighlighter>()?.Bind(fsm, session.EventBus);

            // CHIP ロガー: シーンに無ければ AddComponent する。
            ChipEventLogger chipLogger = FindAnyObjectByType<ChipEventLogger>();
            if (chipLogger == null)
            {
                chipLogger = gameObject.AddComponent<ChipEventLogger>();
            }
            chipLogger.Bind(session);

            // ラウンド進行ログ: シーンに無ければ AddComponent する。
            RoundFlowLogger roundFlowLogger = FindAnyObjectByType<RoundFlowLogger>();
            if (roundFlowLogger == null)
            {
                roundFlowLogger = gameObject.AddComponent<RoundFlowLogger>();
            }
            roundFlowLogger.Bind(session, fsm);

            // 演出順序 sequencer: シーンに無ければ AddComponent で登録する。
            PokerPresentationSequencer sequencer = FindAnyObjectByType<PokerPresentationSequencer>();
            if (sequencer == null)
            {
                sequencer = gameObject.AddComponent<PokerPresentationSequencer>();
            }
            sequencer.Bind(session.EventBus, session, fsm);

            // 全 StateComponentBase インスタンス (非アクティブ含む) に session + fsm を注入する。
            var stateComponents = FindObjectsByType<Poker.Views.StateComponents.StateComponentBase>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < stateComponents.Length; i++)
            {
                stateComponents[i].Bind(session, fsm);
            }

            Debug.Log($"[PokerGame] Bound {stateComponents.Length} StateComponent(s)");
        }

        private IGameSession CreateSession(LauncherSession s)
        {
            // LauncherProfile が有効ならその最新のプレイヤー名を使い、
            // 無効なら LauncherSession スナップショットへフォールバックする。
            string nameSnapshot = LauncherProfile.IsActive ? LauncherProfile.PlayerName : s.PlayerName;
            // The name is read once, when the session is created. A profile rename made later does
            // not reach this session.
            return new ColyseusPvpSession(s.ServerEndpoint, nameSnapshot, s.RoomCode);
        }

        /// <summary>
        /// The result is reported even if the scene was destroyed while waiting. Only the
        /// PendingResult.Set call and the scene change depend on this object still being alive.
        /// </summary>
        private void OnSessionFinished(SessionResult result)
        {
            // 対戦結果を launcher に報告する。
            ResultReporter.Report(launcherSession, result);

            // Report 中に scene が破棄されていたら Set / 遷移は行わない。
            if (this == null)
            {
                return;
            }

            PendingResult.Set(launcherSession, result);
            // A scene that fails to load is only logged. The player then stays in this scene with
            // the result already reported and stored.
            try { SceneRouter.Load(resultSceneName); }
            catch (Exception e) { Debug.LogError("[PokerGame] Result シーン遷移失敗: " + e.Message + ". Build Settings の Scenes In Build に '" + resultSceneName + "' を追加してください。"); }
        }

        /// <summary>
        /// Dispose order: the FSM goes first, then the session. The handler is removed before
        /// dispose so that a finish raised during teardown does not report a result or change
        /// scenes.
        /// </summary>
        private void OnDestroy()
        {
            // FSM を先に dispose し、その後に Session を dispose する。
            try { fsm?.Dispose(); } catch { }
            fsm = null;
            if (session != null)
            {
                session.OnSessionFinished -= OnSessionFinished;
                if (session is ColyseusPvpSession pvpForDispose)
                {
                    // The async leave is not awaited here, because OnDestroy cannot wait for it.
                    // It is kept in a static field so the next Start can await it.
                    pendingDisposeTask = pvpForDispose.DisposeAsync();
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
