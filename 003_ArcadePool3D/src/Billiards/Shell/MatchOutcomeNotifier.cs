using System;

namespace Billiards.Shell
{
    /// <summary>
    /// 決着地点 → BilliardsGame の結果導線。発行側と購読側が直接参照し合わずに済むよう、
    /// 静的イベントで繋ぐ。
    ///
    /// localWon: ローカルプレイヤーが勝ったなら true。winnerLabel: 結果表示用の人間向けラベル。
    /// </summary>
    public static class MatchOutcomeNotifier
    {
        /// <summary>
        /// Static event; subscribers must remove their handler (BilliardsGame does so in OnDisable)
        /// or they outlive their scene.
        /// </summary>
        public static event Action<bool, string> OnMatchOver;

        public static void Raise(bool localWon, string winnerLabel)
            => OnMatchOver?.Invoke(localWon, winnerLabel);
    }
}
