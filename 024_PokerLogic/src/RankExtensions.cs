namespace Poker.Logic;

public static class RankExtensions
{
    /// <summary>Ace is 11; J/Q/K are 10; every other rank equals its enum value.</summary>
    public static int BaseValue(this Rank rank) => rank switch
    {
        Rank.Ace => 11,
        Rank.Jack or Rank.Queen or Rank.King => 10,
        _ => (int)rank
    };
}
