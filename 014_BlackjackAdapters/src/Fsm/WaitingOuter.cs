using Blackjack.Logic;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// Wait Outer state — 初期 Outer (server phase = WaitingForPlayers)。
    ///
    /// Inner は細分化していない。
    /// </summary>
    public sealed class WaitingOuter : BlackjackOuterStateBase
    {
        public override string Name => "Waiting";
        /// <summary>
        /// The state is not subdivided, so a fixed name is returned.
        /// </summary>
        public override string CurrentInnerName => "Idle";
        // server 側 WaitingForPlayers phase と字面一致。
        public override RoundPhase Phase => RoundPhase.WaitingForPlayers;

        public override void Enter(BlackjackPresentationFsm fsm)
        {
            // Entry and exit only publish phase events; this state holds no inner state.
            fsm.Publish(new PhaseEnter(RoundPhase.WaitingForPlayers));
        }
        public override void Exit(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.WaitingForPlayers));
        }
    }
}
