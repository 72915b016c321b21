/*
 * An immutable end-of-session record built by the session's ending paths. It stores the final
 * chips, the round index and the end reason, and derives Gain from the final chips.
 */
using System;
using Minigame.Shell.Boundary;

namespace Baccarat.Adapters
{
    /// <summary>
    /// 会话终局结果。Gain 沿用 Shell 的底注差约定（底注固定 100）。
    /// </summary>
    public sealed class SessionResult : SessionResultBase
    {
        public int FinalChips { get; }
        public int RoundsPlayed { get; }
        public override bool IsPvp { get; }
        public SessionEndReason EndReason { get; }

        /// <summary>
        /// For example, finishing 30 above the initial chips gives 30. Finishing at or below the
        /// initial amount gives 0.
        /// </summary>
        public override int Gain => Math.Max(0, FinalChips - GameConstants.InitialChips);

        public SessionResult(int finalChips, int roundsPlayed, bool isPvp, SessionEndReason endReason = SessionEndReason.Unknown)
        {
            FinalChips = finalChips;
            RoundsPlayed = roundsPlayed;
            IsPvp = isPvp;
            EndReason = endReason;
        }
    }
}
