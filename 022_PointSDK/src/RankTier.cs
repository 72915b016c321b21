/// <summary>
/// Rank tiers from lowest (F) to highest (SS).
/// </summary>
public enum RankTier
{
    F = 0,
    E = 1,
    D = 2,
    C = 3,
    B = 4,
    A = 5,
    S = 6,
    SS = 7,
}
