/*
 * Plain data for one other seat. The session overwrites every field from the schema on each state
 * update and reuses the same instance per sid until that sid disappears.
 */
namespace Baccarat.Adapters
{
    /// <summary>
    /// 他人座位的客户端镜像（由 session 在每次 state 同步时刷新）。
    /// </summary>
    public sealed class RemotePlayerView
    {
        public string SessionId { get; set; } = "";
        public string Name { get; set; } = "";
        public int SeatIndex { get; set; }
        public int Chips { get; set; }
        public int BetPlayer { get; set; }
        public int BetBanker { get; set; }
        public int BetTie { get; set; }
        public int RoundDelta { get; set; }
        public bool IsVacant { get; set; }
        public bool BustedOut { get; set; }
        public int TotalWagered => BetPlayer + BetBanker + BetTie;
    }
}
