/*
 * Creates the event bus and presentation FSM in Awake, then wires every scene component that needs
 * them: event relays, the state HUD, the camera shake presenter, the board presenter and the exit
 * flow. It builds the server session from the pending launcher session, or, in the Editor without
 * one, from Inspector values. The session is started in Start, after all Awake calls have run.
 * OnDestroy disposes the session before the FSM and then clears the bus. If no
 * ReversiBoardPresenter exists, Awake stops right after creating the FSM, so nothing else is bound
 * and no session is made.
 */
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Reversi.Adapters;
using Reversi.Adapters.Fsm;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Reversi ゲームのエントリ。FSM と EventBus を起こし、scene 内の
    /// ReversiBoardPresenter / HUD / 各 presenter に FSM / EventBus / server セッションを bind する。
    /// </summary>
    public sealed class ReversiGame : MonoBehaviour
    {
        [Tooltip("EventBus 例外時に Debug.LogException を出力する。本番でも有効推奨。")]
        [SerializeField] private bool reportEventBusExceptions = true;

        public ReversiEventBus EventBus { get; private set; }
        public ReversiPresentationFsm Fsm { get; private set; }

        [Header("Server 接続 (接続先は Reversi/Server メニュー)")]
        [Tooltip("Editor テスト用 mode。solo = NPC 即対戦 / pvp = 10 秒マッチング (★R7)。WebGL では URL ?mode= が優先。")]
        [SerializeField] private string editorMode = "solo";
        [Tooltip("Editor の pvp テスト用 room code (空なら LauncherBridge の自動生成)。2 つの Editor/ビルドで同じ code を入れると合流できる。")]
        [SerializeField] private string editorRoomCode = "";

        private ReversiColyseusSession session;

        private void Awake()
        {
            EventBus = new ReversiEventBus();
            if (reportEventBusExceptions) EventBus.OnHandlerException = e => Debug.LogException(e);

            Fsm = new ReversiPresentationFsm(EventBus);

            // Inactive objects are included so that components disabled in the scene still get
            // bound.
            ReversiBoardPresenter presenter = FindAnyObjectByType<ReversiBoardPresenter>(FindObjectsInactive.Include);
            if (presenter == null)
            {
                Debug.LogError("[ReversiGame] ReversiBoardPresenter not found in scene. FSM will idle in Waiting.");
                return;
            }

            BindEventRelays();

            ReversiStateHud hud = FindAnyObjectByType<ReversiStateHud>(FindObjectsInactive.Include);
            if (hud != null)
            {
                hud.Bind(EventBus);
                Debug.Log("[ReversiGame] Bound ReversiStateHud.");
            }

            ReversiCameraShakePresenter shakePresenter = FindAnyObjectByType<ReversiCameraShakePresenter>(FindObjectsInactive.Include);
            if (shakePresenter != null)
            {
                shakePresenter.Bind(EventBus, Fsm);
                Debug.Log("[ReversiGame] Bound ReversiCameraShakePresenter.");
            }

            // Server 接続: 起動フローからの指定が無く Editor 実行なら Inspector の mode / room code を使う。
            bool fromFlow = PendingSession.Has;
            LauncherSession s = PendingSession.ConsumeOrDefault();
            string mode, code;
            // Outside the Editor the launcher session's values are always used, even when it is
            // only a default; only Editor runs without one fall back to Inspector values.
            if (fromFlow || !Application.isEditor)
            {
                mode = s.Mode == LaunchMode.Pvp ? "pvp" : "solo";
                code = s.RoomCode;
            }
            else
            {
                // Any editorMode other than exactly "pvp" becomes solo, and an empty
                // editorRoomCode falls back to the launcher session's code.
                mode = editorMode == "pvp" ? "pvp" : "solo";
                code = !string.IsNullOrEmpty(editorRoomCode) ? editorRoomCode : s.RoomCode;
            }
            string nameId = LauncherProfile.IsActive ? LauncherProfile.PlayerName : s.PlayerName;
            // The session is given the bus, FSM and presenter, so it must exist before BindAll and
            // BindPlaceSender hand it to the presenter.
            session = new ReversiColyseusSession(EventBus, Fsm, presenter, s.ServerEndpoint, nameId, mode, code);
            presenter.BindAll(EventBus, session);
            presenter.BindPlaceSender(session.SendPlaceCell);
            Debug.Log($"[ReversiGame] server mode: {s.ServerEndpoint} mode={mode} code={code} fromFlow={fromFlow}");

            ReversiExitFlow exitFlow = FindAnyObjectByType<ReversiExitFlow>(FindObjectsInactive.Include);
            // If the scene has no exit flow, one is added to this object, so once a session exists
            // the exit route and the Closed-to-Result transition always exist too.
            if (exitFlow == null) exitFlow = gameObject.AddComponent<ReversiExitFlow>();
            exitFlow.Bind(EventBus, session, s);
        }

        private void Start()
        {
            session?.Start();
        }

        private void OnDestroy()
        {
            // The session is disposed first, while the FSM and bus it was built with are still
            // alive.
            session?.Dispose();
            session = null;

            Fsm?.Dispose();
            EventBus?.Clear();
            Fsm = null;
            EventBus = null;
        }

        private void BindEventRelays()
        {
            ReversiEventRelay[] relays = FindObjectsByType<ReversiEventRelay>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (relays == null || relays.Length == 0) return;

            for (int i = 0; i < relays.Length; i++)
                relays[i].Bind(EventBus);

            Debug.Log($"[ReversiGame] Bound {relays.Length} ReversiEventRelay(s).");
        }
    }
}
