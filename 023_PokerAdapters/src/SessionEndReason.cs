namespace Poker.Adapters
{
    /// <summary>Session 終了の理由 (UI 表示分岐用)。</summary>
    public enum SessionEndReason
    {
        /// <summary>
        /// Zero is the default when no reason has been set.
        /// </summary>
        Unknown = 0,
        SelfBustedOut,
        OpponentsAllBusted,
        Disconnected,
    }
}
