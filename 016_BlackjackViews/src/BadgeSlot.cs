namespace Blackjack.Views
{
    /// <summary>
    /// プレイヤー UI 上部の3つのバッジスロット。
    /// </summary>
    public enum BadgeSlot
    {
        /// <summary>
        /// Each slot holds a separate badge, so a result, a role and a state can show at once.
        /// </summary>
        Result,   // CLEAR / BUST / BLACKJACK系
        Role,     // DEALER / CPU など
        State,    // END / THINKING など
    }
}
