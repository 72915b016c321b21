/*
 * Showdown payloads. ShowdownOuter sets Winner to 0 when black has more discs, to 1 when white
 * does and to -1 on a tie, and a forced close reports CountRevealEnd with zero counts.
 */
namespace Reversi.Adapters.Fsm
{
    public readonly struct CountRevealEnd { public readonly int Black; public readonly int White; public CountRevealEnd(int b, int w) { Black = b; White = w; } }
    public readonly struct WinnerBadgeBegin { public readonly int Winner; public WinnerBadgeBegin(int w) { Winner = w; } }
    public readonly struct WinnerBadgeEnd   { public readonly int Winner; public WinnerBadgeEnd(int w)   { Winner = w; } }
    public readonly struct ShowdownBegin { }
    public readonly struct ShowdownEnd { }
    public readonly struct CountRevealBegin { }
}
