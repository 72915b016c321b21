/*
 * Lists the four card suits; each trailing comment gives that member's implicit integer value.
 */
namespace Poker.Logic;

public enum Suit
{
    Spade,  // 0
    Heart,  // 1
    Diamond,// 2
    Clover  // 3
}
