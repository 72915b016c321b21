using Minigame.Shell.Boundary;

namespace Poker.Adapters
{
    /// <summary>
    /// SessionResultBase implementation for poker sessions.
    /// Gain = FinalChips - 100, never below 0.
    /// </summary>
    public sealed class SessionResult : SessionResultBase
    {
        public int FinalChips { get; }
        public int RoundsPlayed { get; }
        public override bool IsPvp { get; }

        /// <summary>
        /// 結束原因. 默認 Unknown 表示無法判定.
        /// </summary>
        public SessionEndReason EndReason { get; }
        /// <summary>
        /// Only chips above 100 count as gain. Example: 130 final chips gives 30, while 100 or 70
        /// gives 0.
        /// </summary>
        public override int Gain => System.Math.Max(0, FinalChips - GameConstants.InitialChips);

        /// <summary>
        /// The end reason defaults to Unknown when the caller cannot tell why the session ended.
        /// </summary>
        public SessionResult(int finalChips, int roundsPlayed, bool isPvp, SessionEndReason endReason = SessionEndReason.Unknown)
        {
            FinalChips = finalChips;
            RoundsPlayed = roundsPlayed;
            IsPvp = isPvp;
            EndReason = endReason;
        }
    }
}
