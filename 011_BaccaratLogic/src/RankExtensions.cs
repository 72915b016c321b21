/*
 * Maps each Rank to its baccarat points. Two through Nine use their enum number, which equals
 * their pip count because Ace is declared as 1.
 */
namespace Baccarat.Logic
{
    /// <summary>カードの数値を Baccarat のルールに当てはめ（Ace=1、10/J/Q/K=0、2～9 はランクそのまま）。</summary>
    public static class RankExtensions
    {
        public static int BaccaratValue(this Rank rank) =>
            rank switch
            {
                Rank.Ace => 1,
                Rank.Ten or Rank.Jack or Rank.Queen or Rank.King => 0,
                _ => (int)rank,
            };
    }
}
