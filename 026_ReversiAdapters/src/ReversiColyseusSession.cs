/*
 * Connects a Colyseus room to the local presentation by joining, or reconnecting after an
 * unexpected leave. Each state change is diffed against the previous phase, round, move index and
 * timer deadline, and the differences become FSM phase requests, board presenter calls and
 * event-bus messages. Acknowledgements go the other way: WireAckSubscriptions turns local end
 * events into setupReady, showdownReady, intermissionReady and turnReady messages. A move echo and
 * the next turn's arming are serialized through echoInFlight, so input and the timer wait until
 * NotifyChainComplete reports that the previous move has finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Colyseus;
using Colyseus.Schema;
using Reversi.Adapters.Fsm;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Adapters
{
    // ====================================================================
    // Colyseus クライアント (Unity main スレッド)
    //
    // - state 変化 (isFirst=true で初回状態) を diff して ReversiPresentationFsm.RequestPhase
    //   / FSM イベントへ翻訳。ゲーム用語は Domain/FSM にのみ出す
    // - ack は FSM の正直な終了イベントを購読して送る
    //   (ColorAnnounceEnd->setupReady / WinnerBadgeEnd->showdownReady /
    //    ContinueChoiceEnd->intermissionReady / TurnEnd->turnReady)
    // ====================================================================
    public sealed class ReversiColyseusSession : IGameSessionView
    {
        /// <summary>
        /// These start values make the first state count as a change of round and of phase:
        /// roundIndex is never -1, and phase differs unless the server sends an empty string.
        /// </summary>
        string prevPhase = "";
        int prevMoveIndex = -1;
        int prevRound = -1;
        // 直前の timerDeadline (「同じ deadline で turnArmed が再発火」対策)
        ulong prevDeadline = 0;
        // resumed 1 回限り: 再接続後の最初の state をスナップショットとして同期する
        bool pendingResume = false;
        // サーバー着手 echo の演出中フラグ。true の間は turnArmed (入力解禁 +
        // turn cue) を保留し、演出完了 (OnEchoChainComplete) で解決する。
        bool echoInFlight = false;
        // echo 演出中に届いた deadline。完了時点でも state が playing
        // なら turnArmed を再発火
        ulong pendingArmDeadline = 0;
        // resume → FSM 伝播直列化: SyncToSnapshot 中の反射で
        // ack が送られないよう遮断
        bool resyncing = false;

        // ---- 自動再接続 (3 回 / 5 秒間隔) ----
        const int ReconnectMaxAttempts = 3;
        /// <summary>
        /// The delay is only awaited between attempts, so a full failure waits twice, about 10
        /// seconds, plus the time the three attempts take.
        /// </summary>
        const int ReconnectDelayMs = 5000;
        bool reconnecting = false;

        // ---- NavigationPanel 向け直近 round 結果 / 累計 ----
        int gamesPlayed = 0;
        /// <summary>
        /// These values are copied by OnShowdownEntered, so they still hold the finished round
        /// after the room state moves on to the next round.
        /// </summary>
        int lastWinningColor = 0;
        int lastWinReason = 0;
        int lastMyColor = 0;
        int lastBlackCount = 0;
        int lastWhiteCount = 0;
        int lastGamesWon = 0;
        int lastChips = 0;   // 直近 round 終了時点の自セッションのチップ残高

        // NPC 入替演出の待機: intermission 到達前に OpponentSwapBegin が来たら
        // intermission 入室時に解決する
        bool swapDisplayPending = false;

        readonly ReversiEventBus bus;
        readonly ReversiPresentationFsm fsm;
        readonly IServerBoardPresenter board;

        readonly string endpoint;
        readonly string playerName;
        readonly string mode;
        readonly string roomCode;

        ColyseusClient client;
        ColyseusRoom<ReversiStateSchema> room;
        string mySessionId = "";
        readonly List<IDisposable> subs = new List<IDisposable>(8);
        bool disposed;

        public ReversiColyseusSession(
            ReversiEventBus bus,
            ReversiPresentationFsm fsm,
            IServerBoardPresenter board,
            string endpoint, string playerName, string mode, string roomCode)
        {
            this.bus = bus;
            this.fsm = fsm;
            this.board = board;
            this.endpoint = endpoint;
            this.playerName = playerName;
            // Any mode other than pvp is sent to the server as solo.
            this.mode = mode == "pvp" ? "pvp" : "solo"; // それ以外は安全側に solo
            this.roomCode = roomCode ?? "";
        }

        // ---- 直近 round 結果 / 累計 ----
        public bool HasCompletedGame => gamesPlayed > 0;
        public int GamesPlayedCount => gamesPlayed;
        public int LastWinningColor => lastWinningColor;
        public int LastWinReason => lastWinReason;
        public int LastMyColor => lastMyColor;
        public int LastBlackCount => lastBlackCount;
        public int LastWhiteCount => lastWhiteCount;
        public int LastGamesWon => lastGamesWon;
        public int LastChips => lastChips;

        /// <summary>
        /// MyColor scans the players map on each read. It returns 0 when there is no room or state,
        /// or when this session is not in the map.
        /// </summary>
        public int MyColor => MyColorInt();
        public int WinningColor => room?.State?.winningColor ?? 0;
        public int WinReason => room?.State?.winReason ?? 0;
        public string PhaseName => room?.State?.phase ?? "";

        /// <summary>
        /// The method is async void, so callers cannot await it. Every failure is handled in the
        /// catch below instead of reaching the caller.
        /// </summary>
        public async void Start()
        {
            try
            {
                Debug.Log($"[ReversiSession] connecting {endpoint} mode={mode} code={roomCode}");
                client = new ColyseusClient(endpoint);
                var opts = new Dictionary<string, object>
                {
                    { "name", playerName },
                    { "mode", mode },
                    { "code", roomCode },
                };
                var joined = await client.JoinOrCreate<ReversiStateSchema>("reversi", opts);
                // If Dispose ran during the await, the new room is left at once instead of being
                // adopted.
                if (disposed) { try { joined.Leave(true); } catch { } return; }
                AdoptRoom(joined);
                Debug.Log($"[ReversiSession] joined room id={room.RoomId} session={mySessionId}");

                // Ack subscriptions are added only after a successful join, so a failed Start
                // never sends acks.
                WireAckSubscriptions();
            }
            catch (Exception e)
            {
                Debug.LogError($"[ReversiSession] Start failed: {e.Message}");
                // 開始時接続断は中断扱い (再接続対象外)
                if (disposed) return;
                // A failed initial connect publishes the same begin, failed and end sequence as an
                // exhausted reconnect, so the UI shows one failure path, and then the phase
                // closes.
                bus.Publish(new ReconnectBegin());
                bus.Publish(new ReconnectFailed());
                bus.Publish(new ReconnectEnd());
                fsm.RequestPhase(ReversiPhase.Closed);
            }
        }

        /// <summary>
        /// AdoptRoom serves both the first join and every reconnect. It attaches all handlers to
        /// the room object it is given and takes that room's session id.
        /// </summary>
        void AdoptRoom(ColyseusRoom<ReversiStateSchema> newRoom)
        {
            room = newRoom;
            mySessionId = room.SessionId;

            room.OnStateChange += OnStateChange;
            room.OnLeave += OnRoomLeave;
            room.OnError += (code, msg) =>
                Debug.LogError($"[ReversiSession] room error {code}: {msg}");

            room.OnMessage<ChipsAwardedMsg>("chipsAwarded", OnChipsAwarded);

            // ---- NPC 入替 ----
            // 新メンバー入室だけの通知で、演出本体は
            // OpponentSwapBegin → HandleOpponentSwapBegin で行う。
            room.OnMessage<NameMsg>("opponentJoined", m =>
            {
                Debug.Log($"[ReversiSession] 交代待ち入室: {m.name}");
                bus.Publish(new OpponentJoined(m.name));
            });
            // 交代完了通知 (ログのみ・演出には使わない)
            room.OnMessage<NameMsg>("opponentSwap", m =>
                Debug.Log($"[ReversiSession] NPC → {m.name} 入替"));

            // ---- QC ----
            room.OnMessage<FenmeLia.Shared.Views.QuickChatRelay.Msg>(
                "qc", m => FenmeLia.Shared.Views.QuickChatRelay.OnRemote(m.sid, m.key));
            // Outgoing quick-chat keys go through SendSafe, so they go to whatever room is adopted
            // at send time.
            FenmeLia.Shared.Views.QuickChatRelay.Attach(
                key => SendSafe("qc", key), null);
        }

        void OnStateChange(ReversiStateSchema state, bool isFirst)
        {
            // The full snapshot path is taken after a reconnect, or when the first state is
            // already past waiting because the game was joined mid-play. For example, a first
            // state with phase playing goes to ResumeFromSnapshot and skips the diffing below.
            if (pendingResume || (isFirst && state.phase != "" && state.phase != "waiting"))
            {
                pendingResume = false;
                ResumeFromSnapshot(state);
                return;
            }

            // A new round resets the move baseline, the deadline and the echo state. Without this,
            // the round's new moveIndex would be diffed as moves of the old round.
            if (state.roundIndex != prevRound)
            {
                prevRound = state.roundIndex;
                prevMoveIndex = state.moveIndex;
                prevDeadline = 0;
                echoInFlight = false;
                pendingArmDeadline = 0;
            }

            if (state.phase != prevPhase)
            {
                prevPhase = state.phase;
                // Showdown results are captured before the phase request, so they are already
                // stored when the FSM reacts to the phase.
                if (state.phase == "showdown")
                    OnShowdownEntered(state);
                fsm.RequestPhase(MapPhase(state.phase));
                // A deferred swap display is resolved only if this phase change enters
                // intermission. A change to any other phase drops it.
                if (swapDisplayPending)
                {
                    if (state.phase == "intermission")
                        ResolveSwapDisplay();
                    else
                        swapDisplayPending = false;
                }
                // Leaving playing clears the echo state, so no turn arming stays parked across
                // phases.
                if (state.phase != "playing")
                {
                    echoInFlight = false;
                    pendingArmDeadline = 0;
                }
            }

            if (isFirst && state.phase == "waiting")
                bus.Publish(new MatchingDisplayBegin());

            // Moves are diffed only after the first state and only while playing. In any other
            // case the baseline just follows the server.
            if (!isFirst && state.moveIndex != prevMoveIndex && state.phase == "playing")
            {
                // Example: prevMoveIndex 4 and moveIndex 7 give delta 3, so the board takes a
                // snapshot and turnReady is sent at once. With delta 1, a lastMoveCell of 0 or
                // more plays one move, and -1 plays a pass.
                int delta = state.moveIndex - prevMoveIndex;
                prevMoveIndex = state.moveIndex;
                // echoInFlight is set for every diffed move. It stays set until
                // NotifyChainComplete calls OnEchoChainComplete, either right here on resync or
                // later from the TurnEnd subscription.
                echoInFlight = true;
                if (delta > 1)
                {
                    Debug.LogWarning($"[ReversiSession] {delta} 手スキップ検出 → 盤スナップショット同期");
                    board.SyncBoardSnapshot(SnapshotBoard(state));
                    NotifyChainComplete();
                }
                else if (state.lastMoveCell >= 0)
                {
                    // The flip list comes from the server's CSV. If the presenter rejects the move
                    // against its own board, the snapshot replaces the board and the chain counts
                    // as complete at once.
                    if (!board.ApplyServerMove(state.lastMoveCell, state.lastMoveColor, ParseCellInts(state.lastFlipsCsv)))
                    {
                        Debug.LogWarning("[ReversiSession] 着手 echo がローカル盤と不整合 → 盤スナップショット同期");
                        board.SyncBoardSnapshot(SnapshotBoard(state));
                        NotifyChainComplete();
                    }
                }
                else
                {
                    // When my color is still unknown (0), IsMyColor returns false, so every pass
                    // is shown as the opponent's.
                    bool isOpponent = !IsMyColor(state.lastMoveColor);
                    board.PlayServerPass(state.lastMoveColor, isOpponent);
                }
            }
            else
            {
                // The baseline also moves outside playing, so moves that happen there are never
                // replayed later.
                prevMoveIndex = state.moveIndex;
            }

            // The deadline is rebuilt from two 32-bit halves. Example: high 1 and low 5 give
            // 4294967301.
            var deadline = ((ulong)state.timerDeadlineMsHigh << 32) | state.timerDeadlineMsLow;
            // Only a changed deadline re-arms the turn, so a repeated state with the same deadline
            // does not fire turnArmed a second time.
            if (deadline != prevDeadline)
            {
                prevDeadline = deadline;
                if (deadline > 0 && state.phase == "playing")
                {
                    if (echoInFlight)
                    {
                        // The deadline is parked for OnEchoChainComplete. The return only skips
                        // arming, because this is the handler's last step.
                        pendingArmDeadline = deadline;
                        return;
                    }
                    ArmTurnVisual(state, deadline);
                }
            }
        }

        /// <summary>
        /// Arming re-reads the live room state rather than a stored state, so the turn color and
        /// legal moves are current. It does nothing if the phase has left playing in the meantime.
        /// </summary>
        internal void OnEchoChainComplete()
        {
            echoInFlight = false;
            if (pendingArmDeadline == 0) return;
            pendingArmDeadline = 0;
            var s = room?.State;
            if (s == null || s.phase != "playing") return;
            var deadline = ((ulong)s.timerDeadlineMsHigh << 32) | s.timerDeadlineMsLow;
            if (deadline > 0) ArmTurnVisual(s, deadline);
        }

        void ArmTurnVisual(ReversiStateSchema state, ulong deadlineMs)
        {
            int turnColor = state.currentTurnColor;
            var color = (DiscColor)(byte)turnColor;
            var isMine = IsMyColor(turnColor);
            var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Seconds left are clamped to 0.5–60. A deadline 12 s ahead gives 12, a deadline
            // already past gives 0.5, and one 90 s ahead gives 60. Time.time + secs turns this
            // into the local game clock.
            var secs = Mathf.Clamp(((long)deadlineMs - nowMs) / 1000f, 0.5f, 60f);

            // Intro begin and end are published back to back, so the turn intro ends as soon as it
            // begins.
            bus.Publish(new TurnBegin(color, opponent: !isMine));
            bus.Publish(new TurnIntroBegin(color));
            bus.Publish(new TurnIntroEnd(color));
            bus.Publish(new TurnTimerArmed(color, secs, Time.time + secs));
            // Input is armed only on my own turn, and only with legal cells that parse.
            if (isMine)
                board.ArmInput(turnColor, ParseCellInts(state.legalMovesCsv));
        }

        /// <summary>
        /// Parses a comma-separated list of cells. Null or empty input gives an empty list, and
        /// parts that are not numbers or fail BoardIndex.IsValidCell are skipped. Example:
        /// "19,abc,26" gives [19, 26] when both cells are valid.
        /// </summary>
        static List<int> ParseCellInts(string csv)
        {
            var cells = new List<int>();
            if (string.IsNullOrEmpty(csv)) return cells;
            foreach (var part in csv.Split(','))
            {
                if (int.TryParse(part, out var cell) && BoardIndex.IsValidCell(cell))
                    cells.Add(cell);
            }
            return cells;
        }

        static ReversiPhase MapPhase(string phase)
        {
            switch (phase)
            {
                case "setup": return ReversiPhase.Setup;
                case "playing": return ReversiPhase.Playing;
                case "showdown": return ReversiPhase.Showdown;
                case "intermission": return ReversiPhase.Intermission;
                case "closed": return ReversiPhase.Closed;
                // Any unknown string, as well as waiting itself, maps to Waiting.
                default: return ReversiPhase.Waiting;
            }
        }

        int MyColorInt()
        {
            int my = 0;
            room?.State?.players?.ForEach((key, p) =>
            {
                if (key == mySessionId) my = p.color;
            });
            return my;
        }

        bool IsMyColor(int serverColor)
        {
            int my = MyColorInt();
            // 0 means the color is unknown, so it never counts as mine, even when serverColor is
            // also 0.
            return my == serverColor && my != 0;
        }

        static byte[] SnapshotBoard(ReversiStateSchema state)
        {
            // The array is always CellCount long. Extra server cells are ignored, and cells the
            // server lacks stay 0.
            var cells = new byte[BoardIndex.CellCount];
            for (int i = 0; i < BoardIndex.CellCount && i < state.board.Count; i++)
                cells[i] = state.board[i];
            return cells;
        }

        void OnRoomLeave(int code)
        {
            Debug.Log($"[ReversiSession] left (code={code})");
            if (disposed || reconnecting) return;
            // Close code 1000 is the WebSocket normal closure, so it is treated as a deliberate
            // leave and no reconnect is tried.
            if (code == 1000) return;
            // The returned Task is not awaited. Attempt errors are caught inside the loop.
            ReconnectLoop();
        }

        async Task ReconnectLoop()
        {
            reconnecting = true;
            bus.Publish(new ReconnectBegin());
            // The token comes from the room that was lost. A null token skips the loop and goes
            // straight to failure.
            var token = room?.ReconnectionToken;
            for (int attempt = 1; attempt <= ReconnectMaxAttempts && token != null; attempt++)
            {
                try
                {
                    Debug.Log($"[ReversiSession] reconnect attempt {attempt}/{ReconnectMaxAttempts} room={token.RoomId}");
                    var newRoom = await client.Reconnect<ReversiStateSchema>(token, null);
                    if (disposed) { try { newRoom.Leave(true); } catch { } return; }
                    // pendingResume is set before AdoptRoom, so the next state change on the new
                    // room, whatever its isFirst value, goes to ResumeFromSnapshot.
                    pendingResume = true;
                    AdoptRoom(newRoom);
                    reconnecting = false;
                    Debug.Log($"[ReversiSession] reconnected: session={mySessionId}");
                    bus.Publish(new ReconnectSucceeded());
                    bus.Publish(new ReconnectEnd());
                    return;
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[ReversiSession] reconnect failed ({attempt}/{ReconnectMaxAttempts}): {e.Message}");
                    // No delay follows the last attempt.
                    if (attempt < ReconnectMaxAttempts)
                        await Task.Delay(ReconnectDelayMs);
                }
            }
            reconnecting = false;
            if (disposed) return;
            bus.Publish(new ReconnectFailed());
            bus.Publish(new ReconnectEnd());
            Debug.LogError("[ReversiSession] 再接続を断念 (途中離脱扱い、server 側は相手の不戦勝処理済)");
            fsm.RequestPhase(ReversiPhase.Closed);
        }

        void ResumeFromSnapshot(ReversiStateSchema state)
        {
            // Every diff baseline is taken from the snapshot, so later state changes diff from
            // here and nothing is replayed.
            prevRound = state.roundIndex;
            prevMoveIndex = state.moveIndex;
            prevPhase = state.phase;
            var deadline = ((ulong)state.timerDeadlineMsHigh << 32) | state.timerDeadlineMsLow;
            prevDeadline = deadline;
            echoInFlight = false;
            pendingArmDeadline = 0;
            Debug.Log($"[ReversiSession] resumed 同期: phase={state.phase} round={state.roundIndex} move={state.moveIndex}");
            if (state.phase == "showdown")
                OnShowdownEntered(state);
            board.SyncBoardSnapshot(SnapshotBoard(state));
            // resyncing mutes the ack subscribers while the FSM replays its phases. The finally
            // clears the flag even if SyncToSnapshot throws.
            resyncing = true;
            try
            {
                fsm.SyncToSnapshot(MapPhase(state.phase));
            }
            finally
            {
                resyncing = false;
            }
            // The turn is armed after the FSM sync, so the turn events land in the phase just
            // restored.
            if (state.phase == "playing" && deadline > 0)
                ArmTurnVisual(state, deadline);
        }

        void OnShowdownEntered(ReversiStateSchema state)
        {
            // The counter goes up on every call: on a phase change into showdown and on a resume
            // snapshot whose phase is showdown.
            gamesPlayed++;
            lastWinningColor = state.winningColor;
            lastWinReason = state.winReason;
            lastMyColor = MyColorInt();
            lastBlackCount = state.blackCount;
            lastWhiteCount = state.whiteCount;
            // If this session is not in the map, lastGamesWon and lastChips keep their earlier
            // values.
            var me = state.players != null && state.players.ContainsKey(mySessionId) ? state.players[mySessionId] : null;
            if (me != null)
            {
                lastGamesWon = me.gamesWon;
                lastChips = me.chips;
            }
        }

        // ack はローカルの FSM 終了 (正直に) を見て送る
        void WireAckSubscriptions()
        {
            // The round index is sent with setupReady, or 0 when there is no state.
            subs.Add(bus.Subscribe<ColorAnnounceEnd>(_ =>
            {
                if (resyncing) return;
                SendSafe("setupReady", new Dictionary<string, object>
                {
                    { "roundIndex", (int)(room?.State?.roundIndex ?? 0) },
                });
            }));
            subs.Add(bus.Subscribe<WinnerBadgeEnd>(_ =>
            {
                if (resyncing) return;
                SendSafe("showdownReady", new Dictionary<string, object>());
            }));
            // ContinueChoiceEnd is also published by IntermissionOuter.ForceComplete, so the phase
            // check decides whether the server hears about it.
            subs.Add(bus.Subscribe<ContinueChoiceEnd>(_ =>
            {
                if (resyncing) return;
                // phase==intermission のときだけ送る (stale 抑止)
                if (room?.State?.phase == "intermission")
                    SendSafe("intermissionReady", new Dictionary<string, object>());
            }));

            // ---- NPC 入替 (FSM の OpponentSwapBegin を受ける) ----
            subs.Add(bus.Subscribe<OpponentSwapBegin>(_ => HandleOpponentSwapBegin()));

            // ---- 着手チェーン完了 → server ready (moveIndex 同期) ----
            subs.Add(bus.Subscribe<TurnEnd>(_ =>
            {
                // Each local TurnEnd while playing sends turnReady and releases any parked turn
                // arming.
                if (resyncing) return;
                // server が着手で turn を回すのは phase==playing の間だけ。
                // showdown 後にローカル TurnEnd が来ても turnReady を送らない
                if (room?.State?.phase == "playing")
                    NotifyChainComplete();
            }));
        }

        public void SendPlaceCell(int cell)
        {
            SendSafe("action", new Dictionary<string, object>
            {
                { "action", "place" },
                { "cell", cell },
            });
        }

        public void SendExitAction()
        {
            SendSafe("action", new Dictionary<string, object>
            {
                { "action", "exit" },
            });
        }

        /// <summary>
        /// turnReady carries the current round and move indices. The echo flag is cleared even when
        /// there is no state to send.
        /// </summary>
        public void NotifyChainComplete()
        {
            var s = room?.State;
            if (s != null)
            {
                SendSafe("turnReady", new Dictionary<string, object>
                {
                    { "roundIndex", (int)s.roundIndex },
                    { "moveIndex", (int)s.moveIndex },
                });
            }
            OnEchoChainComplete();
        }

        public void DebugRequestDisconnect()
        {
            SendSafe("action", new Dictionary<string, object>
            {
                { "action", "debugDisconnect" },
            });
        }

        /// <summary>
        /// A swap begin that arrives before intermission is deferred. The phase diff in
        /// OnStateChange resolves it when intermission is reached.
        /// </summary>
        void HandleOpponentSwapBegin()
        {
            if (room?.State?.phase == "intermission")
            {
                ResolveSwapDisplay();
                return;
            }
            swapDisplayPending = true;
        }

        void ResolveSwapDisplay()
        {
            swapDisplayPending = false;
            // With no name, the end event is published at once, so the intermission's swap step
            // still moves on to the continue choice.
            var name = PendingSwapOpponentName();
            if (name == null)
            {
                bus.Publish(new OpponentSwapEnd());
                return;
            }
            Debug.Log($"[ReversiSession] OpponentSwap 演出: NPC → {name}");
            board.PlayOpponentSwap(name, () =>
            {
                // The end event is published only if the room is still in intermission when the
                // animation finishes.
                if (room?.State?.phase == "intermission")
                    bus.Publish(new OpponentSwapEnd());
            });
        }

        /// <summary>
        /// A spectator's name is returned only while an NPC still holds a seat. If there are
        /// several named spectators, the last one visited wins.
        /// </summary>
        string PendingSwapOpponentName()
        {
            var s = room?.State;
            if (s == null || s.phase != "intermission") return null;
            bool npcSeated = false;
            string spectatorName = null;
            s.players.ForEach((_, p) =>
            {
                if (p.isNpc && !p.isSpectating) npcSeated = true;
                if (p.isSpectating && !string.IsNullOrEmpty(p.name)) spectatorName = p.name;
            });
            if (!npcSeated) return null;
            return spectatorName;
        }

        /// <summary>
        /// Sending does nothing when there is no room. Errors are logged and not rethrown.
        /// </summary>
        void SendSafe(string type, object payload)
        {
            try
            {
                room?.Send(type, payload);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ReversiSession] send {type} failed: {e.Message}");
            }
        }

        void OnChipsAwarded(ChipsAwardedMsg msg)
        {
            Debug.Log($"[ReversiSession] 勝利報酬 +{msg.amount} chips → {msg.sessionId}{(msg.sessionId == mySessionId ? " (YOU)" : "")}");
        }

        /// <summary>
        /// disposed is set first, so a Start or ReconnectLoop still awaiting leaves the room it
        /// gets instead of adopting it.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            FenmeLia.Shared.Views.QuickChatRelay.Detach();
            for (int i = 0; i < subs.Count; i++)
                subs[i]?.Dispose();
            subs.Clear();
            try { room?.Leave(true); } catch { }
            room = null;
            client = null;
        }

        /// <summary>
        /// Payload types for room messages, filled by the client's message deserializer.
        /// </summary>
        [Serializable]
        class ChipsAwardedMsg
        {
            public string sessionId;
            public int amount;
        }

        [Serializable]
        class NameMsg
        {
            public string name;
        }
    }
}
