using Blackjack.Logic;

namespace Blackjack.Adapters
{
    /// <summary>
    /// 定数 / 固定値の置き場。
    /// 残存は InitialChips (= 初期 chips 値) のみ。
    /// </summary>
    public static class GameConstants
    {
        /// <summary>
        /// Initial chip count; the server-side value is not changed by this constant.
        /// </summary>
        public const int InitialChips = 100;
    }
}
