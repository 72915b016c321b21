/*
 * Converts between (x, y) board coordinates and a single cell index stored row by row, and checks
 * either form for range.
 */
namespace Reversi.Logic
{
    public static class BoardIndex
    {
        public const int Width = 8;
        public const int CellCount = Width * Width;

        public static int ToCell(int x, int y)
        {
            // For example, (3, 2) gives 2 * 8 + 3 = 19, and X and Y reverse it: 19 % 8 = 3, 19 / 8
            // = 2.
            return y * Width + x;
        }

        public static int X(int cell)
        {
            return cell % Width;
        }

        public static int Y(int cell)
        {
            return cell / Width;
        }

        public static bool InBounds(int x, int y)
        {
            // Check this before ToCell, because x = 8, y = 0 yields the valid cell 8 on the next
            // row.
            return x >= 0 && x < Width && y >= 0 && y < Width;
        }

        public static bool IsValidCell(int cell)
        {
            return cell >= 0 && cell < CellCount;
        }
    }
}
