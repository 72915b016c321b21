/*
 * Declares one virtual hook per forwarded event, each empty by default. An outer state overrides
 * only the events of its own phase, and any other event that reaches it does nothing.
 * ReversiPresentationFsm calls these hooks on its current outer when the matching bus event
 * arrives, passing on the event's fields.
 */
using Minigame.Shell.Fsm;
using Reversi.Logic;

namespace Reversi.Adapters.Fsm
{
    /// <summary>
    /// Reversi 用 OuterStateBase (共通の基底を拡張、型引数を DiscColor 等用に specialize)。
    /// シーン非依存、純粋な FSM 状態。
    /// </summary>
    public abstract class ReversiOuterStateBase : OuterStateBase<ReversiPresentationFsm, ReversiPhase>
    {
        /// <summary>
        /// The Waiting hook comes first, then the Setup hooks, one per End event; SetupOuter
        /// advances through start badge, cleanup, board intro, initial discs and color announce
        /// from these.
        /// </summary>
        public virtual void OnMatchingDisplayBegin(ReversiPresentationFsm fsm) { }
        public virtual void OnStartBadgeEnd(ReversiPresentationFsm fsm) { }
        public virtual void OnBoardCleanupEnd(ReversiPresentationFsm fsm) { }
        public virtual void OnBoardIntroEnd(ReversiPresentationFsm fsm) { }
        public virtual void OnInitialDiscPlaceEnd(ReversiPresentationFsm fsm) { }
        public virtual void OnColorAnnounceEnd(ReversiPresentationFsm fsm) { }

        /// <summary>
        /// Playing hooks receive both the Begin and the End events so that PlayingOuter can track
        /// open steps.
        /// </summary>
        public virtual void OnTurnBegin(ReversiPresentationFsm fsm, DiscColor color, bool isOpponent) { }
        public virtual void OnTurnIntroBegin(ReversiPresentationFsm fsm, DiscColor color) { }
        public virtual void OnTurnIntroEnd(ReversiPresentationFsm fsm, DiscColor color) { }
        public virtual void OnInputAcceptBegin(ReversiPresentationFsm fsm, DiscColor color) { }
        public virtual void OnInputAcceptEnd(ReversiPresentationFsm fsm, DiscColor color) { }
        public virtual void OnDiscPlaceBegin(ReversiPresentationFsm fsm, int cell, DiscColor color) { }
        public virtual void OnDiscPlaceEnd(ReversiPresentationFsm fsm, int cell, DiscColor color) { }
        public virtual void OnFlipChainBegin(ReversiPresentationFsm fsm, int count) { }
        public virtual void OnDiscFlipBegin(ReversiPresentationFsm fsm, int cell) { }
        public virtual void OnDiscFlipEnd(ReversiPresentationFsm fsm, int cell) { }
        public virtual void OnFlipChainEnd(ReversiPresentationFsm fsm, int count) { }
        public virtual void OnPassBadgeBegin(ReversiPresentationFsm fsm, DiscColor color) { }
        public virtual void OnPassBadgeEnd(ReversiPresentationFsm fsm, DiscColor color) { }
        public virtual void OnTurnEnd(ReversiPresentationFsm fsm, DiscColor color, bool wasPass) { }

        /// <summary>
        /// Showdown hooks; black and white are the disc totals carried by CountRevealEnd.
        /// </summary>
        public virtual void OnCountRevealEnd(ReversiPresentationFsm fsm, int black, int white) { }
        public virtual void OnWinnerBadgeEnd(ReversiPresentationFsm fsm, int winner) { }

        public virtual void OnScoreBoardEnd(ReversiPresentationFsm fsm) { }
        public virtual void OnOpponentSwapEnd(ReversiPresentationFsm fsm) { }
        public virtual void OnContinueChoiceEnd(ReversiPresentationFsm fsm) { }
    }
}
