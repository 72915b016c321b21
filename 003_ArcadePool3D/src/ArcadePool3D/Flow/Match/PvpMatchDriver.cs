/*
 * Runs one online billiards match by linking the local game controller and the cue ball's shot
 * event to a networked session. Server "turn" phases overwrite the local turn, groups and ball
 * positions, and "gameOver" ends the match using the server's winner seat. When the local player
 * shoots, the shot is sent, resolved ahead of time, and its frames are sent as a motion clip. The
 * other client collects that clip from chunks, makes every ball kinematic and plays the frames
 * back with interpolation. Aim direction is streamed at a fixed rate. A fault, an auto-match
 * timeout, an empty opponent seat or long silence on the opponent's turn drops the session, hands
 * play to a local NPC and destroys the driver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Billiards.Adapters;
using Minigame.Shell.Boundary;
using UnityEngine;
using ArcadePool3D.UI;

namespace ArcadePool3D.Flow.Match
{
/// <summary>
/// PvP 対戦 1 試合を駆動する（authoritative サーバ経由）。
///
/// 役割: player.cs（ローカル GameControl / MainBall）が出す入力・FSM イベントと、
/// BilliardsPvpSession（ワイヤ）を橋渡しする。サーバが正本なので:
///   - turn で届く公開状態を ApplyAuthoritativeState で上書き
///   - 他者ショットは受信したモーションクリップを再生（演出のみ）
///   - 試合決着はサーバの gameOver + winnerSeat を採用（ローカル再判定しない）
///
/// 配置: GameControl の GameObject に add する。GameControl.m_Current と MainBall を共有する。
/// </summary>
public sealed class PvpMatchDriver : MonoBehaviour
{
    /// <summary>
    /// Created in Start. Every hand-off to the NPC sets this field to null before disposing the
    /// session, so later null checks also mean the driver is shutting down.
    /// </summary>
    private BilliardsPvpSession session;
    /// <summary>
    /// Shared game controller, taken only once its FSM exists. It holds the turn, the ball lists
    /// and the phase requests that this driver overwrites.
    /// </summary>
    private GameControl gc;

    /// <summary>
    /// Copied from the launcher session by Configure. Start reads these when it builds the session,
    /// so Configure must have run before Start's wait loop ends.
    /// </summary>
    private string endpoint;
    private string playerName;
    private string roomCode;

    /// <summary>このクライアントが直近ショットの打者なら true。</summary>
    private bool localWasShooter;
    /// <summary>
    /// Set by the first server turn. Before that, faults and timeouts fall back to NPC play instead
    /// of swapping in an NPC mid-match.
    /// </summary>
    private bool matchStarted;
    /// <summary>
    /// Set only by HandleGameOver when the match really ends. Most handlers return early once it is
    /// true.
    /// </summary>
    private bool finished;
    /// <summary>
    /// OnShotRelay also sets this for any relayed shot, so only the first shot of the match, by
    /// either player, counts as the break.
    /// </summary>
    private bool firstShotDone;   // ブレイクショット判定用

    private CutInController _cutIn;
    /// <summary>
    /// True between BeginPlayback and EndPlayback. While it is true, the recorded ball bodies are
    /// kinematic and the controller's RemotePlaybackHold flag is set.
    /// </summary>
    private bool playbackActive;

    // エイム送信
    private const float AimHz = 15f;
    /// <summary>
    /// Counts down in scaled time. At 15 Hz one aim message goes out about every 0.067 seconds
    /// while the local player is hitting.
    /// </summary>
    private float aimTimer;
    /// <summary>
    /// False until the first opponent aim of a turn arrives. HandleServerTurn clears it so the cue
    /// never swings toward a stale direction.
    /// </summary>
    private bool hasAimTarget;
    private Vector3 aimForwardTarget;

    // クリップ再生
    private const float RecordHz = 12f;
    /// <summary>
    /// The running clip coroutine. While it is non-null, the silence timer is paused and the
    /// "resolving" phase sends no turnReady.
    /// </summary>
    private Coroutine clipCo;
    /// <summary>
    /// Largest frame gap that SmoothDense fills by interpolation.
    /// </summary>
    private const int MaxRampGap = 4;
    /// <summary>
    /// Scales the rolling angle that SetBallLerp derives from distance over radius.
    /// </summary>
    private const float RotationSpeedMul = 2f;

    // 相手手番での無受信タイムアウト
    private const float OpponentSilenceTimeoutSec = 15f;
    /// <summary>
    /// Seconds spent in the opponent's turn with nothing received. Aim, clip and state messages
    /// reset it.
    /// </summary>
    private float opponentSilence;

    /// <summary>
    /// Object balls keyed 1..15 by BuildBallMap. The cue ball is not stored here; every lookup
    /// reaches it through MainBall.m_Current as id 0.
    /// </summary>
    private readonly Dictionary<int, Ball> ballsById = new Dictionary<int, Ball>(16);
    /// <summary>
    /// Per-ball XZ targets that StepPlayback eases toward each frame. Cleared both when playback
    /// starts and when it ends.
    /// </summary>
    private readonly Dictionary<int, Vector3> playbackTargets = new Dictionary<int, Vector3>(17);
    private readonly Dictionary<int, Quaternion> playbackRotations = new Dictionary<int, Quaternion>(17);
    private readonly Dictionary<int, bool> playbackOnTable = new Dictionary<int, bool>(17);
    /// <summary>
    /// Bodies made kinematic during playback, kept so EndPlayback makes exactly those dynamic
    /// again.
    /// </summary>
    private readonly List<Rigidbody> playbackBodies = new List<Rigidbody>(17);
    /// <summary>
    /// Replaced by MeasureBallRadius on each BeginPlayback. Used to turn distance travelled into a
    /// rolling angle.
    /// </summary>
    private float _ballRadius = 0.28f;

    [Tooltip("オートマッチで相手不在時に NPC 戦へ切替えるまでの秒数 (仕様: 10 秒)。")]
    [SerializeField] private float autoMatchTimeoutSec = 10f;

    /// <summary>
    /// Auto-match is marked only by the literal room code "AUTO". Only then does the banner leave
    /// out the room code and the NPC fallback timer run.
    /// </summary>
    private bool IsAutoMatch => roomCode == "AUTO";

    public void Configure(LauncherSession s)
    {
        endpoint = s.ServerEndpoint;
        playerName = s.PlayerName;
        roomCode = s.RoomCode;
    }

    private IEnumerator Start()
    {
        // player.cs 側の初期化（GameControl.Start / InGameUI.Awake）完了を待つ。
        while (GameControl.m_Current == null || GameControl.m_Current.Fsm == null
               || InGameUI.Current == null)
            yield return null;

        gc = GameControl.m_Current;
        // The controller keeps this reference. Each exit path clears it only if it still points at
        // this driver.
        gc.PvpDriver = this;
        BuildBallMap();

        _cutIn = FindFirstObjectByType<CutInController>(FindObjectsInactive.Include);
        // A static event, so OnDestroy must remove this handler or the delegate would keep calling
        // a destroyed component.
        MainBall.OnLocalShot += HandleLocalShot;

        session = new BilliardsPvpSession(endpoint, playerName, roomCode);
        // All handlers are attached before session.Start, so events the session raises once it
        // starts reach this driver.
        session.PhaseChanged += OnServerPhase;
        session.ShotReceived += OnShotRelay;
        session.ClipReceived += OnShotClip;
        session.AimReceived += OnAimFrame;
        session.StateSynced += OnStateSynced;      // 相手退室検知（snapshot 駆動）
        session.Faulted += OnSessionFault;
        session.Start();

        InGameUI.Current.ShowBanner(IsAutoMatch
            ? L10n.T("waiting_opponent")
            : string.Format(L10n.T("pvp_room"), roomCode) + "\n" + L10n.T("waiting_opponent"));

        if (IsAutoMatch)
            StartCoroutine(Co_AutoMatchFallback());
    }

    /// <summary>
    /// オートマッチ（無指定入室）で相手が見つからない場合、<see cref="autoMatchTimeoutSec"/>
    /// 秒経過した時点で NPC 戦へ切り替える。試合が始まるか終了すれば発火しない。
    /// </summary>
    private IEnumerator Co_AutoMatchFallback()
    {
        // Counted in unscaled time, so a paused or slowed time scale does not stretch the wait.
        float remain = autoMatchTimeoutSec;
        while (remain > 0f)
        {
            if (matchStarted || finished) yield break;      // 対戦相手を確保できた
            remain -= Time.unscaledDeltaTime;
            yield return null;
        }
        // Checked again after the loop, because the last frame may have started or ended the
        // match.
        if (!matchStarted && !finished)
            FallbackToNpc();
    }

    /// <summary>
    /// サーバ／ソケットの致命的障害。試合前なら NPC 戦へフォールバックし、
    /// 試合中なら NPC に交代して続行する。
    /// </summary>
    private void OnSessionFault(string msg)
    {
        Debug.LogError("[PvpMatchDriver] session fault: " + msg);
        // After the match has ended, faults are only logged.
        if (finished) return;

        if (!matchStarted)
        {
            FallbackToNpc();
            return;
        }

        DisconnectToNpc();
    }

    /// <summary>試合中に接続が切れた。NPC に交代して続行する。</summary>
    private void DisconnectToNpc()
    {
        Debug.Log("[PvpMatchDriver] 試合中に切断 → NPC に交代して続行");
        InGameUI.Current?.ShowBannerFor(L10n.T("connection_lost"), 2.5f);

        // Destroy(this) below runs OnDestroy, which also disposes a non-null session, so the field
        // is cleared first.
        var s = session;
        session = null;                 // 二重 Dispose ガード
        s?.Dispose();

        if (gc != null)
        {
            if (gc.PvpDriver == this) gc.PvpDriver = null;
            gc.SwitchToLocalNpc();
        }
        // Runs OnDestroy, which unhooks the shot event, hides the cut-in and ends any playback.
        Destroy(this);
    }

    /// <summary>オートマッチ用: 対戦相手を確保できないまま切替時間が経過した。
    /// 部屋を去って NPC 戦へ切り替える（player.cs が以後の進行を再開する）。
    /// </summary>
    private void FallbackToNpc()
    {
        Debug.Log("[PvpMatchDriver] 対戦相手が見つからないため NPC 戦へフォールバック");
        var s = session;
        session = null;                 // 二重 Dispose ガード
        s?.Dispose();

        InGameUI.Current?.HideBanner();
        if (gc != null)
        {
            // レース安全: 既に上書き済みなら上書き側のドライバを消さない
            if (gc.PvpDriver == this) gc.PvpDriver = null;
            gc.SwitchToLocalNpc();
        }
        Destroy(this);
    }

    private void OnDestroy()
    {
        // Removing the static handler is what stops this component from receiving shots after
        // destruction.
        MainBall.OnLocalShot -= HandleLocalShot;
        _cutIn?.HideImmediate();

        // Playback ends while gc is still referenced, so kinematic bodies become dynamic and
        // RemotePlaybackHold is cleared.
        EndPlayback();                  // 演出コルーチン・kinematic を先に解除
        if (gc != null && gc.PvpDriver == this) gc.PvpDriver = null;
        session?.Dispose();
    }

    // ── 受信処理 ──────────────────────────────────────────

    private void OnServerPhase(string phase)
    {
        if (finished) return;

        if (phase == "turn")
        {
            HandleServerTurn();
            return;
        }

        if (phase == "resolving")
        {
            // 打者でなく再生中でもなければ、球が止まっている限り turnReady を返す
            if (localWasShooter || gc == null || clipCo != null) return;
            EndPlayback();
            // While the local balls are still moving, no turnReady is sent from here.
            if (gc.Fsm.CurrentPhase == BilliardPhase.InMotion) return;
            session.SendTurnReady();
            return;
        }

        if (phase == "gameOver")
        {
            // Playback ends before the result is applied, so frozen bodies are released first.
            EndPlayback();
            HandleGameOver();
        }
    }

    /// <summary>状態同期の受信。相手席が空いていれば NPC に交代して続行する。</summary>
    private void OnStateSynced()
    {
        // Every snapshot counts as contact and resets the silence timer, even before the match
        // starts or after it finishes.
        opponentSilence = 0f;
        if (finished || !matchStarted || session == null) return;

        int my = session.MySeat;
        if (my < 0) return;

        // Seats are 0 and 1, so 1 - my is the opponent. If that seat is empty, play continues
        // against the NPC.
        if (session.SeatVacant(1 - my))
            NpcSwapContinue();
    }

    // ── 同期モデル: ショット中の演出再生 ─────────────────────────
    //
    // 打者側がショットを早回しで解決してモーションクリップとして送り、
    // 相手クライアントはそのクリップを再生する（演出のみ）。

    /// <summary>turn = 公開状態を正本として適用し、次の手番へ進める。</summary>
    private void HandleServerTurn()
    {
        if (gc == null) return;

        // EndPlayback runs first so bodies are dynamic again before SoftCorrect zeroes their
        // velocities and the new turn starts.
        EndPlayback();

        ApplyAuthoritativeState();

        _cutIn?.HideImmediate();

        // Per-shot state is reset so a simulated result or aim target from the last shot cannot
        // leak into this one.
        localWasShooter = false;
        _simFinalFrame = null;
        _simPocketed = null;
        _simCueScratched = false;
        hasAimTarget = false;
        gc.ClearShotTracking();

        // The first turn marks the match as started. That disables the auto-match fallback and
        // switches fault handling to the mid-match NPC swap.
        if (!matchStarted) { matchStarted = true; InGameUI.Current?.HideBanner(); }

        gc.RequestPhase(BilliardPhase.TurnStart);
    }

    /// <summary>公開状態スナップショットをローカル状態へ反映（権威適用）。</summary>
    private void ApplyAuthoritativeState()
    {
        int my = session.MySeat;
        // Nothing is changed until the server has assigned this client a seat.
        if (my < 0) return;

        // 手番・グループ
        gc.m_Turn = (session.CurrentSeat == my) ? 0 : 1;
        gc.isFirstBall = session.OpenTable;
        // The local player always goes into m_1stPlayer and the opponent into m_2ndPlayer,
        // matching m_Turn 0 meaning "local seat to play".
        gc.m_1stPlayer = GroupName(session.BallGroupOf(my));
        gc.m_2ndPlayer = GroupName(session.BallGroupOf(1 - my));

        // Pocket counts and sprite lists are rebuilt from the snapshot each time, not added to.
        int solidsIn = 0, stripesIn = 0;
        gc.m_Solids.Clear();
        gc.m_Stripes.Clear();

        foreach (var s in session.Balls())
        {
            Ball ball;
            // The cue ball (id 0) is only moved, never hidden here. A pocketed cue snapshot, or
            // one at (0,0), leaves it where it is.
            if (s.id == 0)
            {
                if (MainBall.m_Current != null && !s.pocketed && HasPosition(s))
                    SoftCorrect(MainBall.m_Current, s);
                continue;
            }
            if (!ballsById.TryGetValue(s.id, out ball) || ball == null) continue;

            if (s.pocketed)
            {
                // Ids 1-7 count as solids and 9 and above as stripes. The 8 ball is hidden when
                // pocketed but adds to neither count.
                if (s.id >= 1 && s.id <= 7) { solidsIn++; if (ball.m_Sprite != null) gc.m_Solids.Add(ball.m_Sprite); }
                else if (s.id >= 9) { stripesIn++; if (ball.m_Sprite != null) gc.m_Stripes.Add(ball.m_Sprite); }
                // The ball is removed from m_Balls only when it was active, so repeated snapshots
                // never remove it twice.
                if (ball.gameObject.activeSelf)
                {
                    ball.gameObject.SetActive(false);
                    gc.m_Balls.Remove(ball);
                }
            }
            else
            {
                // A ball the server lists as on the table is re-enabled and re-added to m_Balls at
                // most once.
                if (!ball.gameObject.activeSelf)
                {
                    ball.gameObject.SetActive(true);
                    if (!gc.m_Balls.Contains(ball)) gc.m_Balls.Add(ball);
                }
                if (HasPosition(s)) SoftCorrect(ball, s);
            }
        }

        gc.m_SolidsInHole = solidsIn;
        gc.m_StripeInHole = stripesIn;
        if (InGameUI.Current != null) InGameUI.Current.UpdateUI();
    }

    /// <summary>(0,0) 相当の位置は上書きしない。</summary>
    private static bool HasPosition(BilliardsPvpSession.BallSnap s) =>
        !Mathf.Approximately(s.x, 0f) || !Mathf.Approximately(s.z, 0f);

    /// <summary>
    /// The position is set in one step, not eased, and only X and Z come from the snapshot.
    /// </summary>
    private static void SoftCorrect(Ball ball, BilliardsPvpSession.BallSnap snap)
    {
        var tr = ball.transform;
        tr.position = new Vector3(snap.x, tr.position.y, snap.z);   // 高さは維持
        if (ball.m_Body != null)
        {
            ball.m_Body.linearVelocity = Vector3.zero;       // 静止が正本
            ball.m_Body.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Group codes map 1 to "Solid" and 2 to "Stripe". Any other code, such as an open table, gives
    /// an empty name.
    /// </summary>
    private static string GroupName(int group)
        => group == 2 ? "Stripe" : group == 1 ? "Solid" : "";

    /// <summary>他者ショットの中継受信: カットインを出し、リモートエージェントへショットを渡す。</summary>
    private void OnShotRelay(int shotIndex, int seat, float dirX, float dirZ, float power)
    {
        // Every relayed shot, the local player's own included, marks the break as taken.
        if (finished || session == null) return;
        firstShotDone = true;
        if (seat == session.MySeat) return;   // 自分のショットはローカル解決済み
        _cutIn?.Show();
        // The direction is rebuilt in the XZ plane with y = 0. The cut-in is shown only for the
        // opponent's shots.
        StartCoroutine(Co_DeliverRemoteShot(new Vector3(dirX, 0f, dirZ), power));
    }

    /// <summary>ローカルが Wait に入るまで（最大 5 秒）待ってから、再生モードでリモートショットを渡す。</summary>
    private IEnumerator Co_DeliverRemoteShot(Vector3 dir, float power)
    {
        float timeout = 5f;
        // Waits up to 5 seconds of unscaled time for the local FSM to reach AITurn. After the
        // timeout it goes on regardless.
        while (timeout > 0f && gc.Fsm.CurrentPhase != BilliardPhase.AITurn)
        {
            timeout -= Time.unscaledDeltaTime;
            yield return null;
        }

        // Seat 1 here is the local view, where 1 is always the opponent, matching the m_Turn
        // mapping.
        var rpa = gc.AgentForSeat(1) as RemotePlayerAgent;
        if (rpa == null)
        {
            Debug.LogError("[PvpMatchDriver] seat1 が RemotePlayerAgent ではない (GameMode 配線ミス)");
            yield break;
        }

        // Entering playback before the shot is handed over freezes local physics and releases any
        // Co_PlayClip waiting on playbackActive.
        BeginPlayback();
        rpa.ReceiveRemoteShotPlayback(dir);
    }

    private void Update()
    {
        if (finished || session == null || !session.Joined || gc == null || gc.Fsm == null) return;

        var phase = gc.Fsm.CurrentPhase;

        // 相手手番で何も届かない状態が続いたら切断扱い
        if (matchStarted && phase == BilliardPhase.AITurn && !playbackActive && clipCo == null)
        {
            opponentSilence += Time.unscaledDeltaTime;
            if (opponentSilence >= OpponentSilenceTimeoutSec)
            {
                Debug.LogWarning(string.Format("[PvpMatchDriver] 相手手番で {0:F0} 秒無受信 → 切断扱い", OpponentSilenceTimeoutSec));
                DisconnectToNpc();
                return;
            }
        }
        else
        {
            opponentSilence = 0f;
        }

        // 自分のエイムを一定間隔で送信
        if (phase == BilliardPhase.Hitting && Stick.m_Current != null)
        {
            aimTimer -= Time.deltaTime;
            if (aimTimer <= 0f)
            {
                // Reset to a full interval rather than accumulated, so at most one aim message
                // goes out per frame, about 15 per second.
                aimTimer = 1f / AimHz;
                var fwd = Stick.m_Current.transform.forward;
                session.SendAim(fwd.x, fwd.z);
            }
        }

        // 相手のエイムへキューを滑らかに追従させる
        if (phase == BilliardPhase.AITurn && hasAimTarget && Stick.m_Current != null)
        {
            var stick = Stick.m_Current;
            stick.SetPos();
            // Frame-rate independent smoothing with k = 1 - e^(-12.5·dt). At 60 fps, dt ≈ 0.0167
            // gives k ≈ 0.19, so the cue turns about a fifth of the remaining angle each frame.
            float k = 1f - Mathf.Exp(-12.5f * Time.deltaTime);
            var fwd = Vector3.Slerp(stick.transform.forward, aimForwardTarget, k);
            // Skips the near-zero result a Slerp between opposite vectors could produce.
            if (fwd.sqrMagnitude > 1e-6f)
                stick.transform.forward = fwd;
        }

        if (playbackActive)
            StepPlayback();
    }

    /// <summary>相手のエイム受信。最初の 1 件はキューの向きへ即反映する。</summary>
    private void OnAimFrame(BilliardsPvpSession.AimMsg m)
    {
        // Reset before any other check, so even an ignored message counts as contact.
        opponentSilence = 0f;
        if (finished || gc == null || m == null) return;

        var dir = new Vector3(m.ax, 0f, m.az);
        // Near-zero directions are dropped before Normalize.
        if (dir.sqrMagnitude < 1e-6f) return;
        dir.Normalize();
        bool first = !hasAimTarget;
        aimForwardTarget = dir;
        hasAimTarget = true;

        // Only the first message of a turn snaps the cue. Later ones just move the target that
        // Update eases toward.
        if (first && Stick.m_Current != null && gc.Fsm.CurrentPhase == BilliardPhase.AITurn)
        {
            Stick.m_Current.SetPos();
            Stick.m_Current.transform.forward = dir;
        }
    }

    /// <summary>ショットクリップの受信。チャンクを連結し、揃ったら再生を開始する。</summary>
    private void OnShotClip(BilliardsPvpSession.MotionClipMsg clip)
    {
        opponentSilence = 0f;
        // The shooter ignores incoming clips, because its own shot is already resolved and, for a
        // break, played locally.
        if (finished || gc == null || localWasShooter || clip?.f == null) return;

        // A chunk with index 0 or below, or any chunk arriving with no buffer open, starts a new
        // buffer and sets the rate. Later chunks are appended in arrival order.
        if (clip.ci <= 0 || rxFrames == null)      // 先頭チャンク（または先頭喪失）
        {
            rxFrames = new List<BilliardsPvpSession.MotionMsg>(256);
            rxHz = clip.hz;
        }
        rxFrames.AddRange(clip.f);
        // Chunk indices are 0-based out of cc. With cc = 3, playback starts when chunk 2 arrives;
        // a clip with cc = 1 plays at once.
        if (clip.ci < clip.cc - 1) return;         // 残りのチャンク待ち

        var merged = new BilliardsPvpSession.MotionClipMsg { hz = rxHz, f = rxFrames };
        rxFrames = null;

        // A newer clip replaces one that is still playing.
        if (clipCo != null) StopCoroutine(clipCo);
        clipCo = StartCoroutine(Co_PlayClip(merged));
    }

    /// <summary>再生モードに入るのを最大 6 秒待ち、クリップを再生して終了処理する。</summary>
    private IEnumerator Co_PlayClip(BilliardsPvpSession.MotionClipMsg clip)
    {
        // Waits up to 6 seconds for Co_DeliverRemoteShot to enter playback, so a clip that arrives
        // before the relayed shot still plays with frozen physics. If playback never starts, it is
        // entered here.
        float t = 6f;
        while (t > 0f && !playbackActive)
        {
            t -= Time.unscaledDeltaTime;
            yield return null;
        }

        if (!playbackActive) BeginPlayback();
        _cutIn?.EndLoop();

        var dense = DensifyClip(clip);
        SmoothDense(dense);
        // A clip rate of zero or below falls back to the 12 Hz recording rate.
        yield return Co_Play(dense, clip.hz > 0f ? clip.hz : RecordHz);
        // Cleared before EndPlayback, because EndPlayback would otherwise stop clipCo, which is
        // this running coroutine.
        clipCo = null;

        EndPlayback();
    }

    private void ApplyClipFrame(BilliardsPvpSession.MotionMsg frame)
    {
        if (frame?.b == null) return;
        for (int i = 0; i < frame.b.Count; i++)
        {
            var mb = frame.b[i];
            if (mb == null) continue;
            playbackTargets[mb.i] = new Vector3(mb.x, 0f, mb.z);
            playbackOnTable[mb.i] = mb.a != 0;
            if (mb.qx != 0f || mb.qy != 0f || mb.qz != 0f || mb.qw != 0f)
                playbackRotations[mb.i] = new Quaternion(mb.qx, mb.qy, mb.qz, mb.qw);
        }
    }

    // ── 早回し送信 ──

    /// <summary>ショットを早回しで解決してクリップを送信する。ブレイクはクリップ再生で、それ以外は実物理で打つ。</summary>
    private void PrecomputeAndSend(Vector3 dir, float power, bool isBreak)
    {
        // Resolves the whole shot ahead of time at the 12 Hz record rate. The pocket list, scratch
        // flag and last frame are kept for OnLocalMotionResolved.
        var result = ShotPrecomputer.Precompute(dir, power, RecordHz, 0.1f, 24f);
        if (result.frames == null || result.frames.Count == 0)
        {
            Debug.LogWarning("[PvpMatchDriver] 早回し失敗 (フレーム無し) — このショットは同期されない");
            return;
        }

        _simPocketed = result.pocketed;
        _simCueScratched = result.cueScratched;
        _simFinalFrame = result.frames[result.frames.Count - 1];
        // The clip is sent before the local shot plays out, so the opponent can start playback
        // meanwhile.
        session.SendShotClip(result.hz, result.frames);

        // On the break, the shooter also watches the precomputed clip with kinematic balls, so
        // both clients show the same break. Every other shot applies an impulse to the real cue
        // ball.
        if (isBreak)
        {
            BeginPlayback();
            if (clipCo != null) StopCoroutine(clipCo);
            clipCo = StartCoroutine(Co_PlayClip(ToClipMsg(result.hz, result.frames)));
            return;
        }

        if (MainBall.m_Current != null && MainBall.m_Current.m_Body != null)
            MainBall.m_Current.m_Body.AddForce(dir.normalized * power, ForceMode.Impulse);
    }

    /// <summary>
    /// Turns precomputed snapshots into message form so a break uses the same Co_PlayClip path as
    /// received clips. Rotation is not carried, and a pocketed ball gets a = 0.
    /// </summary>
    private static BilliardsPvpSession.MotionClipMsg ToClipMsg(float hz, List<List<BilliardsPvpSession.BallSnap>> frames)
    {
        var msgs = new List<BilliardsPvpSession.MotionMsg>(frames.Count);
        for (int fi = 0; fi < frames.Count; fi++)
        {
            var frame = frames[fi];
            var balls = new List<BilliardsPvpSession.MotionBallMsg>(frame.Count);
            for (int i = 0; i < frame.Count; i++)
            {
                var s = frame[i];
                balls.Add(new BilliardsPvpSession.MotionBallMsg { i = s.id, x = s.x, z = s.z, a = s.pocketed ? 0 : 1 });
            }
            msgs.Add(new BilliardsPvpSession.MotionMsg { b = balls });
        }
        return new BilliardsPvpSession.MotionClipMsg { hz = hz, f = msgs };
    }

    private IEnumerator Co_DispenseSnapFrames(List<List<BilliardsPvpSession.BallSnap>> frames, float hz)
    {
        float interval = hz > 0f ? 1f / hz : 1f / RecordHz;
        var wait = new WaitForSeconds(interval);
        for (int fi = 0; fi < frames.Count; fi++)
        {
            if (finished || !playbackActive) yield break;
            ApplySnapFrame(frames[fi]);
            yield return wait;
        }
        if (frames.Count > 0)
            ApplySnapFrame(frames[frames.Count - 1]);
    }

    private void ApplySnapFrame(List<BilliardsPvpSession.BallSnap> frame)
    {
        for (int i = 0; i < frame.Count; i++)
        {
            var s = frame[i];
            playbackTargets[s.id] = new Vector3(s.x, 0f, s.z);
            playbackOnTable[s.id] = !s.pocketed;
            if (s.rot.x != 0f || s.rot.y != 0f || s.rot.z != 0f || s.rot.w != 0f)
                playbackRotations[s.id] = s.rot;
        }
    }

    private void SnapToFinalFrame(List<BilliardsPvpSession.BallSnap> frame)
    {
        if (frame == null) return;
        for (int i = 0; i < frame.Count; i++)
            SnapBall(frame[i].id, frame[i].x, frame[i].z, frame[i].pocketed, frame[i].rot);
    }

    private void SnapToClipFinal(BilliardsPvpSession.MotionMsg frame)
    {
        if (frame?.b == null) return;
        for (int i = 0; i < frame.b.Count; i++)
        {
            var mb = frame.b[i];
            if (mb == null) continue;
            SnapBall(mb.i, mb.x, mb.z, mb.a == 0, new Quaternion(mb.qx, mb.qy, mb.qz, mb.qw));
        }
    }

    /// <summary>1 球を指定位置へ即座に置く。落球なら非表示にする。回転がゼロなら回転は変えない。</summary>
    private void SnapBall(int id, float x, float z, bool pocketed, Quaternion rot)
    {
        // Id 0 resolves to the live cue ball and other ids go through the map. Unknown ids are
        // ignored.
        Ball ball = id == 0 ? MainBall.m_Current : ballsById.TryGetValue(id, out var found) ? found : null;
        if (ball == null) return;

        if (pocketed)
        {
            // The cue ball is never hidden. A pocketed cue simply returns without being moved.
            if (id != 0 && ball.gameObject.activeSelf)
            {
                ball.gameObject.SetActive(false);
                gc.m_Balls.Remove(ball);
            }
            return;
        }

        if (!ball.gameObject.activeSelf)
        {
            ball.gameObject.SetActive(true);
            // The cue ball is re-enabled but never added to m_Balls.
            if (id != 0 && !gc.m_Balls.Contains(ball)) gc.m_Balls.Add(ball);
        }

        var tr = ball.transform;
        tr.position = new Vector3(x, tr.position.y, z);
        // An all-zero quaternion means "keep the current rotation". Callers pass
        // default(Quaternion) for that.
        if (rot.x != 0f || rot.y != 0f || rot.z != 0f || rot.w != 0f)
            tr.rotation = rot;
    }

    // ── クリップの再生 ──

    /// <summary>受信フレーム列を、各フレームが全球の状態を持つ辞書列へ展開する（欠けた球は前フレームを引き継ぐ）。</summary>
    private List<Dictionary<int, BallSample>> DensifyClip(BilliardsPvpSession.MotionClipMsg clip)
    {
        var dense = new List<Dictionary<int, BallSample>>(clip.f?.Count ?? 0);
        if (clip.f == null) return dense;

        var prev = new Dictionary<int, BallSample>(17);
        for (int fi = 0; fi < clip.f.Count; fi++)
        {
            // Each frame starts as a copy of the previous one, so a ball missing from a message
            // keeps its last sample. BallSample is a struct, so editing one frame's entry never
            // changes another frame's.
            var cur = new Dictionary<int, BallSample>(prev);
            var balls = clip.f[fi]?.b;
            if (balls != null)
            {
                for (int i = 0; i < balls.Count; i++)
                {
                    var mb = balls[i];
                    if (mb == null) continue;
                    // a != 0 means on the table. Rotations in the message are not used on this
                    // path; rolling comes from SetBallLerp.
                    cur[mb.i] = new BallSample { pos = new Vector3(mb.x, 0f, mb.z), onTable = mb.a != 0 };
                }
            }
            dense.Add(cur);
            prev = cur;
        }
        return dense;
    }

    /// <summary>
    /// 動き出した後の球が短い間（<see cref="MaxRampGap"/> フレーム以内）同じ位置に留まった区間を
    /// 前後の位置の線形補間で埋める。
    /// </summary>
    private static void SmoothDense(List<Dictionary<int, BallSample>> dense)
    {
        // With fewer than 3 frames there is no interior gap to fill.
        if (dense == null || dense.Count < 3) return;

        // Ids are gathered from all frames, because a ball can first appear after frame 0.
        var ids = new HashSet<int>();
        foreach (var frame in dense)
            foreach (var kv in frame)
                ids.Add(kv.Key);

        foreach (int id in ids)
        {
            bool seen = false;
            bool moved = false;
            int lastIndex = 0;
            BallSample last = default(BallSample);

            for (int fi = 0; fi < dense.Count; fi++)
            {
                if (!dense[fi].TryGetValue(id, out var cur)) continue;

                if (!seen)
                {
                    seen = true;
                    lastIndex = fi;
                    last = cur;
                    continue;
                }

                // A change is any move larger than 1e-4 units (squared threshold 1e-8) or a switch
                // of onTable.
                bool changed = (cur.pos - last.pos).sqrMagnitude > 1e-8f || cur.onTable != last.onTable;
                if (!changed) continue;

                int gap = fi - lastIndex;
                // Example: a moving ball at frame 5 reappears unchanged in frames 6 and 7, then
                // moves at frame 8. The gap is 3, which is at most 4, so frames 6 and 7 get
                // positions 1/3 and 2/3 of the way from frame 5 to frame 8.
                if (moved && last.onTable && cur.onTable && gap > 1 && gap <= MaxRampGap)
                {
                    for (int r = lastIndex + 1; r < fi; r++)
                    {
                        if (dense[r].TryGetValue(id, out var mid))
                        {
                            mid.pos = Vector3.Lerp(last.pos, cur.pos, (r - lastIndex) / (float)gap);
                            dense[r][id] = mid;
                        }
                    }
                }

                // The first change sets moved, so a rest before a ball first moves is never
                // filled. InterpStep eases that start instead.
                moved = true;
                lastIndex = fi;
                last = cur;
            }
        }
    }

    // ── 演出再生本体 ──

    /// <summary>展開済みフレーム列をフレーム間補間しながら再生する。</summary>
    private IEnumerator Co_Play(List<Dictionary<int, BallSample>> dense, float hz)
    {
        if (dense == null || dense.Count == 0) yield break;

        float dt = hz > 0f ? 1f / hz : 1f / RecordHz;
        var rotLast = new Dictionary<int, Vector3>(17);
        // The first frame is snapped directly and seeds rotLast, so rolling starts from that
        // position.
        ApplyStateSnap(dense[0], rotLast);

        for (int fi = 1; fi < dense.Count; fi++)
        {
            if (finished || !playbackActive) yield break;

            var from = dense[fi - 1];
            var to = dense[fi];
            // Reappearing balls are placed before the segment is interpolated. Balls leaving the
            // table stay at their last position for the segment and are hidden at its end.
            ApplyReactivations(from, to, rotLast);
            // Frame fi-2, used to tell whether a ball was at rest before this segment.
            var prev2 = fi >= 2 ? dense[fi - 2] : null;

            float elapsed = 0f;
            // Each segment lasts dt of scaled time, about 0.083 seconds at 12 Hz, spread over
            // several rendered frames.
            while (elapsed < dt)
            {
                if (finished || !playbackActive) yield break;
                // frac stays below 1 inside the loop. The next segment starts from this target,
                // and the final ApplyStateSnap places every ball exactly.
                float frac = dt > 0f ? Mathf.Clamp01(elapsed / dt) : 1f;
                InterpStep(from, to, prev2, frac, rotLast);
                elapsed += Time.deltaTime;
                yield return null;
            }

            ApplyDeactivations(to);
        }

        ApplyStateSnap(dense[dense.Count - 1], rotLast);
    }

    /// <summary>テーブル上の球をフレーム間で補間する。静止からの動き出しは加速カーブにする。</summary>
    private void InterpStep(Dictionary<int, BallSample> from, Dictionary<int, BallSample> to,
                            Dictionary<int, BallSample> prev2, float frac, Dictionary<int, Vector3> rotLast)
    {
        foreach (var kv in to)
        {
            var cur = kv.Value;
            // Only balls on the table in both frames are interpolated.
            if (!cur.onTable || !from.TryGetValue(kv.Key, out var prev) || !prev.onTable) continue;

            float f = frac;
            // A ball at rest between the two previous frames eases in with a cubic curve: frac 0.5
            // gives 0.125, so it starts slowly and speeds up.
            if (prev2 != null && prev2.TryGetValue(kv.Key, out var before)
                && (before.pos - prev.pos).sqrMagnitude < 1e-8f)
                f = frac * frac * frac;

            SetBallLerp(kv.Key, Vector3.Lerp(prev.pos, cur.pos, f), rotLast);
        }
    }

    /// <summary>球を XZ 位置へ動かし、移動量に応じて転がり回転を加える。</summary>
    private void SetBallLerp(int id, Vector3 posXZ, Dictionary<int, Vector3> rotLast)
    {
        Ball ball = id == 0 ? MainBall.m_Current : ballsById.TryGetValue(id, out var found) ? found : null;
        if (ball == null || !ball.gameObject.activeSelf) return;

        var tr = ball.transform;
        tr.position = new Vector3(posXZ.x, tr.position.y, posXZ.z);

        // Rolling axis = up × travel direction; angle = dist / radius × 2, in degrees. For
        // example, 0.1 of travel with a 0.28 radius gives ≈ 0.357 rad × 2 ≈ 41°.
        if (rotLast.TryGetValue(id, out var last))
        {
            var delta = new Vector3(posXZ.x - last.x, 0f, posXZ.z - last.z);
            float dist = delta.magnitude;
            if (dist > 1e-5f && _ballRadius > 0.0001f)
            {
                var axis = Vector3.Cross(Vector3.up, delta / dist);
                tr.rotation = Quaternion.AngleAxis(dist / _ballRadius * RotationSpeedMul * Mathf.Rad2Deg, axis) * tr.rotation;
            }
        }
        // Always stored, so a ball's first interpolated step only seeds the position and adds no
        // rotation.
        rotLast[id] = new Vector3(posXZ.x, 0f, posXZ.z);
    }

    private void ApplyStateSnap(Dictionary<int, BallSample> frame, Dictionary<int, Vector3> rotLast)
    {
        foreach (var kv in frame)
        {
            var s = kv.Value;
            // default(Quaternion) keeps each ball's rotation. Only position and visibility are
            // snapped.
            SnapBall(kv.Key, s.pos.x, s.pos.z, !s.onTable, default(Quaternion));
            rotLast[kv.Key] = new Vector3(s.pos.x, 0f, s.pos.z);
        }
    }

    /// <summary>前フレームで台上に無かった球が台上に現れたら、その位置へ即座に置く。</summary>
    private void ApplyReactivations(Dictionary<int, BallSample> from, Dictionary<int, BallSample> to, Dictionary<int, Vector3> rotLast)
    {
        foreach (var kv in to)
        {
            var cur = kv.Value;
            if (!cur.onTable) continue;
            if (!from.TryGetValue(kv.Key, out var prev) || !prev.onTable)
            {
                SnapBall(kv.Key, cur.pos.x, cur.pos.z, false, default(Quaternion));
                rotLast[kv.Key] = new Vector3(cur.pos.x, 0f, cur.pos.z);
            }
        }
    }

    private void ApplyDeactivations(Dictionary<int, BallSample> to)
    {
        foreach (var kv in to)
        {
            if (!kv.Value.onTable)
                SnapBall(kv.Key, kv.Value.pos.x, kv.Value.pos.z, true, default(Quaternion));
        }
    }

    /// <summary>
    /// Uses half the vertical collider bounds of the cue ball, or else the first mapped ball, at
    /// least 0.01. Returns 0.28 when no ball or collider is found.
    /// </summary>
    private float MeasureBallRadius()
    {
        Ball ball = MainBall.m_Current;
        if (ball == null)
        {
            foreach (var kv in ballsById)
            {
                if (kv.Value != null)
                {
                    ball = kv.Value;
                    break;
                }
            }
        }

        if (ball != null)
        {
            var col = ball.GetComponent<Collider>();
            if (col != null)
                return Mathf.Max(0.01f, col.bounds.extents.y);
        }
        return 0.28f;
    }

    /// <summary>再生モードに入る: 全球を kinematic にしてローカル物理を止める。</summary>
    private void BeginPlayback()
    {
        // Repeated calls do nothing, so the radius and the lists are reset only when playback
        // actually starts.
        if (playbackActive) return;

        playbackActive = true;
        _ballRadius = MeasureBallRadius();
        playbackTargets.Clear();
        playbackRotations.Clear();
        playbackOnTable.Clear();
        playbackBodies.Clear();
        gc.RemotePlaybackHold = true;

        foreach (var kv in ballsById)
            MakeKinematic(kv.Value);
        if (MainBall.m_Current != null)
            MakeKinematic(MainBall.m_Current);
    }

    private void MakeKinematic(Ball ball)
    {
        if (ball == null || ball.m_Body == null) return;

        var body = ball.m_Body;
        // Velocities are cleared while the body is still dynamic, then it is switched. A body that
        // is already kinematic is still recorded, so EndPlayback will make it dynamic.
        if (!body.isKinematic)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            body.isKinematic = true;
        }
        // Each body is recorded once, even if StepPlayback makes the same ball kinematic again.
        if (!playbackBodies.Contains(body))
            playbackBodies.Add(body);
    }

    /// <summary>再生モードを終える: 再生コルーチンを止め、kinematic を解除する。</summary>
    private void EndPlayback()
    {
        if (clipCo != null)
        {
            StopCoroutine(clipCo);
            clipCo = null;
        }

        // Even outside playback the hold flag is cleared, so the controller is never left held.
        if (!playbackActive)
        {
            if (gc != null) gc.RemotePlaybackHold = false;
            return;
        }

        playbackActive = false;
        for (int i = 0; i < playbackBodies.Count; i++)
        {
            var body = playbackBodies[i];
            if (body == null) continue;
            // Every recorded body is made dynamic again, starting at rest.
            body.isKinematic = false;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
        playbackBodies.Clear();
        playbackTargets.Clear();
        playbackRotations.Clear();
        playbackOnTable.Clear();

        if (gc != null) gc.RemotePlaybackHold = false;
    }

    /// <summary>再生目標へ球を滑らかに寄せる。</summary>
    private void StepPlayback()
    {
        // Same smoothing factor as the remote aim in Update.
        float k = 1f - Mathf.Exp(-12.5f * Time.deltaTime);

        foreach (var kv in playbackTargets)
        {
            Ball ball = kv.Key == 0 ? MainBall.m_Current : ballsById.TryGetValue(kv.Key, out var found) ? found : null;
            if (ball == null) continue;

            // Balls marked off the table are hidden, except the cue ball, which is skipped but
            // stays visible.
            if (playbackOnTable.TryGetValue(kv.Key, out var onTable) && !onTable)
            {
                if (kv.Key != 0 && ball.gameObject.activeSelf)
                {
                    ball.gameObject.SetActive(false);
                    gc.m_Balls.Remove(ball);
                }
                continue;
            }

            // A ball reappearing mid-playback is made kinematic and placed at its target, so it
            // does not glide from where it was hidden.
            if (!ball.gameObject.activeSelf)
            {
                ball.gameObject.SetActive(true);
                if (kv.Key != 0 && !(ball is MainBall) && !gc.m_Balls.Contains(ball))
                    gc.m_Balls.Add(ball);
                MakeKinematic(ball);
                ball.transform.position = new Vector3(kv.Value.x, ball.transform.position.y, kv.Value.z);
            }

            var tr = ball.transform;
            var target = new Vector3(kv.Value.x, tr.position.y, kv.Value.z);
            tr.position = Vector3.Lerp(tr.position, target, k);

            if (playbackRotations.TryGetValue(kv.Key, out var rot))
                tr.rotation = Quaternion.Slerp(tr.rotation, rot, k);
        }
    }

    // ── 決着・相手退室 ──

    private void HandleGameOver()
    {
        if (finished || gc == null) return;

        int my = session.MySeat;
        // A game-over with the opponent's seat empty is treated as the opponent leaving. Play
        // continues against the NPC instead of ending.
        if (session.SeatVacant(1 - my))
        {
            NpcSwapContinue();
            return;
        }

        finished = true;
        // The winner comes from the server. The label is that seat's name, or a localized
        // "you"/"opponent" when it is empty.
        bool won = session.WinnerSeat == my;
        string label = session.LabelOf(won ? my : 1 - my);
        if (string.IsNullOrEmpty(label))
            label = won ? L10n.T("you") : L10n.T("opponent");
        gc.FinishPvp(won, label);
    }

    /// <summary>相手が退室した。NPC に交代して続行する。</summary>
    private void NpcSwapContinue()
    {
        Debug.Log("[PvpMatchDriver] 相手が退室 → NPC に交代して続行");
        InGameUI.Current?.ShowBannerFor(L10n.T("opponent_left"), 2.5f);

        var s = session;
        session = null;                 // 二重 Dispose ガード
        s?.Dispose();

        if (gc != null)
        {
            if (gc.PvpDriver == this) gc.PvpDriver = null;
            gc.SwitchToLocalNpc();
        }
        Destroy(this);
    }

    // ── ローカルショットの送出（MainBall.OnLocalShot 経由） ──

    private void HandleLocalShot(Vector3 dir, float power)
    {
        if (finished || session == null || !session.Joined) return;
        // Shots are sent and precomputed only when the server phase is "turn" and the current seat
        // is this client's.
        if (session.Phase != "turn" || session.CurrentSeat != session.MySeat) return;

        localWasShooter = true;
        bool isBreak = !firstShotDone;
        firstShotDone = true;
        // Power is clamped to 0.01..25 for both the send and the precompute; for example, 30
        // becomes 25.
        session.SendShoot(dir.x, dir.z, Mathf.Clamp(power, 0.01f, 25f));
        PrecomputeAndSend(dir, Mathf.Clamp(power, 0.01f, 25f), isBreak);
    }

    /// <summary>
    /// ローカルで球の動きが収まった。打者なら結果（早回しの最終フレーム優先）をサーバへ送り、
    /// そうでなければ次の手番へ進むか turnReady を返す。
    /// </summary>
    public void OnLocalMotionResolved()
    {
        if (finished || session == null || !session.Joined || gc == null) return;

        if (localWasShooter)
        {
            var simById = new Dictionary<int, BilliardsPvpSession.BallSnap>(17);
            if (_simFinalFrame != null)
            {
                for (int i = 0; i < _simFinalFrame.Count; i++)
                    simById[_simFinalFrame[i].id] = _simFinalFrame[i];
            }

            var balls = new List<BilliardsPvpSession.BallSnap>(16);
            foreach (var kv in ballsById)
            {
                Ball ball = kv.Value;
                if (ball == null) continue;

                // Each object ball takes its position from the simulated final frame when present.
                // Otherwise it uses the live transform, with pocketed meaning inactive.
                if (simById.TryGetValue(kv.Key, out var sim))
                {
                    balls.Add(new BilliardsPvpSession.BallSnap { id = kv.Key, x = sim.x, z = sim.z, pocketed = sim.pocketed });
                }
                else
                {
                    var pos = ball.transform.position;
                    balls.Add(new BilliardsPvpSession.BallSnap { id = kv.Key, x = pos.x, z = pos.z, pocketed = !ball.gameObject.activeSelf });
                }
            }

            // The cue ball goes last and is never reported as pocketed. A scratch is reported only
            // through the flag.
            if (simById.TryGetValue(0, out var cue))
            {
                balls.Add(new BilliardsPvpSession.BallSnap { id = 0, x = cue.x, z = cue.z, pocketed = false });
            }
            else if (MainBall.m_Current != null)
            {
                var cuePos = MainBall.m_Current.transform.position;
                balls.Add(new BilliardsPvpSession.BallSnap { id = 0, x = cuePos.x, z = cuePos.z, pocketed = false });
            }

            // When a simulated final frame exists, both the pocket list and the scratch flag come
            // from the simulation; otherwise both come from the controller's shot tracking.
            List<int> pocketed = _simFinalFrame == null
                ? new List<int>(gc.m_PocketedThisShot)
                : (_simPocketed ?? new List<int>());
            bool cueScratched = _simFinalFrame != null ? _simCueScratched : gc.m_HoledWhite;
            session.SendShotResult(balls, pocketed, cueScratched);
            return;
        }

        // A non-shooter whose server has already moved to "turn" applies it now. Otherwise it
        // tells the server it is ready.
        if (session.Phase == "turn")
        {
            HandleServerTurn();
            return;
        }
        session.SendTurnReady();
    }

    /// <summary>シーン内の的球を名前の番号で 1..15 に対応付ける。</summary>
    private void BuildBallMap()
    {
        // Ids are parsed from object names. The first ball per id is kept; duplicates, ids outside
        // 1..15 and the cue ball are skipped.
        ballsById.Clear();
        foreach (var ball in FindObjectsByType<Ball>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (ball is MainBall) continue;
            int id = GameControl.ParseBallId(ball.gameObject.name);
            if (id >= 1 && id <= 15 && !ballsById.ContainsKey(id))
                ballsById.Add(id, ball);
        }
        if (ballsById.Count != 15)
            Debug.LogWarning(string.Format("[PvpMatchDriver] ball id map = {0}/15。命名 'Ball N' を確認してください。", ballsById.Count));
    }

    private List<int> _simPocketed;         // 早回し結果の落球 ID
    private bool _simCueScratched;
    private List<BilliardsPvpSession.BallSnap> _simFinalFrame;   // 早回しの最終フレーム
    /// <summary>
    /// Null when no clip is being assembled. The last chunk hands the buffer off and clears this
    /// field.
    /// </summary>
    private List<BilliardsPvpSession.MotionMsg> rxFrames;        // 受信中クリップのチャンク連結バッファ
    private float rxHz;

    /// <summary>
    /// Value type, so samples copied between densified frames stay independent.
    /// </summary>
    private struct BallSample
    {
        public Vector3 pos;
        public bool onTable;
    }
}
}
