namespace Poker.Logic;

/// <summary>
/// Numeric values are the server's handRank codes: 0 = no ranking yet, 1 = HighCard … 10 = RoyalFlush.
/// </summary>
public enum HandRanking
{
    None,
    HighCard,
    Pair,
    TwoPair,
    ThreeOfAKind,
    Straight,
    Flush,
    FullHouse,
    FourOfAKind,
    StraightFlush,
    RoyalFlush
}
