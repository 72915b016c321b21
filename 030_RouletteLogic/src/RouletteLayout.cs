/*
 * Defines the kinds of roulette bet and an immutable bet value holding its type, target and stake,
 * with fields laid out in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace Roulette.Logic;

public enum BetType
{
    Straight,
    Split,
    Street,
    Corner,
    Line,
    Column,
    Dozen,
    Red,
    Black,
    Even,
    Odd,
    Low,
    High
}

[StructLayout(LayoutKind.Sequential)]
public readonly struct Bet
{
    public readonly BetType Type;
    /// <summary>
    /// Meaning depends on Type: a number, a packed pair, a zero-based row, column or dozen index,
    /// or unused for the even-money bets.
    /// </summary>
    public readonly int Target;
    public readonly int Amount;

    public Bet(BetType type, int target, int amount)
    {
        Type = type;
        Target = target;
        Amount = amount;
    }
}
