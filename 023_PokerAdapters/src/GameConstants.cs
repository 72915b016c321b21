namespace Poker.Adapters
{
    /// <summary>ゲーム固有の定数。</summary>
    public static class GameConstants
    {
        /// <summary>各プレイヤーの初期チップ数。</summary>
        public const int InitialChips = 100;

        /// <summary>アンティ額。</summary>
        public const int AnteAmount = 5;

        /// <summary>最小ベット額。</summary>
        public const int MinBetChips = 1;
    }
}
