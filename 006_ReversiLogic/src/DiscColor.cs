/*
 * Disc colors, where None is the zero default meaning no disc.
 */
namespace Reversi.Logic
{
    public enum DiscColor : byte
    {
        None = 0,
        Black = 1,
        White = 2
    }
}
