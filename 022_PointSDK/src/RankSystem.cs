/// <summary>
/// RP（Rank Points）計算モジュール。
/// Launcher 側の判定結果と**整合した同じ式**を Unity 内で再計算したい時に使う薄いユーティリティ。
///
/// 実数値の SOT は Launcher の SQLite（<c>player.rank_points</c>）。Unity 側は
/// ReportMatchResult のレスポンスに入る <c>rankPoints</c> / <c>rankTier</c> /
/// <c>rankDelta</c> をそのまま表示すれば十分で、本クラスは UI のプレビュー
/// （例: 現在の RP から ±何 RP か、次ティアは何か）やランキング画面の並び順など
/// 補助用途で使う。
///
/// Tier（Rank）の意味を覆すような乱暴なカスタマイズはしないこと：
/// Launcher と Unity の表示がズレる（例: 倍率の違いで RP が食い違う）のを防ぐため、
/// この定数群は Launcher 側の値と必ず同期を取ったまま編集すること。
/// </summary>
public static class RankSystem
{
    // ──────────── 定数 ────────────

    public const int INITIAL_RANK_POINTS = 600;
    public const int MIN_RANK_POINTS     = 0;

    // ティア閾値（この点数以上で対応する tier に入る、境界は含む）
    //   tier:      F    E    D    C    B    A    S    SSS
    //   threshold: 0   50  250  600  1100 1600 2200 3000
    private static readonly int[] Thresholds =
    {
        0, 50, 250, 600, 1100, 1600, 2200, 3000
    };

    // 基本勝利 RP（常時この値が付く）。
    //   tier:   F   E   D   C   B   A   S  SSS
    //   +W:    50  45  40  35  28  22  18  15
    private static readonly int[] WinPoints =
    {
        50, 45, 40, 35, 28, 22, 18, 15
    };

    // 敗北 RP（常時この値が引かれる）。ゼロ未満には落とさない（下限 0）。
    //   tier:   F   E   D   C   B   A   S  SSS
    //   -L:     3   5   8  10  12  15  18  20
    private static readonly int[] LosePoints =
    {
        3, 5, 8, 10, 12, 15, 18, 20
    };

    // ──────────── API ────────────

    /// <summary>この RP で到達しているティア（0=F ... 7=SSS）を返す。</summary>
    public static RankTier GetTier(int rankPoints)
    {
        // The scan runs from the highest threshold down, so the first hit is the highest tier
        // reached. Boundaries are inclusive: 1100 gives B, 1099 gives C.
        for (int i = Thresholds.Length - 1; i >= 0; i--)
        {
            if (rankPoints >= Thresholds[i])
                return (RankTier)i;
        }
        // This is reached only for negative RP, because Thresholds[0] is 0.
        return RankTier.F;
    }

    public static string GetTierName(RankTier tier) => tier.ToString();

    public static string GetTierName(int rankPoints)
        => GetTierName(GetTier(rankPoints));

    /// <summary>
    /// 勝利時に展開される RP 変動幅を計算し、加算後の RP を返す。
    /// 基本勝利 RP は常時付く。
    /// </summary>
    public static int ApplyWin(int currentRankPoints)
    {
        RankTier tier = GetTier(currentRankPoints);
        // The bonus is taken from the tier before the win, and the result may cross a boundary.
        // For example, 590 (D) + 40 = 630, which is C.
        return currentRankPoints + WinPoints[(int)tier];
    }

    /// <summary>
    /// 敗北時に展開される RP 変動幅を計算し、減算後の RP を返す。
    /// ゼロ未満には落とさず <see cref="MIN_RANK_POINTS"/> でクランプする。
    /// </summary>
    public static int ApplyLoss(int currentRankPoints)
    {
        RankTier tier = GetTier(currentRankPoints);
        // The penalty also uses the pre-match tier. For example, 600 (C) - 10 = 590, which drops
        // to D.
        int next = currentRankPoints - LosePoints[(int)tier];
        // For example, 2 RP in F gives 2 - 3 = -1, which is clamped to 0.
        return next < MIN_RANK_POINTS ? MIN_RANK_POINTS : next;
    }

    /// <summary>「この RP でこの tier にいる時の勝利加算幅」を返す（UI プレビュー用）。</summary>
    public static int GetWinDelta(int rankPoints)
        => WinPoints[(int)GetTier(rankPoints)];

    /// <summary>「この RP でこの tier にいる時の敗北減算幅」を返す（UI プレビュー用）。</summary>
    public static int GetLossDelta(int rankPoints)
        => LosePoints[(int)GetTier(rankPoints)];
}
