/*
 * Runs the Setup phase as a fixed chain of steps. Enter opens a new round and publishes the first
 * Begin, and each forwarded End publishes the next Begin until ColorAnnounceEnd requests the
 * Playing phase. Every handler returns early unless the inner state matches its step, so duplicate
 * or out-of-order End events are dropped.
 */
namespace Reversi.Adapters.Fsm
{
    public sealed class SetupOuter : ReversiOuterStateBase
    {
        internal enum Inner { StartBadge, Cleanup, BoardIntro, InitialDiscs, ColorAnnounce, Complete }

        private Inner _inner;

        public override string Name => "Setup";
        public override ReversiPhase Phase => ReversiPhase.Setup;
        public override string CurrentInnerName => _inner.ToString();

        public override void Enter(ReversiPresentationFsm fsm)
        {
            _inner = Inner.StartBadge;
            // This is called before PhaseEnter, so listeners see RoundBegin, and any RoundEnd for
            // the previous round, ahead of the Setup entry.
            fsm.BeginNewRound();                         // 新 round 開始
            fsm.Publish(new PhaseEnter(ReversiPhase.Setup));
            fsm.Publish(new StartBadgeBegin());
        }

        public override void OnStartBadgeEnd(ReversiPresentationFsm fsm)
        {
            if (_inner != Inner.StartBadge) return;
            _inner = Inner.Cleanup;
            fsm.Publish(new BoardCleanupBegin());
        }

        public override void OnBoardCleanupEnd(ReversiPresentationFsm fsm)
        {
            if (_inner != Inner.Cleanup) return;
            _inner = Inner.BoardIntro;
            fsm.Publish(new BoardIntroBegin());
        }

        public override void OnBoardIntroEnd(ReversiPresentationFsm fsm)
        {
            if (_inner != Inner.BoardIntro) return;
            _inner = Inner.InitialDiscs;
            fsm.Publish(new InitialDiscPlaceBegin());
        }

        public override void OnInitialDiscPlaceEnd(ReversiPresentationFsm fsm)
        {
            if (_inner != Inner.InitialDiscs) return;
            _inner = Inner.ColorAnnounce;
            fsm.Publish(new ColorAnnounceBegin());
        }

        public override void OnColorAnnounceEnd(ReversiPresentationFsm fsm)
        {
            if (_inner != Inner.ColorAnnounce) return;
            _inner = Inner.Complete;
            fsm.RequestPhase(ReversiPhase.Playing);
        }

        public override void Exit(ReversiPresentationFsm fsm) => fsm.Publish(new PhaseExit(ReversiPhase.Setup));

        public override void ForceComplete(ReversiPresentationFsm fsm)
        {
            // The step is saved before being marked Complete, so if the End published below is
            // forwarded back here, its handler's guard drops it instead of starting the next step
            // or requesting Playing.
            var saved = _inner;
            _inner = Inner.Complete;
            // When the saved step is already Complete nothing is owed, so no event is published.
            switch (saved)
            {
                case Inner.StartBadge:    fsm.Publish(new StartBadgeEnd()); break;
                case Inner.Cleanup:       fsm.Publish(new BoardCleanupEnd()); break;
                case Inner.BoardIntro:    fsm.Publish(new BoardIntroEnd()); break;
                case Inner.InitialDiscs:  fsm.Publish(new InitialDiscPlaceEnd()); break;
                case Inner.ColorAnnounce: fsm.Publish(new ColorAnnounceEnd()); break;
            }
        }
    }
}
