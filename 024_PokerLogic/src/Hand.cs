/*
 * Holds a hand's cards in the order they were added; the list starts sized for five.
 */
using System.Collections.Generic;

namespace Poker.Logic;

public sealed class Hand
{
    private readonly List<Card> cards = new List<Card>(5);

    public IReadOnlyList<Card> Cards => cards;

    public void Add(Card card) => cards.Add(card);
    public void Clear() => cards.Clear();
}
