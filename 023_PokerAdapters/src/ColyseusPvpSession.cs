/*
 * Mirrors a Colyseus poker room's server state into read-only properties and events for a Unity
 * client, and sends local actions back as room messages. Start joins or creates the "poker" room,
 * and AttachRoomHandlers wires the state, leave, error and message callbacks plus the EventBus
 * ready-signals. Every state change runs OnStateChange, which copies the table fields and then, in
 * a fixed order, handles phase transitions, bust-outs, actor turn edges, the self and
 * remote-player mirrors, FSM notifications and synthetic stay events. Edge detection depends on
 * previous-value snapshots kept between ticks (prevPhase, lastCurrentActor and per-session
 * dictionaries), and several steps read the copies OnStateChange takes at entry. finishedFired
 * keeps OnSessionFinished to at most one call across the start-failure, leave, reconnect-failure,
 * closed-phase, exit and abandon paths. An unexpected leave starts a retry loop that swaps in the
 * reclaimed room and reattaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenmeLia.Shared.Views;
using Colyseus;
using UnityEngine;
using Poker.Adapters.Fsm;
using Poker.Adapters.Schema;
using Poker.Logic;

namespace Poker.Adapters {
    /// <summary>
    /// Unity <—> Colyseus PvP action or exit bridge.
    /// Manages a PokerState mirror and implements IGameSession. Read-only properties reflect server state.
    /// </summary>
    public sealed class ColyseusPvpSession : IGameSession {
        // ============================================================
        // Unity side 1:1 mirror state (always matches server)
        // ============================================================
        public PokerEventBus EventBus { get; } = new PokerEventBus();

        // Edge detection snapshots
        string pendingNewActorDecisionId = "";
        /// <summary>
        /// Decision id and type of the seat that has just become currentActor. DetectActorEdge
        /// writes them and DispatchFsmNotifications reads them later in the same tick for
        /// OnRawActorChange. Both are empty when no seat is acting.
        /// </summary>
        string pendingNewActorDecisionType = "";
        /// <summary>
        /// Last currentBet reported to the FSM, keyed by session id. A missing key counts as 0.
        /// EarlyDispatchBetDiff and DispatchFsmNotifications share it, so a diff sent early in a
        /// tick compares equal later in that tick and is not sent twice.
        /// </summary>
        readonly Dictionary<string, int> prevPlayerCurrentBet = new Dictionary<string, int>();
        /// <summary>
        /// Last drawDecided per session id. It is emptied whenever the phase is not draw, so each
        /// draw phase starts with every player counted as undecided.
        /// </summary>
        readonly Dictionary<string, bool> prevPlayerDrawDecided = new Dictionary<string, bool>();
        /// <summary>
        /// Last bustedOut flag per session id. The reconnect path empties it, so on the next state
        /// any player whose flag is already true is reported again.
        /// </summary>
        readonly Dictionary<string, bool> prevBustedOut = new Dictionary<string, bool>();
        /// <summary>
        /// Last phase string handled. "" means no phase has been seen yet: HandlePhaseTransition
        /// then skips OnPhaseExit, and OnStateChange may run the first-state snapshot sync.
        /// </summary>
        string prevPhase = "";
        /// <summary>
        /// Seat of the actor seen on the previous tick, where -1 means none. After a reconnect it
        /// is reset to -1, so the current actor gets a turn Begin event with no matching End.
        /// </summary>
        int lastCurrentActor = -1;

        /// <summary>
        /// Rebuilt from the server hand on every state by MirrorSelf. It is never edited locally.
        /// </summary>
        public Hand Player { get; } = new Hand();
        /// <summary>
        /// Holds the initial constant until the first self mirror. It feeds every SessionResult
        /// built locally and the below-5 bust check in OnLeave.
        /// </summary>
        public int Chips { get; private set; } = GameConstants.InitialChips;

        public string HandDescription { get; private set; } = "";
        public string SelfName { get; private set; } = "";
        public int CurrentActor { get; private set; } = -1;
        public string MyDecisionType { get; private set; } = ""; // "bet" | "draw"
        public string MyDecisionId { get; private set; } = "";    // Server authoritative

        /// <summary>
        /// Current turn display name. "YOU" for self, otherwise the player name (NPCs use their name too).
        /// Empty string when there is no current actor.
        /// </summary>
        public string CurrentTurnDisplayName { get; private set; } = "";

        /// <summary>
        /// Rebuilt on each state from the CSV fields. Seats and amounts are parsed separately and
        /// unparsable tokens are dropped, so the two lists line up by index only when both strings
        /// parse fully.
        /// </summary>
        readonly List<int> winnerSeats = new List<int>();
        public string WinningHandDescription { get; private set; } = "";
        readonly List<int> winnerAmounts = new List<int>();
        public IReadOnlyList<int> WinnerSeats => winnerSeats;
        public IReadOnlyList<int> WinnerAmounts => winnerAmounts;
        /// <summary>
        /// CanBet and CanFold use the same test: it is the local bet turn and the local player has
        /// not folded.
        /// </summary>
        public bool CanBet => IsMyTurn && !Folded;
        public bool CanFold => IsMyTurn && !Folded;

        /// <summary>Table current bet minus my bet (amount to call). Returns 0 if already reached.</summary>
        public int ToCallAmount => Math.Max(0, TableCurrentBet - CurrentBet);

        /// <summary>Maximum additional bet amount = Chips - ToCallAmount (never below 0).</summary>
        public int MaxBetIncrement => Math.Max(0, Chips - ToCallAmount);

        /// <summary>
        /// otherViews finds a view by session id, and orderedOthers keeps views in the order they
        /// were first seen. UpdateOthers adds to and removes from both together, so they always
        /// hold the same views.
        /// </summary>
        readonly Dictionary<string, RemotePlayerView> otherViews = new Dictionary<string, RemotePlayerView>();
        readonly List<RemotePlayerView> orderedOthers = new List<RemotePlayerView>();
        public IReadOnlyList<RemotePlayerView> OtherPlayers => orderedOthers;

        // ----------------------------------------------------------------
        // Events — same contract as local session
        // ----------------------------------------------------------------
        public event Action<Card, int, int> PlayerCardDealt;
        public event Action<int> OnRoundStarted;
        public event Action<RoundResult, int> OnRoundResolved;
        public event Action<SessionResult> OnSessionFinished;
        public event Action<string> OnError;

        // Phase transition events, fired after schema sync.
        public event Action<RoundPhase> OnPhaseEnter;
        public event Action<RoundPhase> OnPhaseExit;

        // Per-player hand redraw during the draw phase: seat index, changed slot
        // indices, new cards (same order as the slot indices).
        public event Action<int, int[], Card[]> PlayerHandRedrawn;

        // Fired the first time a player's bustedOut flag becomes true.
        public event Action<int> PlayerBustedOut;
        /// <summary>
        /// True while TryReconnectLoop is running. A second leave during that time returns at the
        /// loop's guard instead of starting a parallel loop.
        /// </summary>
        public bool IsReconnecting { get; private set; }

        // Realtime timestamp of the last user-triggered action (bet/fold/discard/exit).
        float lastUserActionRealtime;
        /// <summary>
        /// Set from Time.realtimeSinceStartup by TouchUserAction, so it is seconds since app start
        /// and is not affected by timeScale.
        /// </summary>
        public float LastUserActionRealtime => lastUserActionRealtime;

        readonly string endpoint;
        readonly string playerName;
        readonly string roomCode;
        /// <summary>
        /// Kept after joining because TryReconnectLoop calls Reconnect on the same client.
        /// </summary>
        Colyseus.ColyseusClient client;
        ColyseusRoom<PokerStateSchema> room;
        string ownSessionId;
        /// <summary>
        /// Set just before each OnSessionFinished call. Every path that finishes the session checks
        /// it first, and OnLeave treats it as a normal leave.
        /// </summary>
        bool finishedFired;
        Poker.Adapters.Fsm.PokerPresentationFsm fsm;
        /// <summary>
        /// The FSM-side pot and table bet last reported. OnStateChange copies them into locals
        /// before anything changes so DispatchFsmNotifications can compare old and new values.
        /// </summary>
        int prevPotForFsm;
        int prevTableCurrentBetForFsm;

        int prevHandCount;
        int lastSeatIndex;

        /// <summary>
        /// Only stores settings. Nothing connects until Start. A null name becomes "" and a null or
        /// empty room code becomes "AUTO", which Start sends as the "code" join option.
        /// </summary>
        public ColyseusPvpSession(string endpoint, string playerName, string roomCode) {
            this.endpoint = endpoint;
            this.playerName = playerName ?? "";
            this.roomCode = string.IsNullOrEmpty(roomCode) ? "AUTO" : roomCode;
        }

        public int CurrentBet { get; private set; }
        public int TotalBet { get; private set; }
        public bool Folded { get; private set; }
        public bool AllIn { get; private set; }
        public HandRanking HandRank { get; private set; }
        public byte DiscardMask { get; private set; }
        public bool DrawDecided { get; private set; }
        public int MySeatIndex { get; private set; }
        public GamePhase Phase { get; private set; }
        public RoundPhase CurrentPhase { get; private set; }
        public int RoundIndex { get; private set; }
        public int Pot { get; private set; }
        public int TableCurrentBet { get; private set; }
        public int RaisesThisRound { get; private set; }
        public int DealerButton { get; private set; }
        public long TimerDeadlineMs { get; private set; }

        // Decision timer of the local player
        public int MyDecisionDurationMs { get; private set; }
        /// <summary>
        /// Example: a high field of 1 and a low field of 5 combine to (1 &lt;&lt; 32) | 5 =
        /// 4294967301.
        /// </summary>
        public long MyDecisionStartedAtMs { get; private set; }   // combined from high/low 32-bit schema fields

        /// <summary>
        /// room is not cleared while a reconnect loop runs, so this stays true during reconnection.
        /// It becomes false after a final leave or dispose.
        /// </summary>
        public bool IsConnected => room != null;
        /// <summary>
        /// Only the bet phase counts. While the local seat acts in the draw phase this is false, so
        /// CanBet and CanFold are false too.
        /// </summary>
        public bool IsMyTurn => CurrentActor == MySeatIndex && IsBetPhase;

        bool IsBetPhase => CurrentPhase == RoundPhase.Bet;

        // ----------------------------------------------------------------
        // Server message payloads
        // ----------------------------------------------------------------
        [Serializable]
        class NpcThinkPayload {
            public int seat;
            public float durationSec;
            public string decisionType;
        }

        // ----------------------------------------------------------------
        // Connection lifecycle
        // ----------------------------------------------------------------
        public async void Start() {
            try {
                client = new ColyseusClient(endpoint);
                var options = new Dictionary<string, object> {
                    ["name"] = playerName,
                    ["code"] = roomCode
                };
                var joined = await client.JoinOrCreate<PokerStateSchema>("poker", options);
                // If Dispose ran while the join was in flight, the new room is left at once and
                // never stored, so no handlers are attached.
                if (disposeRequested) { _ = joined.Leave(true); return; }
                room = joined;
                ownSessionId = room.SessionId;
                Debug.Log("[PokerSession] joined room id=" + room.RoomId + " session=" + ownSessionId);
                // Handlers are attached only after room and ownSessionId are set, because
                // OnStateChange finds the local player by ownSessionId.
                AttachRoomHandlers();
            } catch (Exception e) {
                Debug.LogError($"[PokerSession] Start failed: {e}");
                OnError?.Invoke(e.Message);
                // The room was never joined, so the server will not close the session; finish it here once.
                if (!finishedFired) {
                    finishedFired = true;
                    OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, true,
                        SessionEndReason.Disconnected));
                }
            }
        }

        IDisposable betIntroReadySub;
        IDisposable showdownReadySub;
        IDisposable intermissionReadySub;

        /// <summary>
        /// Runs on the first join and again after each reconnect, against whatever room is current.
        /// The three EventBus subscriptions are disposed before they are replaced, so each ready
        /// event sends one message. QuickChatRelay.Attach is called again with closures that read
        /// the current room.
        /// </summary>
        void AttachRoomHandlers() {
            if (room == null) return;
            room.OnStateChange += OnStateChange;
            room.OnLeave += OnLeave;
            room.OnError += OnRoomError;
            // Quick-chat relay: the server broadcasts "qc" messages to all clients.
            room.OnMessage<QuickChatRelay.Msg>("qc", msg => QuickChatRelay.OnRemote(msg.sid, msg.key));
            // Local quick-chat send → server. The sender resolver maps a session id to "seat_<relSlot>",
            // relSlot = ((seat - mySeat) mod 6 + 6) mod 6, only for slots 1..5; otherwise null.
            QuickChatRelay.Attach(key => {
                // room may be null after a leave. Send errors are swallowed so a chat press never
                // throws into UI code.
                try { room?.Send("qc", (object)key); }
                catch { /* fire-and-forget */ }
            }, sid => {
                var others = OtherPlayers;
                for (int i = 0; i < others.Count; ++i) {
                    if (others[i] != null && others[i].SessionId == sid) {
                        // C# % can return a negative number, so 6 is added before the second %.
                        // Example: my seat 4 and their seat 1 give (-3 + 6) % 6 = 3, which becomes
                        // "seat_3".
                        int relSlot = ((others[i].SeatIndex - MySeatIndex) % 6 + 6) % 6;
                        // relSlot 0 means the other view reports the local player's own seat,
                        // which gets no slot name.
                        if (relSlot < 1 || relSlot > 5) return null;
                        return "seat_" + relSlot;
                    }
                }
                // Sessions with no view, such as the local player or a player who has left,
                // resolve to null.
                return null;
            });
            // npcThinkBegin/End messages are published on the EventBus.
            room.OnMessage<NpcThinkPayload>("npcThinkBegin", msg => {
                Debug.Log("[PokerSession] NpcThinkBegin seat=" + msg.seat
                    + " duration=" + msg.durationSec.ToString("F2") + "s"
                    + " decisionType=" + msg.decisionType);
                // The server's NPC thinking signals are passed on as EventBus events without
                // changing any mirrored state.
                EventBus.Publish(new NpcThinkBegin(msg.seat, msg.durationSec, msg.decisionType));
            });
            room.OnMessage<NpcThinkPayload>("npcThinkEnd", msg => {
                Debug.Log("[PokerSession] NpcThinkEnd   seat=" + msg.seat
                    + " decisionType=" + msg.decisionType);
                EventBus.Publish(new NpcThinkEnd(msg.seat, msg.decisionType));
            });
            // Bet intro finished on the client → tell the server it may proceed.
            betIntroReadySub?.Dispose();
            // The UI's BetTimeIntroEnd tells the server it may continue. Send errors are only
            // logged, so the server gets no ready signal for that intro.
            betIntroReadySub = EventBus.Subscribe<BetTimeIntroEnd>(_ => {
                if (room == null) return;
                try {
                    Debug.Log("[PokerSession] BetTimeIntroEnd observed → room.Send(\"betIntroReady\")");
                    room.Send("betIntroReady", new Dictionary<string, object>());
                } catch (Exception e) {
                    Debug.LogWarning("[PokerSession] betIntroReady send failed: " + e.Message);
                }
            });
            // Pot distribution presentation finished → tell the server the showdown may proceed.
            showdownReadySub?.Dispose();
            // Sent once pot distribution finishes, after the showdown presentation.
            showdownReadySub = EventBus.Subscribe<PotDistributeEnd>(_ => {
                if (room == null) return;
                try {
                    Debug.Log("[PokerSession] PotDistributeEnd observed → room.Send(\"showdownReady\")");
                    room.Send("showdownReady", new Dictionary<string, object>());
                } catch (Exception e) {
                    Debug.LogWarning("[PokerSession] showdownReady send failed: " + e.Message);
                }
            });
            // Intermission entered → tell the server the client is ready.
            intermissionReadySub?.Dispose();
            // Listens for PhaseEnter on the EventBus, not for this class's OnPhaseEnter event, and
            // ignores every phase except Intermission.
            intermissionReadySub = EventBus.Subscribe<PhaseEnter>(ev => {
                if (ev.Phase != RoundPhase.Intermission) return;
                if (room == null) return;
                try {
                    Debug.Log("[PokerSession] PhaseEnter(Intermission) observed → room.Send(\"intermissionReady\")");
                    room.Send("intermissionReady", new Dictionary<string, object>());
                } catch (Exception e) {
                    Debug.LogWarning("[PokerSession] intermissionReady send failed: " + e.Message);
                }
            });
        }

        /// <summary>
        /// Only logs and reports the error. The session is not finished here; OnLeave handles that.
        /// A null message is reported as "unknown".
        /// </summary>
        void OnRoomError(int code, string msg) {
            Debug.LogError("[PokerSession] room error " + code + ": " + msg);
            OnError?.Invoke(msg ?? "unknown");
        }

        /// <summary>
        /// On leave: try to reconnect if a reconnection token exists and the leave was unexpected
        /// (code is not 1000, session not finished, no dispose requested); otherwise finish the session.
        /// </summary>
        void OnLeave(int code) {
            Debug.Log("[PokerSession] OnLeave code=" + code + " disposeRequested=" + disposeRequested);
            // 1000 is the WebSocket normal-closure code. A leave after the session already
            // finished, or after a dispose or exit request, is also treated as normal and never
            // reconnects.
            bool normalLeave = (code == 1000) || finishedFired || disposeRequested;
            var token = room?.ReconnectionToken;
            if (!normalLeave && token != null && !string.IsNullOrEmpty(token.Token)) {
                // The loop runs unawaited. room is kept until it succeeds or gives up, so
                // IsConnected stays true in the meantime.
                _ = TryReconnectLoop(token);
                return;
            }
            room = null;
            if (!finishedFired) {
                finishedFired = true;
                // Below 5 chips the end reason is SelfBustedOut; otherwise it is Disconnected.
                var reason = Chips < 5
                    ? SessionEndReason.SelfBustedOut
                    : SessionEndReason.Disconnected;
                OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, true, reason));
            }
        }

        /// <summary>
        /// Retries the reconnect up to RECONNECT_RETRY_MAX times, waiting RECONNECT_DELAY_MS before each try.
        /// On success room/ownSessionId are replaced and handlers reattached. On failure, OnSessionFinished fires.
        /// </summary>
        async Task TryReconnectLoop(ReconnectionToken token) {
            if (IsReconnecting) return;
            IsReconnecting = true;
            // A fresh token source is made for each loop so that Dispose and DisposeAsync can
            // cancel the Delay that is currently pending.
            reconnectCts?.Dispose();
            reconnectCts = new System.Threading.CancellationTokenSource();
            var ct = reconnectCts.Token;
            int attempt = 1;
            // At most three attempts, each preceded by a 5000 ms wait, so giving up takes at least
            // 15 seconds plus the reconnect calls.
            while (attempt <= RECONNECT_RETRY_MAX) {
                EventBus.Publish(new ReconnectBegin(attempt));
                Debug.Log("[PokerSession] reconnect attempt " + attempt + "/" + RECONNECT_RETRY_MAX + "...");
                try {
                    // Cancelling throws OperationCanceledException here, which ends the loop
                    // through the catch below.
                    await Task.Delay(RECONNECT_DELAY_MS, ct);
                    if (disposeRequested || ct.IsCancellationRequested) break;
                    var reclaimed = await client.Reconnect<PokerStateSchema>(token);
                    // A null room uses up an attempt. continue skips the increment at the bottom,
                    // so each attempt is counted once.
                    if (reclaimed == null) { attempt++; continue; }
                    // A dispose that arrives while Reconnect is pending leaves the reclaimed room
                    // instead of adopting it.
                    if (disposeRequested || ct.IsCancellationRequested) { _ = reclaimed.Leave(true); break; }
                    room = reclaimed;
                    ownSessionId = room.SessionId;
                    AttachRoomHandlers();
                    Debug.Log("[PokerSession] reconnected to room " + room.RoomId + " session=" + ownSessionId);
                    // reset
                    lastCurrentActor = -1;
                    prevPhase = "";
                    prevBustedOut.Clear();
                    IsReconnecting = false;
                    EventBus.Publish(new ReconnectSucceeded());
                    EventBus.Publish(new ReconnectEnd(true, ""));
                    return;
                } catch (OperationCanceledException) {
                    Debug.Log("[PokerSession] reconnect cancelled (dispose requested)");
                    break;
                } catch (Exception e) {
                    Debug.LogWarning("[PokerSession] reconnect attempt " + attempt + " failed: " + e.Message);
                }
                attempt++;
            }
            IsReconnecting = false;
            // A user-initiated dispose ends the loop quietly, with no failure events and no
            // session result.
            if (disposeRequested) return;   // User left during the reconnect
            Debug.LogError("[PokerSession] reconnect failed all attempts");
            EventBus.Publish(new ReconnectFailed("max retries exceeded"));
            EventBus.Publish(new ReconnectEnd(false, "max retries exceeded"));
            // Skipped if another path, such as RequestExit or AbandonSession, already finished the
            // session.
            if (!finishedFired) {
                finishedFired = true;
                OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, true, SessionEndReason.Disconnected));
            }
        }

        /// <summary>
        /// OnStateChange step — currentActor edge detection:
        /// - previous actor in draw/bet → DrawTurnEnd/BetTurnEnd
        /// - new actor in draw/bet → DrawTurnBegin/BetTurnBegin with the actor's decisionId
        /// </summary>
        void DetectActorEdge(PokerStateSchema state, string phaseStr, string prevPhaseAtEntry) {
            // Returns at once when the actor has not changed. A phase change with the same actor
            // therefore produces no turn events here.
            int curActor = state.currentActor;
            if (curActor == lastCurrentActor) return;   // no change per tick

            // Snapshot the new actor's decision id and type.
            if (curActor >= 0) {
                PlayerSchema actor = null;
                // ForEach cannot break, so the null check keeps the first player whose seat
                // matches.
                state.players.ForEach((sid, p) => { if (actor != null) return; if (p.seatIndex == curActor) actor = p; });
                pendingNewActorDecisionId = actor?.decisionId ?? "";
                pendingNewActorDecisionType = actor?.decisionType ?? "";
            } else {
                pendingNewActorDecisionId = ""; pendingNewActorDecisionType = "";
            }

            // End events use the phase at tick entry and Begin events use the new phase, and End
            // is published before Begin. Example: going from bet with actor 2 to draw with actor 0
            // publishes BetTurnEnd(2), then DrawTurnBegin(0).
            bool exitDraw = prevPhaseAtEntry == "draw" && lastCurrentActor >= 0;
            bool beginDraw = phaseStr == "draw" && curActor >= 0;
            bool exitBet  = prevPhaseAtEntry == "bet" && lastCurrentActor >= 0;
            bool beginBet  = phaseStr == "bet" && curActor >= 0;

            if (exitDraw) { Debug.Log("[PokerSession] DrawTurnEnd   seat=" + lastCurrentActor + " (phase=" + phaseStr + " prev=" + prevPhaseAtEntry + ")"); EventBus.Publish(new DrawTurnEnd(lastCurrentActor)); }
            if (exitBet)  { Debug.Log("[PokerSession] BetTurnEnd    seat=" + lastCurrentActor + " (phase=" + phaseStr + " prev=" + prevPhaseAtEntry + ")"); EventBus.Publish(new BetTurnEnd(lastCurrentActor)); }
            if (beginDraw) { Debug.Log("[PokerSession] DrawTurnBegin seat=" + curActor + " decisionId=" + pendingNewActorDecisionId + " (phase=" + phaseStr + ")"); EventBus.Publish(new DrawTurnBegin(curActor, pendingNewActorDecisionId)); }
            if (beginBet)  { Debug.Log("[PokerSession] BetTurnBegin  seat=" + curActor + " decisionId=" + pendingNewActorDecisionId + " (phase=" + phaseStr + ")"); EventBus.Publish(new BetTurnBegin(curActor, pendingNewActorDecisionId)); }

            // Updated last, so the checks above still see the previous actor.
            lastCurrentActor = curActor;
        }

        /// <summary>
        /// OnStateChange step — raw change notifications to the FSM. The snapshots are taken at entry by the caller
        /// because lastCurrentActor etc. have already advanced.
        /// </summary>
        void DispatchFsmNotifications(PokerStateSchema state,
            int fsmPrevActorSnapshot, int fsmPrevTableCurrentBetSnapshot, int fsmPrevPotSnapshot) {
            // With no FSM bound nothing is reported and the FSM snapshots stay frozen. A later
            // bind then sees the difference from those older values on its first tick.
            if (fsm == null) return;
            if (Pot != fsmPrevPotSnapshot) {
                prevPotForFsm = Pot;
                fsm.OnRawPotChanged(Pot);
            }
            // Compares against the lastCurrentActor value OnStateChange copied at entry, because
            // DetectActorEdge has already moved the field forward.
            if (CurrentActor != fsmPrevActorSnapshot) {
                fsm.OnRawActorChange(fsmPrevActorSnapshot, CurrentActor,
                    MySeatIndex,
                    pendingNewActorDecisionId, pendingNewActorDecisionType);
            }
            if (TableCurrentBet != fsmPrevTableCurrentBetSnapshot) {
                prevTableCurrentBetForFsm = TableCurrentBet;
                fsm.OnRawTableCurrentBetChange(fsmPrevTableCurrentBetSnapshot, TableCurrentBet);
            }
            if (state.players == null) return;
            var seenSids = new HashSet<string>();
            state.players.ForEach((sid, p) => {
                seenSids.Add(sid);
                int nv = p.currentBet;
                // A session seen for the first time counts as 0, so a player who arrives with a
                // nonzero bet is reported as a change from 0.
                int ov = prevPlayerCurrentBet.TryGetValue(sid, out var pv) ? pv : 0;
                if (nv != ov) { prevPlayerCurrentBet[sid] = nv; fsm.OnRawPlayerCurrentBetChange(p.seatIndex, ov, nv); }
            });
            // Pruning runs only when there are more entries than players present now.
            if (prevPlayerCurrentBet.Count > seenSids.Count) PruneStaleEntries(prevPlayerCurrentBet, seenSids);
        }

        /// <summary>
        /// drawDecided false→true edge with discardMask 0 (stay) → synthetic DrawDiscardBegin/End publish.
        /// </summary>
        void DispatchStaySyntheticDrawEvents(PokerStateSchema state, string phaseStr) {
            // Outside the draw phase, or with no player map, the tracking is emptied so the next
            // draw phase starts from undecided.
            if (state.players == null || phaseStr != "draw") {
                if (prevPlayerDrawDecided.Count > 0) prevPlayerDrawDecided.Clear();
                return;
            }
            var seenSids = new HashSet<string>();
            state.players.ForEach((sid, p) => {
                seenSids.Add(sid);
                bool now = p.drawDecided;
                bool prev = prevPlayerDrawDecided.TryGetValue(sid, out var pv) && pv;
                // Only a false-to-true drawDecided edge with an empty discard mask, a stay, gets
                // events here. It is a DrawDiscardBegin with no indices followed straight away by
                // DrawDiscardEnd.
                if (now && !prev && p.discardMask == 0) {
                    int seat = p.seatIndex;
                    Debug.Log("[PokerSession] STAY synthetic DrawDiscardBegin/End publish seat=" + seat + " sid=" + sid + " isNpc=" + p.isNpc);
                    EventBus.Publish(new DrawDiscardBegin(seat, System.Array.Empty<int>()));
                    EventBus.Publish(new DrawDiscardEnd(seat));
                }
                prevPlayerDrawDecided[sid] = now;
            });
            if (prevPlayerDrawDecided.Count > seenSids.Count) PruneStaleEntries(prevPlayerDrawDecided, seenSids);
        }

        /// <summary>
        /// OnStateChange step — mirror the other players (otherViews) from the schema and remove views
        /// of players that are no longer present.
        /// </summary>
        void UpdateOthers(PokerStateSchema state, PlayerSchema self, string phaseStr, string prevPhaseAtEntry) {
            // Also true on the tick that leaves draw, so a redraw arriving together with the phase
            // change is still reported.
            bool inDrawPhase = phaseStr == "draw" || prevPhaseAtEntry == "draw";
            // While the FSM reports a draw animation, changes are not reported. The view hand is
            // still replaced, so those changes become the baseline and are never reported later.
            bool animInFlight = fsm?.IsDrawAnimInFlight ?? false;
            var seenIds = new HashSet<string>();
            if (state.players != null) state.players.ForEach((sid, p) => {
                // The local player is excluded here; MirrorSelf handles it.
                if (sid == ownSessionId) return;     // self is mirrored into Player
                seenIds.Add(sid);
                if (!otherViews.TryGetValue(sid, out var view)) {
                    view = new RemotePlayerView { SessionId = sid };
                    otherViews[sid] = view;
                    orderedOthers.Add(view);
                }
                view.Name = p.name ?? "";
                view.SeatIndex = p.seatIndex;
                view.IsNpc = p.isNpc;
                view.Chips = p.chips;
                view.CurrentBet = p.currentBet;
                view.TotalBet = p.totalBet;
                view.Folded = p.folded;
                view.AllIn = p.allIn;
                view.RoundResult = MapRoundResult(p.roundResult);
                view.RoundDelta = p.roundDelta;
                view.HandRank = (HandRanking)p.handRank;
                view.HandDescription = p.handDescription ?? "";
                view.DiscardMask = p.discardMask;
                view.DrawDecided = p.drawDecided;
                view.DecisionType = p.decisionType ?? "";
                view.DecisionDurationMs = (int)p.decisionDurationMs;
                // The same high/low 32-bit combine as MyDecisionStartedAtMs.
                view.DecisionStartedAtMs = ((long)p.decisionStartedAtMsHigh << 32) | p.decisionStartedAtMsLow;
                // Changed slots during draw → PlayerHandRedrawn (NPCs use the same path as humans).
                var prevHand = new List<Card>(view.Hand.Cards);
                view.Hand.Clear();
                if (p.hand != null && p.hand.items != null) {
                    foreach (var c in p.hand.items) {
                        view.Hand.Add(new Card((Suit)c.suit, (Rank)c.rank));
                    }
                }
                // Only a complete 5-card hand is compared, so a hand shown part-way through
                // dealing does not produce redraw events.
                if (inDrawPhase && !animInFlight && view.Hand.Cards.Count == 5) {
                    var changed = new List<int>(5);
                    var newCards = new List<Card>(5);
                    for (int ci = 0; ci < view.Hand.Cards.Count; ci++) {
                        // Example: previous [A,B,C,D,E] and new [A,X,C,Y,E] give changed [1,3] and
                        // newCards [X,Y].
                        if (ci >= prevHand.Count || !prevHand[ci].Equals(view.Hand.Cards[ci])) {
                            changed.Add(ci);
                            newCards.Add(view.Hand.Cards[ci]);
                        }
                    }
                    if (changed.Count > 0) {
                        Debug.Log("[PokerSession] PlayerHandRedrawn FIRE seat=" + p.seatIndex + " sid=" + sid + " isNpc=" + p.isNpc + " changed=[" + string.Join(",", changed) + "]");
                        PlayerHandRedrawn?.Invoke((int)p.seatIndex, changed.ToArray(), newCards.ToArray());
                    }
                }
            });
            // Iterates backwards so RemoveAt does not shift the views that are still to be
            // checked.
            for (int i = orderedOthers.Count - 1; i >= 0; i--) {
                var v = orderedOthers[i];
                if (!seenIds.Contains(v.SessionId)) {
                    orderedOthers.RemoveAt(i);
                    otherViews.Remove(v.SessionId);
                }
            }
        }

        /// <summary>
        /// OnStateChange step — mirror the self schema into members, and fire PlayerCardDealt / PlayerHandRedrawn per hand diff.
        /// </summary>
        void MirrorSelf(PlayerSchema self, string phaseStr, string prevPhaseAtEntry) {
            // Copies every self field on each tick, overwriting local values. MySeatIndex set here
            // is later used by UpdateCurrentTurnDisplayName and DispatchFsmNotifications in the
            // same tick.
            MySeatIndex = self.seatIndex;
            Chips = self.chips;
            CurrentBet = self.currentBet;
            TotalBet = self.totalBet;
            Folded = self.folded;
            AllIn = self.allIn;
            HandRank = (HandRanking)self.handRank;
            HandDescription = self.handDescription ?? "";
            DiscardMask = self.discardMask;
            DrawDecided = self.drawDecided;
            SelfName = self.name ?? "";
            MyDecisionType = self.decisionType ?? "";
            MyDecisionDurationMs = (int)self.decisionDurationMs;
            MyDecisionStartedAtMs = ((long)self.decisionStartedAtMsHigh << 32) | self.decisionStartedAtMsLow;
            MyDecisionId = self.decisionId ?? "";

            // Snapshot the hand, resync it fully, then fire events only for changed indices.
            var prevCards = new List<Card>(Player.Cards);
            // The hand is fully rebuilt and then compared with the copy above, instead of being
            // patched.
            Player.Clear();
            if (self.hand != null && self.hand.items != null) {
                foreach (var c in self.hand.items) {
                    Player.Add(new Card((Suit)c.suit, (Rank)c.rank));
                }
            }
            // During draw only a full 5-card hand is compared, and not while the draw animation is running.
            if (phaseStr == "draw" || prevPhaseAtEntry == "draw") {
                bool fullHand = Player.Cards.Count == 5;
                bool drawAnimInFlight = fsm?.IsDrawAnimInFlight ?? false;
                if (!drawAnimInFlight && fullHand) {
                    var changed = new List<int>(5);
                    var newCards = new List<Card>(5);
                    for (int i = 0; i < Player.Cards.Count; i++) {
                        if (i >= prevCards.Count || !prevCards[i].Equals(Player.Cards[i])) {
                            changed.Add(i);
                            newCards.Add(Player.Cards[i]);
                        }
                    }
                    if (changed.Count > 0) PlayerHandRedrawn?.Invoke(MySeatIndex, changed.ToArray(), newCards.ToArray());
                }
            } else {
                // Outside draw, every new or changed index fires PlayerCardDealt. Example: growing
                // from 2 to 3 cards fires index 2 only, a full hand seen after a reconnect fires
                // all five, and a shrinking hand fires nothing.
                for (int i = 0; i < Player.Cards.Count; i++) {
                    if (i >= prevCards.Count || !prevCards[i].Equals(Player.Cards[i])) {
                        PlayerCardDealt?.Invoke(Player.Cards[i], MySeatIndex, i);
                    }
                }
            }
        }

        /// <summary>
        /// OnStateChange step — mirror the current turn display name (CurrentTurnDisplayName).
        /// </summary>
        void UpdateCurrentTurnDisplayName(PokerStateSchema state) {
            // Depends on CurrentActor from step 1 and MySeatIndex from MirrorSelf, so it must run
            // after both.
            if (CurrentActor >= 0 && state.players != null) {
                string name = "";
                state.players.ForEach((sid, p) => {
                    // The first non-empty name found for the seat is kept.
                    if (p.seatIndex == CurrentActor && string.IsNullOrEmpty(name)) name = p.name ?? "";
                });
                // Local player's turn shows "YOU".
                CurrentTurnDisplayName = (CurrentActor == MySeatIndex) ? "YOU" : name;
            } else {
                CurrentTurnDisplayName = "";
            }
        }

        void OnStateChange(PokerStateSchema state, bool isFirstState) {
            if (state == null) return;
            // Edge detection snapshots, taken before members change.
            int prevCurrentActor = lastCurrentActor;
            int prevTableCurrentBetForFsmLocal = prevTableCurrentBetForFsm;
            int prevPotForFsmLocal = prevPotForFsm;
            string prevPhaseAtEntry = prevPhase;
            PlayerSchema self = null;
            // self stays null if the local session is not in the player map. MirrorSelf is then
            // skipped and the self properties keep their last values.
            if (state.players != null && state.players.ContainsKey(ownSessionId)) {
                self = state.players[ownSessionId];
            }

            // ---1. Table members mirror.
            RoundIndex = state.roundIndex;
            Pot = (int)state.pot;
            TableCurrentBet = state.currentBet;
            RaisesThisRound = state.raisesThisRound;
            DealerButton = state.dealerButton;
            CurrentActor = state.currentActor;
            // << binds tighter than |, so this is (high << 32) | low.
            TimerDeadlineMs = (long)state.timerDeadlineMsHigh << 32 | state.timerDeadlineMsLow;

            // ---1.5 Winner mirror.
            UpdateShowdownMirror(state);

            // Bet diffs of a finishing bet phase are dispatched before the phase transition.
            EarlyDispatchBetDiff(state, prevPhaseAtEntry);

            // ---1.8 First state mid-round (phase != waiting) → sync the FSM to the snapshot without an Exit.
            string phaseStr = state.phase ?? "";
            // Runs only with an FSM bound and no phase seen yet. It sets prevPhase to the current
            // phase, so HandlePhaseTransition returns early on this tick. prevPhaseAtEntry is
            // still "", so DetectActorEdge fires only Begin events. OnRoundStarted fires even when
            // the snapshot is past dealing.
            if (isFirstState && fsm != null && prevPhase == "" && phaseStr != "" && phaseStr != "waiting") {
                // Set before the phase events fire, ahead of MirrorSelf in step 5, so that
                // handlers see the server seat.
                if (self != null) MySeatIndex = self.seatIndex;
                RoundPhase snapPhase = ParseRoundPhase(phaseStr);
                fsm.SyncToSnapshot(snapPhase);
                CurrentPhase = snapPhase;
                Phase = MapToGamePhase(phaseStr);
                OnPhaseEnter?.Invoke(snapPhase);
                OnRoundStarted?.Invoke(RoundIndex);
                EventBus.Publish(new RoundBegin(RoundIndex));
                prevPhase = phaseStr;
            }

            // ---2. Phase transition - OnPhaseEnter / OnPhaseExit / OnRoundStarted / OnRoundResolved / OnSessionFinished.
            HandlePhaseTransition(phaseStr, prevPhaseAtEntry, self);

            // ---3. Player bust-out edge detection.
            DetectBustOutEdges(state);

            // ---4. CurrentActor change detection (bet/draw turn begin/end).
            DetectActorEdge(state, phaseStr, prevPhaseAtEntry);

            // ---5. Mirror self + hand diff events.
            if (self != null) MirrorSelf(self, phaseStr, prevPhaseAtEntry);

            // ---6. Mirror other player collection (otherViews).
            UpdateOthers(state, self, phaseStr, prevPhaseAtEntry);

            // ---6.5 Current turn display name.
            UpdateCurrentTurnDisplayName(state);

            // ---7. FSM notifications.
            //   (a) Pot change → OnRawPotChanged
            //   (b) CurrentActor change → OnRawActorChange
            //   (c) TableCurrentBet change → OnRawTableCurrentBetChange
            //   (d) per-player currentBet change → OnRawPlayerCurrentBetChange
            DispatchFsmNotifications(state, prevCurrentActor, prevTableCurrentBetForFsmLocal, prevPotForFsmLocal);

            // ---8. drawDecided edge (false→true) with discardMask 0 → synthetic draw events.
            DispatchStaySyntheticDrawEvents(state, phaseStr);
        }

        /// <summary>
        /// OnStateChange step — parse the winner seat/amount CSVs and the winning hand description.
        /// </summary>
        void UpdateShowdownMirror(PokerStateSchema state) {
            // The lists are rebuilt on every tick. prevWinnerCount only decides whether to log,
            // which happens when winners first appear. Example: "2,5" and "150,50" give seats
            // [2,5] and amounts [150,50].
            int prevWinnerCount = winnerSeats.Count;
            winnerSeats.Clear();
            winnerAmounts.Clear();
            string seatsCsv = state.winnerSeatsCsv ?? "";
            if (!string.IsNullOrEmpty(seatsCsv)) {
                foreach (var token in seatsCsv.Split(',')) {
                    if (int.TryParse(token, out var seat)) winnerSeats.Add(seat);
                }
            }
            string amountsCsv = state.winnerAmountsCsv ?? "";
            if (!string.IsNullOrEmpty(amountsCsv)) {
                foreach (var token in amountsCsv.Split(',')) {
                    if (int.TryParse(token, out var amt)) winnerAmounts.Add(amt);
                }
            }
            WinningHandDescription = state.winningHandDescription ?? "";
            if (winnerSeats.Count > 0 && prevWinnerCount == 0) {
                Debug.Log("[PokerSession] showdown winners=[" + string.Join(",", winnerSeats) + "] hand='" + WinningHandDescription + "'");
            }
        }

        /// <summary>
        /// Only when the tick starts in bet: bet diffs go to the FSM before HandlePhaseTransition
        /// calls OnRawPhaseChange, so the closing bets arrive before the phase change. The
        /// dictionary is updated so step 7 does not repeat them.
        /// </summary>
        void EarlyDispatchBetDiff(PokerStateSchema state, string prevPhaseAtEntry) {
            if (fsm == null || state.players == null) return;
            if (prevPhaseAtEntry != "bet") return;
            state.players.ForEach((sid, p) => {
                int nv = p.currentBet;
                int ov = prevPlayerCurrentBet.TryGetValue(sid, out var pv) ? pv : 0;
                if (nv != ov) {
                    prevPlayerCurrentBet[sid] = nv;
                    fsm.OnRawPlayerCurrentBetChange(p.seatIndex, ov, nv);
                }
            });
        }

        /// <summary>
        /// Phase transition — OnPhaseExit/OnPhaseEnter dispatch, FSM notify, round begin/end, round result and session end.
        /// </summary>
        void HandlePhaseTransition(string phaseStr, string prevPhaseAtEntry, PlayerSchema self) {
            // Compares with the prevPhase field, which the first-state sync may already have set
            // on this tick.
            if (phaseStr == prevPhase) return;
            // prevPhase = "" at init → skip Exit.
            var prevRound = ParseRoundPhase(prevPhase);
            var newRound = ParseRoundPhase(phaseStr);
            // Order: Exit for the old phase, then CurrentPhase and Phase are updated, then Enter,
            // then the FSM notification.
            if (!string.IsNullOrEmpty(prevPhase)) OnPhaseExit?.Invoke(prevRound);
            CurrentPhase = newRound;
            Phase = MapToGamePhase(phaseStr);
            OnPhaseEnter?.Invoke(newRound);
            fsm?.OnRawPhaseChange(prevRound, newRound);

            // Round begins on entering dealing.
            if (phaseStr == "dealing" && prevPhase != "dealing") {
                OnRoundStarted?.Invoke(RoundIndex);
                EventBus.Publish(new RoundBegin(RoundIndex));
            }

            // Round ends on entering intermission.
            if (phaseStr == "intermission" && prevPhase != "intermission") {
                EventBus.Publish(new RoundEnd(RoundIndex));
            }

            // Round result — OnRoundResolved(RoundResult, roundDelta).
            if (phaseStr == "showdown" || phaseStr == "intermission") {
                if (self != null) OnRoundResolved?.Invoke(MapRoundResult(self.roundResult), (int)self.roundDelta);
            }

            // Session end on closed, fired once.
            if (phaseStr == "closed" && !finishedFired) {
                finishedFired = true;
                OnSessionFinished?.Invoke(new SessionResult(self != null ? self.chips : Chips, RoundIndex, true,
                    ClassifyEndReasonAtClose(self)));
            }

            prevPhase = phaseStr;
        }

        /// <summary>
        /// Keys are collected first and removed afterwards, because removing from a Dictionary
        /// while enumerating it throws InvalidOperationException.
        /// </summary>
        static void PruneStaleEntries<T>(Dictionary<string, T> dict, HashSet<string> seenSids) {
            var stale = new List<string>();
            foreach (var kv in dict) if (!seenSids.Contains(kv.Key)) stale.Add(kv.Key);
            foreach (var k in stale) dict.Remove(k);
        }

        /// <summary>
        /// A missing self gives Disconnected. A bustedOut flag or no chips gives SelfBustedOut. A
        /// close while still holding chips gives OpponentsAllBusted.
        /// </summary>
        SessionEndReason ClassifyEndReasonAtClose(PlayerSchema self) {
            if (self == null) return SessionEndReason.Disconnected;
            if (self.bustedOut || self.chips <= 0) return SessionEndReason.SelfBustedOut;
            return SessionEndReason.OpponentsAllBusted;
        }

        /// <summary>
        /// Detects each player's bustedOut false → true edge and emits PlayerBustedOut and BustOutBegin.
        /// </summary>
        void DetectBustOutEdges(PokerStateSchema state) {
            // A session seen for the first time counts as not busted, so a player already busted
            // at first sight is reported once.
            if (state.players == null) return;
            var seenSids = new HashSet<string>();
            state.players.ForEach((sid, p) => {
                seenSids.Add(sid);
                bool curBusted = p.bustedOut;
                bool prevWas = prevBustedOut.TryGetValue(sid, out var pv) && pv;
                if (curBusted && !prevWas) {
                    PlayerBustedOut?.Invoke(p.seatIndex);
                    EventBus.Publish(new BustOutBegin(p.seatIndex));
                }
                prevBustedOut[sid] = curBusted;
            });
            // Remove entries of players who left.
            if (prevBustedOut.Count > seenSids.Count) {
                var stale = new List<string>();
                foreach (var kv in prevBustedOut) if (!seenSids.Contains(kv.Key)) stale.Add(kv.Key);
                foreach (var k in stale) prevBustedOut.Remove(k);
            }
        }

        // Local requests (RequestBet/RequestFold/RequestDiscard/RequestExit) are sent to the server as "action" messages.
        // Members change only through the state mirror.
        public void RequestBet(int amount) { TouchUserAction(); room?.Send("action", new Dictionary<string, object> { ["action"] = "bet", ["amount"] = amount }); }
        public void RequestFold() { TouchUserAction(); room?.Send("action", new Dictionary<string, object> { ["action"] = "fold" }); }
        /// <summary>
        /// The mask is sent as an int; bit meaning is defined by the server.
        /// </summary>
        public void RequestDiscard(byte mask) { TouchUserAction(); room?.Send("action", new Dictionary<string, object> { ["action"] = "discard", ["mask"] = (int)mask }); }
        /// <summary>
        /// Sends the exit action, then finishes the session at once as Disconnected. Setting
        /// disposeRequested makes a later OnLeave count as normal, so no reconnect starts. This
        /// method does not leave the room itself.
        /// </summary>
        public void RequestExit() {
            TouchUserAction();
            room?.Send("action", new Dictionary<string, object> { ["action"] = "exit" });
            // PvP exit finishes the session on the client immediately instead of waiting for the server.
            if (!finishedFired) {
                finishedFired = true;
                disposeRequested = true;
                Debug.Log("[PokerSession] RequestExit: fire OnSessionFinished immediately (chips=" + Chips + ", round=" + RoundIndex + ")");
                OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, true,
                    SessionEndReason.Disconnected));
            }
        }

        System.Threading.CancellationTokenSource reconnectCts;
        /// <summary>
        /// Retry count and per-attempt delay used by TryReconnectLoop.
        /// </summary>
        const int RECONNECT_RETRY_MAX = 3;
        const int RECONNECT_DELAY_MS = 5000;
        bool disposeRequested;

        void TouchUserAction() {
            lastUserActionRealtime = Time.realtimeSinceStartup;
        }

        // ----------------------------------------------------------------
        // FSM binding
        // ----------------------------------------------------------------
        public void BindFsm(PokerPresentationFsm fsm) { this.fsm = fsm; }

        /// <summary>Debug: sends a deck order to the server as action=debugSetDeck with {"suit", "rank"} entries.</summary>
        public void RequestDebugSetDeck(IEnumerable<Card> cards) {
            // Each card is sent as a dictionary of its int-cast Suit and Rank, in enumeration
            // order.
            if (room == null || cards == null) return;
            var arr = new List<object>();
            foreach (var c in cards) {
                arr.Add(new Dictionary<string, object> { ["suit"] = (int)c.Suit, ["rank"] = (int)c.Rank });
            }
            room.Send("action", new Dictionary<string, object> { ["action"] = "debugSetDeck", ["cards"] = arr });
        }

        /// <summary>
        /// Fires OnSessionFinished exactly once, e.g. when the client gives up connecting and goes to the exit scene.
        /// finishedFired prevents a double fire.
        /// </summary>
        public void AbandonSession() {
            // Only reports the result. It neither leaves the room nor sets disposeRequested.
            if (finishedFired) return;
            finishedFired = true;
            var result = new SessionResult(Chips, RoundIndex, true,
                SessionEndReason.Disconnected);
            OnSessionFinished?.Invoke(result);
        }

        /// <summary>
        /// Tells the server that the local decision buttons are ready for the given decisionId.
        /// </summary>
        public void SendButtonReady(string decisionId) {
            // Ignored with no room or an empty id.
            if (room == null || string.IsNullOrEmpty(decisionId)) return;
            room.Send("buttonReady", new Dictionary<string, object> { ["decisionId"] = decisionId });
        }

        /// <summary>
        /// Synchronous: Leave is not awaited, and every step swallows its own exceptions so the
        /// rest still runs. disposeRequested is set first so a pending Start or reconnect abandons
        /// its room and a following leave is treated as normal.
        /// </summary>
        public void Dispose() {
            disposeRequested = true;
            QuickChatRelay.Detach();
            try { reconnectCts?.Cancel(); } catch { }
            try { room?.Leave(true); } catch { }
            try { betIntroReadySub?.Dispose(); } catch { }
            betIntroReadySub = null;
            try { showdownReadySub?.Dispose(); } catch { }
            showdownReadySub = null;
            try { intermissionReadySub?.Dispose(); } catch { }
            intermissionReadySub = null;
            room = null;
            client = null;
        }

        /// <summary>
        /// Awaits the leave instead of firing it. Unlike Dispose, it leaves the quick-chat relay
        /// and the EventBus subscriptions in place.
        /// </summary>
        public async Task DisposeAsync() {
            disposeRequested = true;
            try { reconnectCts?.Cancel(); } catch { }
            try {
                if (room != null) await room.Leave(true);
            } catch { }
            room = null;
            client = null;
        }

        // ----------------------------------------------------------------
        // Schema value mapping
        // ----------------------------------------------------------------
        static GamePhase MapToGamePhase(string phaseStr) {
            // Maps server phase strings to GamePhase. "closed" becomes Finished, and any other
            // string, including "", becomes NotStarted.
            switch (phaseStr) {
                case "waiting": return GamePhase.Waiting;
                case "dealing": return GamePhase.Dealing;
                case "draw": return GamePhase.Drawing;
                case "bet": return GamePhase.Betting;
                case "showdown": return GamePhase.Showdown;
                case "intermission": return GamePhase.Intermission;
                case "closed": return GamePhase.Finished;
                default: return GamePhase.NotStarted;
            }
        }

        static RoundPhase ParseRoundPhase(string phaseStr) {
            switch (phaseStr) {
                case "waiting": return RoundPhase.Waiting;
                case "dealing": return RoundPhase.Dealing;
                case "draw": return RoundPhase.Draw;
                case "bet": return RoundPhase.Bet;
                case "showdown": return RoundPhase.Showdown;
                case "intermission": return RoundPhase.Intermission;
                case "closed": return RoundPhase.Finished;
                // Unknown or empty phase strings map to Waiting here. MapToGamePhase maps them to
                // NotStarted instead.
                default: return RoundPhase.Waiting;
            }
        }

        /// <summary>
        /// These byte codes are fixed by the server schema. Any value outside 1..4 maps to Pending.
        /// </summary>
        static RoundResult MapRoundResult(byte value) {
            // Example: a roundResult byte of 4 reports Folded, and 0 reports Pending.
            switch (value) {
                case 1: return RoundResult.Win;
                case 2: return RoundResult.Lose;
                case 3: return RoundResult.Tie;
                case 4: return RoundResult.Folded;
                default: return RoundResult.Pending;
            }
        }
    }
}
