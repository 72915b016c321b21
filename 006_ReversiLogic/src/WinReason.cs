/*
 * Reasons a result can carry: Score, Forfeit, or None by default.
 */
namespace Reversi.Logic
{
    public enum WinReason : byte
    {
        None = 0,
        Score = 1,
        Forfeit = 2
    }
}
