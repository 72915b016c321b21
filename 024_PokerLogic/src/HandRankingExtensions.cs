/*
 * Gives each hand ranking a readable label for display, with one switch arm per named ranking.
 */
namespace Poker.Logic;

public static class HandRankingExtensions
{
    /// <summary>
    /// Any other value, such as an integer cast to HandRanking, falls to the discard arm and
    /// returns a dash instead of throwing.
    /// </summary>
    public static string DisplayName(this HandRanking rank) => rank switch
    {
        HandRanking.RoyalFlush    => "Royal Flush",
        HandRanking.StraightFlush => "Straight Flush",
        HandRanking.FourOfAKind   => "Four of a Kind",
        HandRanking.FullHouse     => "Full House",
        HandRanking.Flush         => "Flush",
        HandRanking.Straight      => "Straight",
        HandRanking.ThreeOfAKind  => "Three of a Kind",
        HandRanking.TwoPair       => "Two Pair",
        HandRanking.Pair          => "Pair",
        HandRanking.HighCard      => "High Card",
        _                         => "—"
    };
}
