/*
 * Represents the terminal Closed phase with no inner steps: it reports "Final" as its inner name,
 * publishes PhaseEnter and PhaseExit for Closed on entry and exit, and keeps every Begin/End hook
 * and ForceComplete as the base versions.
 */
using Blackjack.Logic;
using Minigame.Shell.Fsm;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// Closed (ラウンド終端)。inner ステートは無し。
    /// <see cref="OuterStateBase{TFsm,TPhase}.ForceComplete"/> は基底をそのまま使うため override なし。
    /// </summary>
    public sealed class ClosedOuter : BlackjackOuterStateBase
    {
        public override string Name => "Closed";
        public override string CurrentInnerName => "Final";
        public override RoundPhase Phase => RoundPhase.Closed;

        public override void Enter(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Closed));
        }

        public override void Exit(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Closed));
        }
    }
}
