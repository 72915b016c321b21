/*
 * Mutable record of one player's state with no logic of its own: each property is set from outside
 * except Hand, a get-only property created with the view.
 */
using Colyseus.Schema;
using Poker.Adapters.Schema;
using Poker.Logic;

namespace Poker.Adapters
{
    /// <summary>
    /// 玩家視圖 — 不分本地/遠端. 由鏡像後的 PlayerSchema 資料寫入.
    /// </summary>
    public sealed class RemotePlayerView
    {
        public string SessionId { get; set; }
        public string Name { get; set; }
        public int SeatIndex { get; set; }
        public bool IsNpc { get; set; }
        public Hand Hand { get; } = new Hand();
        public int Chips { get; set; }
        public int CurrentBet { get; set; }
        public int TotalBet { get; set; }
        public bool Folded { get; set; }
        public bool AllIn { get; set; }
        public RoundResult RoundResult { get; set; }
        public int RoundDelta { get; set; }
        public HandRanking HandRank { get; set; }
        public string HandDescription { get; set; } = "";
        public byte DiscardMask { get; set; }
        public bool DrawDecided { get; set; }
        public string DecisionType { get; set; } = "";
        public int DecisionDurationMs { get; set; }
        /// <summary>
        /// Held as one long, while the player schema sends this time as two uint32 halves.
        /// </summary>
        public long DecisionStartedAtMs { get; set; }
    }
}
