/*
 * Game outcome: Black or White wins, a Draw, or None by default.
 */
namespace Reversi.Logic
{
    public enum WinningColor : byte
    {
        None = 0,
        Black = 1,
        White = 2,
        Draw = 3
    }
}
