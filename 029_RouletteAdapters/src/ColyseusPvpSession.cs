/*
 * Connects the roulette client to a Colyseus room and turns the replicated state into
 * presentation-FSM phase requests and read-only views. Start joins or creates the room and hands
 * it to AdoptRoom, which wires the state, leave, error and quick-chat callbacks. OnStateChange
 * then feeds the winning number, round index and phase into the FSM on each update. Player actions
 * go out as room messages through SendSafe. Dispose and DisposeAsync set the disposed flag before
 * leaving, which silences fault reports from a join still in flight and from the leave callback.
 */
namespace Roulette.Adapters
{
using Colyseus;
using Minigame.Shell.Fsm;
using System.Collections.Generic;
using System.Threading.Tasks;
using Colyseus.Schema;
using UnityEngine;
using FenmeLia.Shared.Views;
public sealed class ColyseusPvpSession : IGameSession
{
    string prevPhase = "";
    string mySessionId = "";
    readonly RouletteEventBus bus;
    readonly RoulettePresentationFsm fsm;
    readonly string endpoint;
    readonly string playerName;
    readonly string mode;
    readonly string roomCode;
    ColyseusClient client;
    ColyseusRoom<RouletteStateSchema> room;
    bool disposed;
    float lastUserActionRealtime;
    void OnStateChange(RouletteStateSchema state, bool isFirst)
    {
        // Set before the phase so that Outer states entered below read this update's values:
        // Spinning reads WinningNumber and Betting reads the round index.
        fsm.WinningNumber = state.winningNumber;
        fsm.SyncRoundIndex(state.roundIndex);
        // A first snapshot that is already past waiting snaps the FSM straight to that phase
        // instead of going through RequestPhase. A first waiting or empty phase falls through to
        // the check below. Example: joining mid-spin sets prevPhase to spinning and snaps the FSM
        // there.
        if (isFirst && !string.IsNullOrEmpty(state.phase) && state.phase != "waiting")
        {
            prevPhase = state.phase;
            fsm.SyncToSnapshot(MapPhase(state.phase));
        }
        else if (state.phase != prevPhase)
        {
            prevPhase = state.phase;
            fsm.RequestPhase(MapPhase(state.phase));
        }
    }
    static RoulettePhase MapPhase(string phase)
    {
        switch (phase)
        {
            case "betting": return RoulettePhase.Betting;
            case "spinning": return RoulettePhase.Spinning;
            case "payout": return RoulettePhase.Payout;
            case "intermission": return RoulettePhase.Intermission;
            case "closed": return RoulettePhase.Closed;
            default: return RoulettePhase.Waiting;
        }
    }
    public string PhaseName => room?.State?.phase ?? "";
    public int WinningNumber => room?.State?.winningNumber ?? -1;
    public int RoundIndex => room?.State?.roundIndex ?? 0;
    /// <summary>
    /// The deadline arrives as two uint32 halves: high=1 and low=5 give (1&lt;&lt;32)|5 =
    /// 4294967301. Returns 0 before any state exists.
    /// </summary>
    public long TimerDeadlineMs
    {
        get
        {
            if (room?.State == null) { return 0L; }
            uint high = room.State.timerDeadlineMsHigh;
            uint low = room.State.timerDeadlineMsLow;
            return ((long)high << 32) | low;
        }
    }
    /// <summary>
    /// Reads 0, or -1 for the seat below, while the local player is missing from the players map.
    /// </summary>
    public int MyChips { get { var p = MyPlayer(); return p != null ? p.chips : 0; } }
    public int MyRoundDelta { get { var p = MyPlayer(); return p != null ? p.roundDelta : 0; } }
    public string MySessionId => mySessionId;
    public RouletteEventBus EventBus => bus;
    public bool IsConnected => room != null && !disposed;
    public string SelfName => playerName;
    public int MySeatIndex { get { var p = MyPlayer(); return p?.seatIndex ?? -1; } }
    public float LastUserActionRealtime => lastUserActionRealtime;
    readonly List<RoulettePlayerSnapshot> playerSnapshots = new List<RoulettePlayerSnapshot>();
    /// <summary>
    /// Each read rebuilds the same list instance in place, so a list kept from an earlier read
    /// changes on the next one.
    /// </summary>
    public IReadOnlyList<RoulettePlayerSnapshot> Players { get { RefreshPlayerSnapshots(); return playerSnapshots; } }
    public ColyseusPvpSession(RouletteEventBus bus, RoulettePresentationFsm fsm, string endpoint, string playerName, string mode, string roomCode)
    {
        this.bus = bus;
        this.fsm = fsm;
        this.endpoint = string.IsNullOrEmpty(endpoint) ? GameConstants.DefaultEndpoint : endpoint;
        this.playerName = string.IsNullOrEmpty(playerName) ? "You" : playerName;
        this.mode = (mode == "pvp") ? "pvp" : "solo";
        this.roomCode = roomCode ?? "";
    }
    /// <summary>
    /// This is async void, so every failure is caught here, logged, and reported on the bus as
    /// SessionFaulted unless the session is already disposed.
    /// </summary>
    public async void Start()
    {
        try
        {
            Debug.Log($"[RouletteSession] connecting {endpoint} mode={mode} code={roomCode}");
            client = new ColyseusClient(endpoint);
            var options = new Dictionary<string, object>
            {
                { "name", playerName },
                { "mode", mode },
                { "code", roomCode }
            };
            ColyseusRoom<RouletteStateSchema> newRoom = await client.JoinOrCreate<RouletteStateSchema>(GameConstants.RoomName, options);
            // Dispose can run while the join is awaited. The new room is then left at once instead
            // of being adopted, so no callbacks reach a disposed session.
            if (disposed)
            {
                try { newRoom.Leave(true); } catch { }
                return;
            }
            AdoptRoom(newRoom);
            Debug.Log($"[RouletteSession] joined room id={room.RoomId} session={mySessionId}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[RouletteSession] Start failed: {e.Message}");
            if (!disposed) { bus.Publish(new SessionFaulted(e.Message)); }
        }
    }
    void AdoptRoom(ColyseusRoom<RouletteStateSchema> newRoom)
    {
        room = newRoom;
        mySessionId = room.SessionId;
        room.OnStateChange += OnStateChange;
        room.OnLeave += (int code) =>
        {
            Debug.Log($"[RouletteSession] room left code={code}");
            // 1000 is the normal WebSocket close code; any other code before disposal is reported
            // as a fault.
            if (!disposed && code != 1000) { bus.Publish(new SessionFaulted($"disconnected (code={code})")); }
        };
        room.OnError += (int code, string msg) =>
        {
            Debug.LogError($"[RouletteSession] room error {code}: {msg}");
        };
        room.OnMessage<QuickChatRelay.Msg>("qc", m => QuickChatRelay.OnRemote(m.sid, m.key));
        // Maps a session id to a label by rank among occupied seats, with the local player as
        // seat_1. With me in seat 0, seat 1 vacant and another player in seat 2, that player gets
        // seat_2. An unknown id returns null.
        QuickChatRelay.Attach(key => SendSafe("qc", key), sid => {
            RefreshPlayerSnapshots();
            int rank = 2; // me = seat 1
            for (var i = 0; i < playerSnapshots.Count; i++) {
                var p = playerSnapshots[i];
                if (p.IsMe || p.IsVacant) { continue; }
                if (p.SessionId == sid) { return "seat_" + rank; }
                rank++;
            }
            return null;
        });
    }
    public void PlaceBet(int betType, int target, int amount)
    {
        // Activity is marked before sending, even when no room exists or the send fails.
        MarkUserAction();
        SendSafe("action", new Dictionary<string, object>
        {
            { "action", "betPlace" }, { "betType", betType }, { "target", target }, { "amount", amount }
        });
    }
    public void UndoBet(int betType, int target, int amount)
    {
        MarkUserAction();
        SendSafe("action", new Dictionary<string, object>
        {
            { "action", "betUndo" }, { "betType", betType }, { "target", target }, { "amount", amount }
        });
    }
    public void CommitBets()
    {
        MarkUserAction();
        SendSafe("betCommit", new Dictionary<string, object> { { "roundIndex", RoundIndex } });
    }
    public void RequestExit()
    {
        MarkUserAction();
        SendSafe("action", new Dictionary<string, object> { { "action", "exit" } });
    }
    public void SendBetPlace(int betType, int target, int amount) => PlaceBet(betType, target, amount);
    public void SendBetUndo(int betType, int target, int amount) => UndoBet(betType, target, amount);
    public void SendBetCommit() => CommitBets();
    public void SendExit() => RequestExit();
    public void AbandonSession() => Dispose();
    /// <summary>
    /// A null room makes this a no-op; send exceptions are logged, not rethrown.
    /// </summary>
    void SendSafe(string type, object payload)
    {
        try { room?.Send(type, payload); }
        catch (System.Exception e) { Debug.LogWarning($"[RouletteSession] send {type} failed: {e.Message}"); }
    }
    // ゲーム場面から離れる時の同期撤退
    public void Dispose()
    {
        // Set first so that the OnLeave handler and a pending Start treat the session as disposed.
        disposed = true;
        QuickChatRelay.Detach();
        if (room != null) { room.OnStateChange -= OnStateChange; }
        try { room?.Leave(true); } catch { }
        room = null;
        client = null;
    }
    // 非同期の撤退 (consented leave を完了まで待つ)
    public async Task DisposeAsync()
    {
        // Fields are cleared before the await, so IsConnected reads false and sends are dropped
        // while the leave completes.
        disposed = true;
        var cur = room;
        room = null;
        client = null;
        if (cur == null) { return; }
        cur.OnStateChange -= OnStateChange;
        try
        {
            await cur.Leave(true); // consented
        }
        catch (System.Exception e) { Debug.LogWarning($"[RouletteSession] leave failed: {e.Message}"); }
    }
    void MarkUserAction() => lastUserActionRealtime = Time.realtimeSinceStartup;
    RoulettePlayerSchema MyPlayer()
    {
        RoulettePlayerSchema mine = null;
        room?.State?.players?.ForEach((string key, RoulettePlayerSchema p) =>
        {
            if (key == mySessionId) { mine = p; }
        });
        return mine;
    }
    void RefreshPlayerSnapshots()
    {
        playerSnapshots.Clear();
        room?.State?.players?.ForEach((string key, RoulettePlayerSchema p) =>
        {
            if (p == null) { return; }
            IReadOnlyList<RouletteBetEntry> betSnapshot = null;
            // Null players are skipped above, and null bet entries and zero amounts are dropped. A
            // player without bets passes null, which the snapshot turns into an empty list.
            if (p.bets != null && p.bets.Count > 0)
            {
                var list = new List<RouletteBetEntry>(p.bets.Count);
                p.bets.ForEach((int _, RouletteBetSchema b) =>
                {
                    if (b != null && b.amount > 0)
                    {
                        list.Add(new RouletteBetEntry(b.betType, b.target, b.amount));
                    }
                });
                betSnapshot = list;
            }
            // A player counts as local when either the map key or the stored sessionId matches.
            playerSnapshots.Add(new RoulettePlayerSnapshot(
                p.sessionId, p.name, p.seatIndex, p.chips, p.roundDelta,
                p.isVacant, p.bustedOut, key == mySessionId || p.sessionId == mySessionId, betSnapshot));
        });
        // The quick-chat rank labels depend on this seat order.
        playerSnapshots.Sort((a, b) => a.SeatIndex.CompareTo(b.SeatIndex));
    }
}
}
