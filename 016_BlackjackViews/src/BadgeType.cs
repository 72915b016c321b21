namespace Blackjack.Views
{
    /// <summary>
    /// プレイヤーに表示するバッジの種類。
    /// </summary>
    public enum BadgeType
    {
        None,       // 非表示
        Win,        // 勝利
        Lose,       // 敗北
        Bust,       // 21超過
        /// <summary>
        /// Used when a turn ends without going over 21.
        /// </summary>
        TurnEnd,    // 非バスト終了
        Push,       // ドロー
        Blackjack,  // ブラックジャック
        Nice21,     // 21ぴったり完了
        Thinking,   // CPU/DEALER の思考中
    }
}
