/*
 * Defines view-side data objects. RemotePlayerView mirrors another player's seat, chips, bet, turn
 * flags and round outcome, with a parallel set of fields and a second Hand for a split.
 * SessionResult carries the totals reported when a session ends.
 */
using Blackjack.Logic;

namespace Blackjack.Adapters
{
    // ---- サーバ状態を View 側に公開するための DTO ----

    /// <summary>
    /// 他プレイヤーの View 用プレビュー情報。ローカル Player を真似た最小限の構造。
    /// </summary>
    public sealed class RemotePlayerView
    {
        public string SessionId { get; set; }
        public string Name { get; set; }
        public int SeatIndex { get; set; }
        public int Chips { get; set; }
        public int CurrentBet { get; set; }
        public bool BetLocked { get; set; }
        public bool IsStanding { get; set; }
        public bool IsBust { get; set; }
        public RoundResult RoundResult { get; set; }
        public int RoundDelta { get; set; }

        // split 対応: 第2手のフィールド。
        // split 未発生なら HasSplit=false / SplitHand.Cards.Count=0。
        public int SplitBet { get; set; }
        public bool SplitIsStanding { get; set; }
        public bool SplitIsBust { get; set; }
        public RoundResult SplitRoundResult { get; set; }
        public int SplitRoundDelta { get; set; }

        public Hand Hand { get; } = new Hand();
        public Hand SplitHand { get; } = new Hand();

        /// <summary>
        /// Derived from the split hand's cards, so an empty SplitHand means no split and there is
        /// no separate flag to keep in step.
        /// </summary>
        public bool HasSplit => SplitHand.Cards.Count > 0;
    }

    public sealed class SessionResult : Minigame.Shell.Boundary.SessionResultBase
    {
        public int FinalChips { get; }
        public int RoundsPlayed { get; }
        public override bool IsPvp { get; }

        /// <summary>
        /// Only chips above GameConstants.InitialChips count as gain; finishing at or below the
        /// starting stack gives 0.
        /// </summary>
        public override int Gain => System.Math.Max(0, FinalChips - GameConstants.InitialChips);

        public SessionResult(int finalChips, int roundsPlayed, bool isPvp)
        {
            FinalChips = finalChips;
            RoundsPlayed = roundsPlayed;
            IsPvp = isPvp;
        }
    }
}
