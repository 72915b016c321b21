namespace Reversi.Adapters.Fsm
{
    public sealed class ShowdownOuter : ReversiOuterStateBase
    {
        /// <summary>
        /// Showdown steps: the count reveal, then the winner badge; Complete is set on a normal
        /// finish or by ForceComplete.
        /// </summary>
        internal enum Inner { CountReveal, WinnerBadge, Complete }

        private Inner _inner;
        /// <summary>Showdown#1 Begin pair を ForceComplete 対応で閉じるためのフラグ。</summary>
        private bool _showdownOpen = false;

        public override string Name => "Showdown";
        public override ReversiPhase Phase => ReversiPhase.Showdown;
        public override string CurrentInnerName => _inner.ToString();

        public override void Enter(ReversiPresentationFsm fsm)
        {
            _inner = Inner.CountReveal;
            _showdownOpen = true;
            fsm.Publish(new PhaseEnter(ReversiPhase.Showdown));
            fsm.Publish(new ShowdownBegin());   // Showdown#1
            fsm.Publish(new CountRevealBegin());
        }

        public override void OnCountRevealEnd(ReversiPresentationFsm fsm, int black, int white)
        {
            if (_inner != Inner.CountReveal) return;
            _inner = Inner.WinnerBadge;
            // Winner index 0 means black, 1 means white, -1 a draw; for example 40 to 24 gives 0
            // and 32 to 32 gives -1.
            _winner = black > white ? 0 : (white > black ? 1 : -1);
            fsm.Publish(new WinnerBadgeBegin(_winner));
        }

        /// <summary>
        /// Stays -1 until counts are revealed; ForceComplete in WinnerBadge reuses it.
        /// </summary>
        private int _winner = -1;

        public override void OnWinnerBadgeEnd(ReversiPresentationFsm fsm, int winner)
        {
            if (_inner != Inner.WinnerBadge) return;
            _inner = Inner.Complete;
            _showdownOpen = false;
            fsm.Publish(new ShowdownEnd());     // Showdown#1 End pair
            fsm.RequestPhase(ReversiPhase.Intermission);
        }

        public override void Exit(ReversiPresentationFsm fsm) => fsm.Publish(new PhaseExit(ReversiPhase.Showdown));

        /// <summary>
        /// 中断 / sync 巻き戻し時に scene handler の active coroutine を停止させ、
        /// scene が "終了済" 状態に戻ることを保証する。
        /// 具体的には:
        /// 1. inner の Begin event に対して対応する End を発火
        ///    (例: CountReveal 残存なら CountReveal.End を発火、Winner Badge 残存なら WinnerBadge.End を発火)
        /// 2. Showdown#1 が開いていれば ShowdownEnd を発火
        /// </summary>
        public override void ForceComplete(ReversiPresentationFsm fsm)
        {
            var savedInner = _inner;
            bool savedShowdown = _showdownOpen;
            // Both flags are cleared before publishing, so re-entrant End handlers fail their
            // guards and ShowdownEnd cannot go out twice.
            _inner = Inner.Complete;
            _showdownOpen = false;
            switch (savedInner)
            {
                case Inner.CountReveal:
                    // 残存 inner が CountReveal なら、counts=0 で END を発火して scene 終了状態に戻る
                    fsm.Publish(new CountRevealEnd(0, 0));
                    break;
                case Inner.WinnerBadge:
                    // Winner Badge 中なら、記録済み winner で END を発火
                    fsm.Publish(new WinnerBadgeEnd(_winner));
                    break;
            }
            // Published after the inner End, so the outer pair closes last.
            if (savedShowdown) fsm.Publish(new ShowdownEnd());// Showdown#1 End pair を補償
        }
    }
}
