using System.Collections.Generic;

namespace Blackjack.Logic
{
    public sealed class Hand
    {
        private readonly List<Card> cards = new List<Card>();

        public IReadOnlyList<Card> Cards => cards;

        public void Add(Card card) => cards.Add(card);
        public void RemoveAt(int index) => cards.RemoveAt(index);
        public void Clear() => cards.Clear();

        /// <summary>
        /// Best total: aces count 11, and each is lowered to 1 while the total is over 21
        /// (A + A + 9 = 21, A + K + 5 = 16).
        /// </summary>
        public int Total
        {
            get
            {
                int sum = 0, aces = 0;
                foreach (var c in cards)
                {
                    sum += c.BaseValue;
                    if (c.Rank == Rank.Ace) aces++;
                }
                while (sum > 21 && aces > 0) { sum -= 10; aces--; }
                return sum;
            }
        }

        public bool IsBust => Total > 21;

        /// <summary>Two cards making 21.</summary>
        public bool IsBlackjack => cards.Count == 2 && Total == 21;
    }
}
