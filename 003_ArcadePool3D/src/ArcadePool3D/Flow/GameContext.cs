/*
 * Shared state for one match: the rule resolvers reach GameControl through Control, and
 * OutcomeResolver writes LocalWon and WinnerLabel when a game ends.
 */
using ArcadePool3D.Flow.Match;
using ArcadePool3D.Flow.Rules;
using UnityEngine;

namespace ArcadePool3D.Flow
{
    /// <summary>
    /// 1 局分の共有状態。GameControl・座席構成・各 Resolver と勝敗結果をまとめて持つ。
    /// </summary>
    public class GameContext
    {
        public GameControl Control;

        /// <summary>座席 0/1 の構成。</summary>
        public MatchContext Match;

        public Flow.Rules.TurnResolver Turn;
        public Flow.Rules.OutcomeResolver Outcome;
        public Flow.Rules.BallResolver Ball;
        public bool LocalWon;
        public string WinnerLabel = "";

        /// <summary>
        /// Returns the same object as Control, typed as MonoBehaviour, and is null while Control is
        /// unset.
        /// </summary>
        public MonoBehaviour Runner => Control;
    }
}
