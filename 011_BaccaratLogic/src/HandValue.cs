/*
 * Computes baccarat hand totals by adding each card's BaccaratValue and keeping the last digit. It
 * can total all cards or only a leading prefix. A two-card total of 8 or 9 counts as a natural.
 */
using System.Collections.Generic;

namespace Baccarat.Logic
{
    /// <summary>バカラ式手札の加算値 0～9、10 以上の和は下 1 桁。</summary>
    public static class HandValue
    {
        public static int Sum(IReadOnlyList<Card> cards)
        {
            // A null or empty hand totals 0.
            if (cards == null || cards.Count == 0)
                return 0;
            int sum = 0;
            for (int i = 0; i < cards.Count; i++)
                sum += cards[i].BaccaratValue;
            // Only the last digit counts. For example, 7 and 6 sum to 13 and give 3.
            return sum % 10;
        }

        /// <summary>先頭 <paramref name="takeCount"/> 枚のみで加算。</summary>
        public static int Sum(IReadOnlyList<Card> cards, int takeCount)
        {
            if (cards == null || takeCount <= 0)
                return 0;
            // A takeCount larger than the hand is clamped. For example, takeCount 3 on a two-card
            // hand sums both cards.
            int n = takeCount < cards.Count ? takeCount : cards.Count;
            int sum = 0;
            for (int i = 0; i < n; i++)
                sum += cards[i].BaccaratValue;
            return sum % 10;
        }

        /// <summary>最初の 2 枚の加算値が 8 または 9 か（ナチュラル）。</summary>
        public static bool IsNatural(IReadOnlyList<Card> initialTwoCards)
        {
            // Any count other than exactly two is never a natural, even if its total is 8 or 9.
            if (initialTwoCards == null || initialTwoCards.Count != 2)
                return false;
            int v = Sum(initialTwoCards);
            return v == 8 || v == 9;
        }
    }
}
