/*
 * Holds compile-time rule limits for starting chips and per-side bet size.
 */
namespace Baccarat.Adapters
{
    /// <summary>限定ルール（仕様『バカラルール』§ 5）の参照定数。</summary>
    public static class GameConstants
    {
        public const int InitialChips = 100;
        public const int MinBet = 1;
        public const int MaxBetPerSide = 50;
    }
}
