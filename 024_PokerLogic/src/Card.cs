/*
 * An immutable card of suit and rank; Equals treats two cards as equal when both match.
 */
using System;

namespace Poker.Logic;

public readonly struct Card : IEquatable<Card>
{
    public Suit Suit { get; }
    public Rank Rank { get; }

    public Card(Suit suit, Rank rank)
    {
        Suit = suit;
        Rank = rank;
    }

    public bool Equals(Card other) => Suit == other.Suit && Rank == other.Rank;
}
