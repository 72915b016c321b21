/*
 * An immutable playing card of suit and rank, whose Baccarat point value is taken from its rank's
 * extension method.
 */
namespace Baccarat.Logic
{
    public readonly struct Card
    {
        public readonly Suit Suit;
        public readonly Rank Rank;

        public Card(Suit suit, Rank rank)
        {
            Suit = suit;
            Rank = rank;
        }

        /// <summary>バカラ式の点数（<see cref="RankExtensions.BaccaratValue"/>）。</summary>
        public int BaccaratValue => Rank.BaccaratValue();
    }
}
