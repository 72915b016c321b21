/*
 * Payloads for moves, turn timers, opponent arrival, the matching display and reconnect attempts;
 * of these, ReversiPresentationFsm forwards only MatchingDisplayBegin, to the current outer's
 * hook.
 */
using Reversi.Logic;

namespace Reversi.Adapters.Fsm
{
    public readonly struct MoveApplied { public readonly int Cell; public readonly DiscColor Color; public readonly int FlipCount; public MoveApplied(int c, DiscColor col, int n) { Cell = c; Color = col; FlipCount = n; } }
    public readonly struct TurnTimerArmed { public readonly DiscColor Color; public readonly float DurationSec; public readonly float EndTime; public TurnTimerArmed(DiscColor c, float d, float e) { Color = c; DurationSec = d; EndTime = e; } }
    public readonly struct TurnTimedOut { public readonly DiscColor Color; public TurnTimedOut(DiscColor c) { Color = c; } }
    public readonly struct OpponentJoined { public readonly string Name; public OpponentJoined(string n) { Name = n; } }
    /// <summary>
    /// Reconnect events pair Begin with End; Succeeded or Failed comes between them.
    /// </summary>
    public readonly struct MatchingDisplayBegin { }
    /// <summary>
    /// WaitingOuter.ForceComplete publishes this when the matching display was left open.
    /// </summary>
    public readonly struct MatchingDisplayEnd { }
    public readonly struct ReconnectBegin { }
    public readonly struct ReconnectSucceeded { }
    public readonly struct ReconnectFailed { }
    public readonly struct ReconnectEnd { }
}
