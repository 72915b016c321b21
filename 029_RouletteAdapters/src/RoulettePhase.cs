namespace Roulette.Adapters
{
    /// <summary>
    /// Phases of a roulette round.
    /// </summary>
    public enum RoulettePhase
    {
        /// <summary>
        /// Values are implicit from declaration order; reordering renumbers every member.
        /// </summary>
        Waiting,
        Betting,
        Spinning,
        Payout,
        Intermission,
        Closed,
    }
}
