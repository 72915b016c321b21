/*
 * Lists the outcomes of a round, and Pending is the default zero value.
 */
namespace Poker.Logic;

public enum RoundResult
{
    Pending,
    Win,
    Lose,
    Tie,
    Folded,
    Push,
    Blackjack
}
