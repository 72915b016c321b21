namespace Billiards.Shell
{
    /// <summary>
    /// 対 AI 戦の **連勝数** の単一発行元。ユーザーの勝ち 1 回ごとに +1 し、
    /// 結果遷移やメニューからの起動時に Reset する。
    /// </summary>
    public static class BilliardsWinStreak
    {
        /// <summary>
        /// Static, so the count survives scene loads until Reset; no upper bound is applied.
        /// </summary>
        public static int Wins { get; private set; }

        public static void AddWin() => Wins++;

        public static void Reset() => Wins = 0;
    }
}
