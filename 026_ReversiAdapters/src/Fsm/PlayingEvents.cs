/*
 * Event payloads for the Playing phase, mostly as Begin/End pairs around one presentation step.
 * ReversiPresentationFsm subscribes to each one and passes its fields to the matching PlayingOuter
 * hook, which uses the pairs to track which steps are still open. When the phase is cut short,
 * PlayingOuter.ForceComplete publishes the End half of every pair it still holds open.
 */
using Reversi.Logic;

namespace Reversi.Adapters.Fsm
{
    /// <summary>
    /// Cell is the board cell index of the placed disc; PlayingOuter keeps it with Color so that a
    /// forced close can repeat both in DiscPlaceEnd.
    /// </summary>
    public readonly struct DiscPlaceBegin { public readonly int Cell; public readonly DiscColor Color; public DiscPlaceBegin(int c, DiscColor col) { Cell = c; Color = col; } }
    public readonly struct DiscPlaceEnd { public readonly int Cell; public readonly DiscColor Color; public DiscPlaceEnd(int c, DiscColor col) { Cell = c; Color = col; } }

    public readonly struct TurnBegin { public readonly DiscColor Color; public readonly bool IsOpponent; public TurnBegin(DiscColor c, bool opponent) { Color = c; IsOpponent = opponent; } }
    /// <summary>
    /// WasPass reports whether the turn ended on a pass; a forced close always publishes false.
    /// </summary>
    public readonly struct TurnEnd   { public readonly DiscColor Color; public readonly bool WasPass; public TurnEnd(DiscColor c, bool p) { Color = c; WasPass = p; } }
    public readonly struct TurnIntroBegin { public readonly DiscColor Color; public TurnIntroBegin(DiscColor c) { Color = c; } }
    public readonly struct TurnIntroEnd   { public readonly DiscColor Color; public TurnIntroEnd(DiscColor c) { Color = c; } }

    public readonly struct InputAcceptBegin { public readonly DiscColor Color; public InputAcceptBegin(DiscColor c) { Color = c; } }
    public readonly struct InputAcceptEnd   { public readonly DiscColor Color; public InputAcceptEnd(DiscColor c) { Color = c; } }

    public readonly struct FlipChainBegin { public readonly int Count; public FlipChainBegin(int n) { Count = n; } }
    public readonly struct FlipChainEnd   { public readonly int Count; public FlipChainEnd(int n) { Count = n; } }
    public readonly struct DiscFlipBegin { public readonly int Cell; public DiscFlipBegin(int c) { Cell = c; } }
    public readonly struct DiscFlipEnd   { public readonly int Cell; public DiscFlipEnd(int c) { Cell = c; } }

    public readonly struct PassBadgeBegin { public readonly DiscColor Color; public PassBadgeBegin(DiscColor c) { Color = c; } }
    public readonly struct PassBadgeEnd   { public readonly DiscColor Color; public PassBadgeEnd(DiscColor c) { Color = c; } }
}
