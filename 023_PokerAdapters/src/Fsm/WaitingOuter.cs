/*
 * Waiting phase state with no sub-states, whose Enter and Exit only publish the PhaseEnter and
 * PhaseExit notices for the Waiting phase.
 */
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Waiting phase outer state. No sub-states (Idle is implicit).
    /// </summary>
    public sealed class WaitingOuter : PokerOuterStateBase
    {
        public override string Name => "Waiting";
        /// <summary>
        /// A fixed name, since this phase keeps no inner state to report.
        /// </summary>
        public override string CurrentInnerName => "Idle";
        public override RoundPhase Phase => RoundPhase.Waiting;

        public override void Enter(PokerPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Waiting));
        }

        public override void Exit(PokerPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Waiting));
        }
    }
}
