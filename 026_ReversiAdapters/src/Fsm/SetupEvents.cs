/*
 * Phase entry and exit markers, which the Waiting, Setup, Playing and Showdown outers publish on
 * Enter and Exit, plus the Setup step pairs. SetupOuter publishes each Begin, and the matching
 * End, once forwarded back, moves it to the next step.
 */
namespace Reversi.Adapters.Fsm
{
    public readonly struct PhaseEnter { public readonly ReversiPhase Phase; public PhaseEnter(ReversiPhase p) { Phase = p; } }
    public readonly struct PhaseExit  { public readonly ReversiPhase Phase; public PhaseExit(ReversiPhase p) { Phase = p; } }
    public readonly struct BoardCleanupBegin { }
    public readonly struct BoardCleanupEnd { }
    public readonly struct BoardIntroBegin { }
    public readonly struct BoardIntroEnd { }
    public readonly struct ColorAnnounceBegin { }
    public readonly struct ColorAnnounceEnd { }
    public readonly struct InitialDiscPlaceBegin { }
    public readonly struct InitialDiscPlaceEnd { }
    public readonly struct StartBadgeBegin { }
    public readonly struct StartBadgeEnd { }
}
