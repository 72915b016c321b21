using Baccarat.Adapters;
using Baccarat.Adapters.Fsm;
using Baccarat.Boundary;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// シーンの Composition Root。<see cref="BootGate"/> を前提とした Boot 経由のみを許可。
    /// Awake 第一行で Boot 判定し、未通過なら Boot に redirect して即 return する。
    /// </summary>
    public sealed class BaccaratGame : MonoBehaviour
    {
        [Header("Connection")]
        [Tooltip("Colyseus WebSocket endpoint の fallback。通常は PendingSession (Title 経由) または LauncherBridge (URL ?server= / Editor 既定) 由来の endpoint が優先される。")]
        [SerializeField] private string endpoint = "ws://localhost:2567";

        [Tooltip("Editor テスト用の player 名 (LauncherSession の名前が既定値 'Player' の場合の fallback)。")]
        [SerializeField] private string editorPlayerName = "EditorPlayer";

        [Header("Scene Flow")]
        [Tooltip("セッション終了時に遷移する Result シーン名。")]
        [SerializeField] private string resultSceneName = "Result";

        [Tooltip("Boot 未通過 (Editor 直接 Play 等) で再起動する Boot シーン名。")]
        [SerializeField] private string bootSceneName = "Boot";

        [Header("Diagnostics")]
        [Tooltip("EventBus 例外時に Debug.LogException を inject する。本番でも有効推奨。")]
        [SerializeField] private bool reportEventBusExceptions = true;

        private BaccaratEventBus eventBus;
        private BaccaratPresentationFsm fsm;
        private ColyseusPvpSession session;
        private LauncherSession launcherSession;
        private bool redirectingToBoot;

        public BaccaratEventBus EventBus => eventBus;
        public BaccaratPresentationFsm Fsm => fsm;
        public IGameSession Session => session;

        private void Awake()
        {
            if (!BootGate.HasBooted)
            {
                redirectingToBoot = true;
                // 直接 Play / シーン再生成で Boot を迂回された場合は Boot から再起動。
                SceneRouter.Load(bootSceneName);
                return;
            }

            // Nothing below this runs when Boot was skipped, so eventBus, fsm and session stay
            // null; Start and OnDestroy rely on that and null-check.
            eventBus = new BaccaratEventBus();
            if (reportEventBusExceptions)
            {
                // Handler exceptions go to the log instead of being dropped; with the flag off
                // they are not reported here.
                eventBus.OnHandlerException = e => Debug.LogException(e);
            }

            fsm = new BaccaratPresentationFsm(eventBus);

            // Consumed once here, so a second BaccaratGame in the same boot would get the default
            // session rather than this one.
            launcherSession = PendingSession.ConsumeOrDefault();

            // saved playerName はログイン時に server で検証済み。Editor 直接起動（既定 "Player"）のみ
            // editor 用テスト名で上書きする。
            string effectivePlayerName = ResolvePlayerName(launcherSession);

            // PendingSession に server endpoint があれば優先。Title 経由（local HTTP login → onLaunch /
            // 参加したルーム作成 → PendingSession.Set + endpoint 据え置き）と 入室直行 / DemoHub
            // （LauncherBridge が URL ?server= / Editor で endpoint を埋めてから onLaunch）の両経路を
            // 当 PC の dev サーバーに集約する。BaccaratGame.endpoint
            // Inspector 値は最終 fallback。
            string effectiveEndpoint = string.IsNullOrEmpty(launcherSession.ServerEndpoint) ? endpoint : launcherSession.ServerEndpoint;

            // RoomCode が入っていれば Public 部屋作成、空ならマッチメイク。
            session = new ColyseusPvpSession(eventBus, effectiveEndpoint, effectivePlayerName, launcherSession.RoomCode);
            // The session and the FSM hold each other; both bindings must exist before views read
            // Fsm or Session.
            session.BindFsm(fsm);
            fsm.BindSession(session);

            // Unsubscribed in OnDestroy so a finish arriving after the scene unloads does not
            // reach a destroyed object.
            session.OnSessionFinished += OnSessionFinished;

            // 起動時の session を SessionOnly mode でセットする（本物の result はセッション終了時に Set する）。
            PendingResult.SetSessionOnly(launcherSession);

            // Runs last so every view binds to a bus, FSM and session that are already wired.
            BindViews();
        }

        private void Start()
        {
            // Awake already asked for the Boot scene; starting a null session here would do
            // nothing but the guard keeps the intent explicit.
            if (redirectingToBoot) return;
            session?.Start();
        }

        private string ResolvePlayerName(LauncherSession s)
        {
            // ログイン経由は server が検証済みの PlayerName を使用。Editor 直接起動の既定値
            // (= "Player") のみ editor 用テスト名で上書きして PvP の複数 client 識別を確保する。
            if (LauncherProfile.IsActive)
            {
                // An active launcher profile always wins, even over a PlayerName carried in the
                // session.
                return LauncherProfile.PlayerName;
            }
            if (string.IsNullOrEmpty(s.PlayerName) || s.PlayerName == "Player")
            {
                // Empty or "Player" both fall back to the Inspector name so several Editor clients
                // do not share one name.
                return editorPlayerName;
            }
            return s.PlayerName;
        }

        private void OnSessionFinished(SessionResult result)
        {
            // Reported before the destroyed-object check, so the result is sent even if this
            // component is already gone.
            ResultReporter.Report(launcherSession, result);
            // Unity's overloaded == is true for a destroyed MonoBehaviour; past this point the
            // scene is assumed alive.
            if (this == null) return;
            PendingResult.Set(launcherSession, result);
            try
            {
                SceneRouter.Load(resultSceneName);
            }
            catch (System.Exception e)
            {
                // A load failure is only logged; the game scene stays loaded and the result stays
                // stored in PendingResult.
                Debug.LogError($"[BaccaratGame] Result シーン遷移失敗: {e.Message}. Build Settings の Scenes In Build に '{resultSceneName}' を追加してください。");
            }
        }

        private void OnDestroy()
        {
            if (session != null)
            {
                session.OnSessionFinished -= OnSessionFinished;
            }
            // Disposal order is session, FSM, then bus, so the session stops producing events
            // before its consumers go.
            session?.Dispose();
            fsm?.Dispose();
            eventBus?.Clear();
            session = null;
            fsm = null;
            eventBus = null;
        }

        /// <summary>EventBus 確立後、IStateComponent を持つ View を一括で Bind する。PvP 同様の責務分離。</summary>
        public void BindViews()
        {
            // Null when Boot was skipped; calling BindViews then binds nothing.
            if (eventBus == null || fsm == null) return;
            // Inactive objects are included so views hidden at startup still get bound and can
            // react later.
            var components = FindObjectsByType<StateComponents.StateComponentBase>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < components.Length; i++)
            {
                components[i].Bind(eventBus, fsm);
            }
            Debug.Log($"[BaccaratGame] Bound {components.Length} StateComponent(s).");

            // EventBus → MMF Feedback の一元橋渡し (GALLEBEX.md: View で ビジネスロジックを持たない)。
            // シーン上の BaccaratEventMmfBinder が宣言的に型 → Feedback を組む。未配置なら何もしない。
            var mmfBinder = FindAnyObjectByType<BaccaratEventMmfBinder>(FindObjectsInactive.Include);
            // Optional; when no binder is placed in the scene nothing is bridged and nothing is
            // logged.
            mmfBinder?.Bind(eventBus);
            if (mmfBinder != null)
            {
                Debug.Log("[BaccaratGame] BaccaratEventMmfBinder bound to EventBus.");
            }
        }
    }
}
