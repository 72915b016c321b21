namespace Blackjack.Logic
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

        /// <summary>
        /// Ace counts 11 here; Hand.Total lowers aces to 1 while the total is over 21.
        /// </summary>
        public int BaseValue =>
            Rank switch
            {
                Rank.Ace => 11,
                Rank.Ten or Rank.Jack or Rank.Queen or Rank.King => 10,
                _ => (int)Rank,
            };

        public override string ToString() => $"{Rank} of {Suit}";
    }
}
