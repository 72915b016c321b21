using System;

namespace Roulette.Logic;

/// <summary>
/// Pocket colours of the single-zero wheel; 0 is green, so it is neither red nor black.
/// </summary>
public static class RouletteNumbers
{
    static readonly int[] Reds = { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 };

    public static bool IsRed(int n) => Array.IndexOf(Reds, n) >= 0;

    public static bool IsBlack(int n) => n >= 1 && n <= 36 && !IsRed(n);
}
