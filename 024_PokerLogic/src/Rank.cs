namespace Poker.Logic;

/// <summary>
/// Numeric values are the card ranks 2–14 (Ace high), the values the server sends.
/// </summary>
public enum Rank
{
    Two = 2,
    Three,
    Four,
    Five,
    Six,
    Seven,
    Eight,
    Nine,
    Ten,
    Jack,
    Queen,
    King,
    Ace
}
