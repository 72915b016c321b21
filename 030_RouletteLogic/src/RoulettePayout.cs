/*
 * Maps each bet type to its payout multiplier and the set of numbers it covers, then settles bets
 * against a winning number. A bet wins only if that number is in the set built from its type and
 * target.
 */
using System;
using System.Collections.Generic;

namespace Roulette.Logic;

public static class RoulettePayout
{
    /// <summary>
    /// Unknown types map to 0, but WinningNumbers also returns an empty set for them, so they never
    /// win.
    /// </summary>
    public static int PayoutMultiplier(BetType t) => t switch
    {
        BetType.Straight => 35,
        BetType.Split => 17,
        BetType.Street => 11,
        BetType.Corner => 8,
        BetType.Line => 5,
        BetType.Column => 2,
        BetType.Dozen => 2,
        BetType.Red => 1,
        BetType.Black => 1,
        BetType.Even => 1,
        BetType.Odd => 1,
        BetType.Low => 1,
        BetType.High => 1,
        _ => 0
    };

    public static List<int> WinningNumbers(BetType type, int target)
    {
        var nums = new List<int>();
        switch (type)
        {
            case BetType.Straight:
                nums.Add(target);
                break;

            case BetType.Split:
                // Two numbers share one int, the first in bits 6 to 11 and the second in bits 0 to
                // 5; target 68 (1<<6 | 4) gives {1, 4}.
                nums.Add((target >> 6) & 0x3F);
                nums.Add(target & 0x3F);
                break;

            case BetType.Street:
                // Target is a zero-based row, so target 2 covers 7, 8, 9.
                int streetStart = target * 3 + 1;
                nums.Add(streetStart);
                nums.Add(streetStart + 1);
                nums.Add(streetStart + 2);
                break;

            case BetType.Corner:
                // Target is the block's top-left number: 5 covers 5, 6, 8, 9.
                nums.Add(target);
                nums.Add(target + 1);
                nums.Add(target + 3);
                nums.Add(target + 4);
                break;

            case BetType.Line:
                // Two adjacent rows starting at the target row: target 1 covers 4 through 9.
                int lineStart = target * 3 + 1;
                for (int i = 0; i < 6; i++) nums.Add(lineStart + i);
                break;

            case BetType.Column:
                for (int n = 1; n <= 36; n++)
                {
                    // Maps numbers to columns 0, 1, 2: 1 goes to 0, 2 to 1, 36 to 2.
                    int col = n % 3 == 0 ? 2 : (n % 3 - 1);
                    if (col == target) nums.Add(n);
                }
                break;

            case BetType.Dozen:
                // Target 0 to 2 selects a dozen; target 1 covers 13 through 24.
                for (int n = target * 12 + 1; n <= (target + 1) * 12; n++) nums.Add(n);
                break;

            case BetType.Red:
                for (int n = 1; n <= 36; n++)
                    if (RouletteNumbers.IsRed(n)) nums.Add(n);
                break;

            case BetType.Black:
                for (int n = 1; n <= 36; n++)
                    if (RouletteNumbers.IsBlack(n)) nums.Add(n);
                break;

            case BetType.Even:
                for (int n = 2; n <= 36; n += 2) nums.Add(n);
                break;

            case BetType.Odd:
                for (int n = 1; n <= 36; n += 2) nums.Add(n);
                break;

            case BetType.Low:
                for (int n = 1; n <= 18; n++) nums.Add(n);
                break;

            case BetType.High:
                for (int n = 19; n <= 36; n++) nums.Add(n);
                break;
        }
        return nums;
    }

    public static bool BetWins(in Bet bet, int win)
    {
        var nums = WinningNumbers(bet.Type, bet.Target);
        return nums.Contains(win);
    }

    public static int ResolveBets(IEnumerable<Bet> bets, int win)
    {
        int profit = 0;
        foreach (var bet in bets)
        {
            var nums = WinningNumbers(bet.Type, bet.Target);
            if (nums.Contains(win))
            {
                // The payout includes the returned stake, so a stake of 10 on Straight adds 360.
                // Losing bets subtract nothing, so the sum is total returned rather than net.
                int payout = bet.Amount * (PayoutMultiplier(bet.Type) + 1);
                profit += payout;
            }
        }
        return profit;
    }
}
