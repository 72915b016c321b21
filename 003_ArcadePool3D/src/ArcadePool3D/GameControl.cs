/*
 * Drives a pool match by forwarding Unity events to a BilliardsFsmDriver and reacting to its phase
 * changes. Start loads saved data, clears the shot flags, stores the cue ball's start position and
 * builds a GameContext of turn, outcome, ball and match helpers. OnPhaseEntered toggles the stick
 * and cue, hands turns to each seat's agent and starts the reset and outcome coroutines. Update
 * moves InMotion to Resolving once all balls stop. Hole writes the m_Holed flags and
 * m_PocketedThisShot during a shot, and ClearShotTracking empties them after resolution.
 */
using Billiards.Adapters;
using Minigame.Shell.Boundary;
using ArcadePool3D.Flow;
using ArcadePool3D.Flow.Match;
using ArcadePool3D.Flow.Rules;
using ArcadePool3D.Flow.Score;
using ArcadePool3D.ScriptableObjects;
using ArcadePool3D.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ArcadePool3D
{
    /// Thin adapter: converts Unity physics events into BilliardsGame events and
    /// exposes a minimal gameplay API to legacy components.
    /// All state transitions and rules live in Assets/Scripts/Flow.
    public class GameControl : MonoBehaviour
    {
        // ---- Serialized fields (unchanged contract) -------------------------
        [HideInInspector] public PvpMatchDriver              PvpDriver;        // オンライン対戦を進めるドライバ
        /// <summary>
        /// While true, Update never declares the balls settled, so InMotion cannot end, and Hole
        /// skips the PvP cue reset.
        /// </summary>
        [HideInInspector] public bool                        RemotePlaybackHold; // 玉の動きが来るまで停止判定を止める (リモート再生のドリフト防止)
        public Camera m_Main;
        public bool isFirstBall;
        public List<Ball> m_Balls;

        [HideInInspector] public List<Sprite> m_Stripes, m_Solids;
        [HideInInspector] public int m_StripeInHole, m_SolidsInHole;
        [HideInInspector] public bool m_HoledSolid, m_HoledStripe, m_HoledWhite, m_HoledBlack;
        [HideInInspector] public string m_1stPlayer, m_2ndPlayer;
        [HideInInspector] public int m_Turn; // 0 = local/P1, 1 = remote/P2
        /// <summary>
        /// Cue position captured in Start; every cue respawn searches outward from this point.
        /// </summary>
        [HideInInspector] public Vector3 m_StartingPos;
        public DataStorage m_Data;

        // ---- 状態機械 (外部契約) -------------------------------------------
        /// <summary>外部参照互換: これまでの状態enumと同じ値を使う。</summary>
        public enum State { Hitting, InMotion, AITurn, Lose, Win, Pause, Resetting }

        /// <summary>
        /// Set in Awake; Hole and BallOutOfBoundsResetter reach the controller only through this
        /// field.
        /// </summary>
        public static GameControl m_Current;
        private BilliardsFsmDriver _fsm;
        private GameContext _ctx;
        /// <summary>
        /// Seconds left before Update starts testing whether the balls have stopped; set to 1 on
        /// entering InMotion.
        /// </summary>
        private float _inMotionGrace;

        // ---- 外部契約API（外部/インスペクタから呼ばれる） ----
        public void WinCheck()  { _ctx.Outcome.WinCheck(_ctx);  }
        public void LoseCheck() { _ctx.Outcome.LoseCheck(_ctx); }
        public void SetPlayerColor()   { _ctx.Turn.SetPlayerColor(_ctx); }
        public void CheckForFoul()     { _ctx.Turn.CheckForFoul(_ctx);   }
        public void SwitchTurns()      { _ctx.Turn.SwitchTurns(_ctx);    }
        public void StopAllBalls()     { _ctx.Ball.StopAllBalls(_ctx);   }
        /// <summary>
        /// Unlike the calls above, this goes through the state machine: it requests Resetting,
        /// whose entry handler runs Co_Reset.
        /// </summary>
        public void ResetBall()        { _fsm?.RequestPhase(BilliardPhase.Resetting); }

        // ---- 勝敗UI表示コアルチン ----
        public void ShowOutcomeUI(bool isWin, string label)
        {
            StartCoroutine(Co_Outcome(isWin, label));
        }

        private IEnumerator Co_Outcome(bool isWin, string label)
        {
            // Half a second passes before the game UI is removed, and another half before the
            // result UI is shown.
            yield return new WaitForSeconds(0.5f);
            if (InGameUI.Current != null)
            {
                UISystem.RemoveUI("game-ui");
                // Rechecked after RemoveUI so SetActive is only called on an instance that still
                // exists.
                if (InGameUI.Current != null) InGameUI.Current.gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(0.5f);
            if (WinUI.m_Current == null)
            {
                UISystem.ShowUI("win-ui");
                yield return null;
                // If the result UI is not up yet, it is shown and the coroutine waits frame by
                // frame until its instance is registered, so SetOutcome below has a target.
                yield return new WaitUntil(() => WinUI.m_Current != null);
            }
            WinUI.m_Current.SetOutcome(isWin, label);
        }

        // ---- 状態マッピング補助（外部互換） ----
        private static State ToCompat(BilliardPhase phase)
        {
            switch (phase)
            {
                case BilliardPhase.Hitting:   return State.Hitting;
                case BilliardPhase.InMotion:  return State.InMotion;
                case BilliardPhase.AITurn:    return State.AITurn;
                case BilliardPhase.Win:       return State.Win;
                case BilliardPhase.Lose:      return State.Lose;
                case BilliardPhase.Resetting: return State.Resetting;
                case BilliardPhase.Pause:     return State.Pause;
                // Matchmaking, TurnStart and Resolving have no compatible value and read as
                // InMotion.
                default:                      return State.InMotion;
            }
        }
        private static BilliardPhase ToPhase(State s)
        {
            switch (s)
            {
                case State.Hitting:   return BilliardPhase.Hitting;
                case State.InMotion:  return BilliardPhase.InMotion;
                case State.AITurn:    return BilliardPhase.AITurn;
                case State.Win:       return BilliardPhase.Win;
                case State.Lose:      return BilliardPhase.Lose;
                case State.Resetting: return BilliardPhase.Resetting;
                // Pause and any unmapped value become Pause.
                default:              return BilliardPhase.Pause;
            }
        }

        // ---- Phase enter/exit handlers ----
        private void OnPhaseEntered(BilliardPhase phase)
        {
            switch (phase)
            {
                case BilliardPhase.Matchmaking: EnterMatchmaking(); break;
                case BilliardPhase.TurnStart:   EnterTurnStart();   break;
                case BilliardPhase.Hitting:     EnterHitting();     break;
                case BilliardPhase.InMotion:    EnterInMotion();    break;
                case BilliardPhase.Resolving:   EnterResolving();   break;
                case BilliardPhase.AITurn:      EnterOpponentTurn();  break;
                case BilliardPhase.Resetting:   EnterResetting();   break;
                case BilliardPhase.Win:         EnterGameOver(true);  break;
                case BilliardPhase.Lose:        EnterGameOver(false); break;
                // Pause has no entry work, and OnPhaseExited is empty as well.
                case BilliardPhase.Pause:       break;
            }
        }
        private void OnPhaseExited(BilliardPhase phase) { }

        private void EnterMatchmaking()
        {
            StartCoroutine(Co_Matchmaking());
        }

        private IEnumerator Co_Matchmaking()
        {
            yield return null; // ensure all systems are ready before advancing
            // In PvP the machine stays in Matchmaking after this frame until something else
            // requests the next phase.
            if (IsPvp)
            {
                // Online PvP モードでは自発的に TurnStart へ進行させない。
                yield break;
            }
            _fsm.RequestPhase(BilliardPhase.TurnStart);
        }

        private void EnterTurnStart()
        {
            var badge = BilliardsBadgeDirector.Instance;
            // The badge director takes precedence; the InGameUI turn banner is only the fallback.
            if (badge != null) badge.OnTurnStart(m_Turn == 0);
            else if (InGameUI.Current != null) InGameUI.Current.ShowTurn();
            var agent = _ctx.Match.AgentForSeat(m_Turn);
            // The seat in m_Turn picks the agent: a local agent gets Hitting, any other agent gets
            // AITurn.
            _fsm.RequestPhase(agent.IsLocal ? BilliardPhase.Hitting : BilliardPhase.AITurn);
        }

        private void EnterHitting()
        {
            Stick.m_Current.gameObject.SetActive(true);
            MainBall.m_Current.m_Direction.SetActive(true);
            MainBall.m_Current.gameObject.SetActive(true);
        }

        private void EnterInMotion()
        {
            Stick.m_Current.gameObject.SetActive(false);
            MainBall.m_Current.m_Direction.SetActive(false);
            // One second of grace so the stop check does not run while the shot is only starting.
            _inMotionGrace = 1.0f;
        }

        // --- 結果解決フェーズ（全球停止後にルール判定を一度だけ行う） ---
        private void EnterResolving()
        {
            _ctx.Ball.StopAllBalls(_ctx);
            Stick.m_Current.SetPos();

            // In PvP the phase stays Resolving until the driver moves on, or until
            // SwitchToLocalNpc finishes it through ResolveLocallyAndAdvance.
            if (IsPvp)
            {
                // オンラインはルール解決とフェーズ遷移をドライバに委ねる。
                if (InGameUI.Current != null) InGameUI.Current.UpdateUI();
                PvpDriver?.OnLocalMotionResolved();
                return;
            }

            ResolveLocallyAndAdvance();
        }

        /// <summary>球停止後のルール解決。解決フェーズとローカル NPC 戦への切替から呼ぶ。</summary>
        private void ResolveLocallyAndAdvance()
        {
            // A pocketed eight ball ends resolution here: JudgeEightBall decides, and this method
            // neither requests a phase nor clears the shot flags.
            if (m_HoledBlack) { _ctx.Outcome.JudgeEightBall(_ctx); return; }

            // Read before Turn.Resolve and before ClearShotTracking resets it, so a scratch still
            // routes to Resetting; otherwise play goes to TurnStart.
            bool wasWhite = m_HoledWhite;
            _ctx.Turn.Resolve(_ctx);

            if (InGameUI.Current != null) InGameUI.Current.UpdateUI();
            ClearShotTracking();
            _fsm.RequestPhase(wasWhite ? BilliardPhase.Resetting : BilliardPhase.TurnStart);
        }

        private void EnterOpponentTurn()
        {
            Stick.m_Current.gameObject.SetActive(true);
            MainBall.m_Current.m_Direction.SetActive(true);
            MainBall.m_Current.gameObject.SetActive(true);
            // The seat's agent takes control after the stick and cue are shown, as in
            // EnterHitting.
            _ctx.Match.AgentForSeat(m_Turn).BeginTurn(_ctx);
        }

        private void EnterResetting()
        {
            Stick.m_Current.gameObject.SetActive(false);
            MainBall.m_Current.gameObject.SetActive(false);
            StartCoroutine(Co_Reset()); // 小コルーチンで待ってから手球を戻す
        }

        private IEnumerator Co_Reset()
        {
            // Both branches place the cue the same way. PvP then enters InMotion so the settle
            // check and the driver take over, while the local path clears the shot flags, raises
            // CuePlaced and starts the next turn.
            if (IsPvp)
            {
                // オンラインは手球を戻したあと見守りフェーズへ入り、次の手番はドライバが決める。
                yield return new WaitForSeconds(0.4f);
                var pvpCue = MainBall.m_Current;
                var pvpBody = pvpCue.m_Body;
                pvpBody.linearVelocity = Vector3.zero;
                pvpBody.angularVelocity = Vector3.zero;
                pvpBody.isKinematic = true;                          // 再配置中の再押し込み防止
                pvpCue.transform.position = FindCueRespawnSpot(m_StartingPos); // 通常は startingPos

                pvpCue.gameObject.SetActive(true);
                Stick.m_Current.SetPos();

                yield return new WaitForFixedUpdate();  // 物理更新を 1 回待つ
                pvpCue.transform.position = FindCueRespawnSpot(m_StartingPos); // 起床前に位置を置き直す
                pvpBody.isKinematic = false;

                _fsm.RequestPhase(BilliardPhase.InMotion); // 見守りフェーズに入る。
                yield break;
            }

            yield return new WaitForSeconds(0.4f); 
            var cue = MainBall.m_Current;
            var body = cue.m_Body;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            body.isKinematic = true;                             // 再配置中の再押し込み防止
            cue.transform.position = FindCueRespawnSpot(m_StartingPos); // 通常は startingPos

            cue.gameObject.SetActive(true);
            Stick.m_Current.SetPos();

            yield return new WaitForFixedUpdate();   // 物理更新を 1 回待つ
            cue.transform.position = FindCueRespawnSpot(m_StartingPos); // 起床前に位置を置き直す
            body.isKinematic = false;

            // Tracking is cleared first so the scratch flag does not carry into the turn that
            // starts next.
            ClearShotTracking();
            _fsm.Raise(BilliardsEventKey.CuePlaced);
            _fsm.RequestPhase(BilliardPhase.TurnStart);
        }

        // home が他の玉と重なる場合に備え、home から周囲へ順に空いた位置を探す。
        private static Vector3 FindCueRespawnSpot(Vector3 home)
        {
            float radius = 0.3f;
            var cue = MainBall.m_Current;
            if (cue != null)
            {
                var col = cue.GetComponent<SphereCollider>();
                if (col != null)
                {
                    var tr = cue.transform;
                    radius = col.radius * Mathf.Max(tr.lossyScale.x, tr.lossyScale.z);
                }
            }
            // home → home±0.35 → … の順で同心の四角リングを探す。
            const float step = 0.35f;
            const int maxRing = 12;
            // Ring r is the border of the square at distance r in cells and holds 8r spots (ring 0
            // is home itself); rings go up to 12, so the farthest try is 4.2 m out on each axis.
            for (int ring = 0; ring <= maxRing; ring++)
            {
                for (int x = -ring; x <= ring; x++)
                {
                    for (int z = -ring; z <= ring; z++)
                    {
                        // The loops walk the whole (2r+1)² square and keep only border cells, so
                        // in ring 1 the first candidate is home + (−0.35, 0, −0.35).
                        if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(z)) != ring) continue; // リング外周のみ
                        var candidate = home + new Vector3(x * step, 0f, z * step);
                        if (!SpotOccupied(candidate, radius, cue)) return candidate;
                    }
                }
            }
            return home; // 全滅時のフォールバック（従来挙動）
        }

        /// <summary>他の球と重ならない手球の置き場所を返す。</summary>
        public Vector3 CueRespawnSpot() => FindCueRespawnSpot(m_StartingPos);

        private static bool SpotOccupied(Vector3 pos, float radius, MainBall cue)
        {
            // Same test as in BallOutOfBoundsResetter: a sphere 5% larger, the cue itself skipped,
            // and only Ball components counted; with no cue, every Ball hit blocks.
            var hits = Physics.OverlapSphere(pos, radius * 1.05f);
            for (int i = 0; i < hits.Length; i++)
            {
                if (cue != null && hits[i].transform == cue.transform) continue;
                if (hits[i].GetComponent<Ball>() != null) return true;
            }
            return false;
        }

        private void EnterGameOver(bool isWin)
        {
            // Score is awarded on both outcomes; the win streak grows only on a win.
            ScoreSystem.Award(m_Data, isWin);
            if (isWin) Billiards.Shell.BilliardsWinStreak.AddWin();
            ShowOutcomeUI(isWin, _ctx.WinnerLabel);
        }

        // ---- オンラインPvP向け拡張フック ----
        /// <summary>
        /// 起動セッションのモードがオンライン対戦なら true。
        /// </summary>
        public bool IsPvp
        {
            get
            {
                var s = PendingResult.Session;
                // Read from the launch session on every access, so once SwitchToLocalNpc replaces
                // the session with a Solo one, this turns false.
                return s != null && s.Mode == LaunchMode.Pvp;
            }
        }

        /// <summary>
        /// このショットで落ちた球の ID。
        /// </summary>
        [HideInInspector] public List<int> m_PocketedThisShot = new List<int>();

        /// <summary>落ちた球の ID を記録する（重複は無視）。</summary>
        public void RecordPocketedBall(GameObject ballGo)
        {
            int id = ParseBallId(ballGo.name);
            // IDs of 0 or below, including the −1 returned for names without digits, are dropped;
            // a ball pocketed again is kept once.
            if (id > 0 && !m_PocketedThisShot.Contains(id)) m_PocketedThisShot.Add(id);
        }

        /// <summary>ポケット状態を初期化する。</summary>
        public void ClearShotTracking()
        {
            // Called after each local resolution and cue reset, so the next shot starts with no
            // pocket flags, an empty pocket list and a fresh first-impact wait.
            m_HoledWhite = m_HoledStripe = m_HoledSolid = m_HoledBlack = false;
            m_PocketedThisShot.Clear();
            MainBall.ResetFirstImpactWait();
        }

        /// <summary>オブジェクト名の最初の数字列を Ball ID として返す (ball12 -> 12)。数字が無ければ -1。</summary>
        public static int ParseBallId(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            int result = -1;
            for (int i = 0; i < name.Length; i++)
            {
                if (!char.IsDigit(name[i])) continue;
                int value = 0;
                for (int j = i; j < name.Length && char.IsDigit(name[j]); j++)
                    value = value * 10 + (name[j] - '0');
                result = value;
                // Only the first run of digits is read: "ball12" gives 12, "b1a2" gives 1, "cue"
                // gives −1.
                break;
            }
            return result;
        }

        /// <summary>seat -> IPlayerAgent を返す。</summary>
        public IPlayerAgent AgentForSeat(int seat)
        {
            // Returns null while the machine has not been built.
            return _ctx?.Match?.AgentForSeat(seat);
        }

        /// <summary>オンライン PvP を打ち切り、ローカル NPC 戦に切り替える。</summary>
        public void SwitchToLocalNpc()
        {
            if (m_Data != null) m_Data.m_GameMode = "SinglePlayer";

            var s = PendingResult.Session;
            // The session is rebuilt as LaunchMode.Solo with its other fields copied, and this is
            // what makes IsPvp false from here on.
            if (s != null) PendingResult.SetSessionOnly(new LauncherSession(s.PlayerName, LaunchMode.Solo, s.RoomCode, s.ServerEndpoint, s.LauncherCurrentPoint));

            if (_ctx != null) _ctx.Match = MatchContext.FromGameMode("SinglePlayer");

            // With no machine the phase reads as Matchmaking, and the final RequestPhase then does
            // nothing.
            var ph = _fsm != null ? _fsm.CurrentPhase : BilliardPhase.Matchmaking;
            // 結果待ちで保留していた解決を続行し、動いている玉の最中だけは触らない。
            if (ph == BilliardPhase.Resolving) { ResolveLocallyAndAdvance(); return; }
            if (ph == BilliardPhase.InMotion || ph == BilliardPhase.Resetting) return; // 進行中の自動フローが自分で進む
            // Any other phase, such as Hitting or AITurn, restarts the turn under the new
            // single-player match context.
            RequestPhase(BilliardPhase.TurnStart);
        }

        /// <summary>オンライン対戦の決着を、ルールコードを通さずローカル勝敗として終局させる。</summary>
        public void FinishPvp(bool localWon, string winnerLabel)
        {
            if (_ctx == null || _fsm == null) return;
            // The context values are set before the phase request so EnterGameOver reports this
            // label rather than one from the rules.
            _ctx.LocalWon = localWon;
            _ctx.WinnerLabel = winnerLabel;
            _fsm.Raise(localWon ? BilliardsEventKey.GameWon : BilliardsEventKey.GameLost);
            RequestPhase(localWon ? BilliardPhase.Win : BilliardPhase.Lose);
        }

        // ---- 外部契約: m_State プロパティ（FSMの現在値を返す） ----
        public BilliardsFsmDriver Fsm => _fsm;
        /// <summary>get は FSM の現在フェーズを互換値で返し、set は RequestPhase へ渡す。</summary>
        public State m_State
        {
            get => _fsm != null ? ToCompat(_fsm.CurrentPhase) : State.Pause;
            // A state set while the machine is missing is dropped.
            set { if (_fsm != null) _fsm.RequestPhase(ToPhase(value)); }
        }

        /// <summary>フェーズ変更の正規入口（外部/インスペクタから安全に呼べる）。</summary>
        public void RequestPhase(BilliardPhase phase) => _fsm?.RequestPhase(phase);

        // ---- Unity ライフサイクル ----
        void Awake() { m_Current = this; }

        void Start()
        {
            // Data must be loaded before BuildMachine, which reads m_Data.m_GameMode for matches
            // that are not PvP.
            m_Data.LoadData();
            m_HoledWhite = m_HoledStripe = m_HoledSolid = m_HoledBlack = false;
            isFirstBall = true; m_1stPlayer = m_2ndPlayer = "";
            m_StripeInHole = m_SolidsInHole = 0;
            m_Turn = 0;
            // Taken from the cue ball in the scene before any shot moves it.
            m_StartingPos = MainBall.m_Current.transform.position;
            Stick.m_Current.SetPos();
            BuildMachine();
        }

        void Update()
        {
            // InMotion中のみ全球停止判定 → Resolvingへ
            if (_fsm != null && _fsm.CurrentPhase == BilliardPhase.InMotion)
            {
                if (_inMotionGrace > 0f) { _inMotionGrace -= Time.deltaTime; return; }
                // リモートの玉の動きを受信しているあいだは止まっていないと判定しない。
                if (RemotePlaybackHold) return;
                if (_ctx.Ball.AllStopped(_ctx))
                {
                    _fsm.Raise(BilliardsEventKey.BallsSettled);
                    _fsm.RequestPhase(BilliardPhase.Resolving);
                }
            }
        }

        void OnDestroy() { _fsm?.Shutdown(); }

        // ---- 状態機械構築 ----
        private void BuildMachine()
        {
            _ctx = new GameContext { Control = this };
            _ctx.Turn = new TurnResolver();
            _ctx.Outcome = new OutcomeResolver();
            _ctx.Ball = new BallResolver();
            // PvP is chosen from the launch session; otherwise the saved game mode picks the match
            // type.
            _ctx.Match = MatchContext.FromGameMode(IsPvp ? "OnlinePvp" : m_Data.m_GameMode);

            _fsm = new BilliardsFsmDriver();
            // The handlers are attached before Begin so the first phase that Begin enters reaches
            // OnPhaseEntered.
            _fsm.PhaseEntered += OnPhaseEntered;
            _fsm.PhaseExited += OnPhaseExited;
            _fsm.Begin();
        }
    }
}
