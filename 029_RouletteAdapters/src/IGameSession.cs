/*
 * Defines the session contract the roulette scene talks to: a read-only view of server state, a
 * send-only input surface and lifecycle members, plus immutable snapshot structs for players and
 * their bets.
 */
namespace Roulette.Adapters
{
using System.Collections.Generic;

/// <summary>
/// The bet, commit and exit methods here repeat IRouletteSessionInput under other names; the
/// Colyseus implementation routes both sets to the same sends.
/// </summary>
public interface IGameSession : IRouletteSessionView, IRouletteSessionInput, System.IDisposable
{
    RouletteEventBus EventBus { get; }
    bool IsConnected { get; }
    string SelfName { get; }
    int MySeatIndex { get; }
    float LastUserActionRealtime { get; }

    void Start();
    void PlaceBet(int betType, int target, int amount);
    void UndoBet(int betType, int target, int amount);
    void CommitBets();
    void RequestExit();
    void AbandonSession();
}

public interface IRouletteSessionView
{
    string PhaseName { get; }
    int WinningNumber { get; }
    int RoundIndex { get; }
    long TimerDeadlineMs { get; }
    int MyChips { get; }
    int MyRoundDelta { get; }
    string MySessionId { get; }
    IReadOnlyList<RoulettePlayerSnapshot> Players { get; }
}

public interface IRouletteSessionInput
{
    void SendBetPlace(int betType, int target, int amount);
    void SendBetUndo(int betType, int target, int amount);
    void SendBetCommit();
    void SendExit();
}

public readonly struct RouletteBetEntry
{
    public readonly int BetType;
    public readonly int Target;
    public readonly int Amount;
    public RouletteBetEntry(int betType, int target, int amount) { BetType = betType; Target = target; Amount = amount; }
}

/// <summary>
/// Copy of one player's state held in readonly fields, so callers can keep it while the live state
/// changes.
/// </summary>
public readonly struct RoulettePlayerSnapshot
{
    public readonly string SessionId;
    public readonly string Name;
    public readonly int SeatIndex;
    public readonly int Chips;
    public readonly int RoundDelta;
    public readonly bool IsVacant;
    public readonly bool BustedOut;
    public readonly bool IsMe;
    public readonly IReadOnlyList<RouletteBetEntry> Bets;

    /// <summary>
    /// Shared empty array used when no bet list is given, so Bets is never null.
    /// </summary>
    static readonly IReadOnlyList<RouletteBetEntry> EmptyBets = new RouletteBetEntry[0];

    public RoulettePlayerSnapshot(string sessionId, string name, int seatIndex, int chips, int roundDelta, bool isVacant, bool bustedOut, bool isMe, IReadOnlyList<RouletteBetEntry> bets = null)
    {
        SessionId = sessionId ?? "";
        // A missing name becomes a 1-based seat label: seatIndex 0 gives Player 1.
        Name = string.IsNullOrEmpty(name) ? $"Player {seatIndex + 1}" : name;
        SeatIndex = seatIndex;
        Chips = chips;
        RoundDelta = roundDelta;
        IsVacant = isVacant;
        BustedOut = bustedOut;
        IsMe = isMe;
        Bets = bets ?? EmptyBets;
    }
}
}
