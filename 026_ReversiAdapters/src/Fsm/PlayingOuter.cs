/*
 * Tracks where the Playing phase's presentation is within a turn, driven only by the Begin/End
 * events the FSM forwards to its hooks. Each Begin hook sets an open flag for its step and moves
 * the inner state. End hooks advance the state only when it still matches their step, so a stale
 * End is ignored. TurnEnd loops back to AwaitTurn instead of leaving the phase. ForceComplete uses
 * the flags, the saved turn and placement data, and the pending flip list to publish the End
 * events still owed.
 */
using System.Collections.Generic;
using Reversi.Logic;

namespace Reversi.Adapters.Fsm
{
    /// <summary>
    /// Playing Outer。AwaitTurn → TurnIntro → (InputAccepting → DiscPlacing → FlipAnimating)/(OpponentWaiting → DiscPlacing) → TurnSettle
    /// </summary>
    public sealed class PlayingOuter : ReversiOuterStateBase
    {
        internal enum Inner
        {
            AwaitTurn, TurnIntro, InputAccepting, OpponentWaiting,
            DiscPlacing, FlipAnimating, PassDisplay, TurnSettle, Complete
        }

        /// <summary>flip 配列処理中に DiscFlipBegin で登録される cell 集合。ForceComplete で対応する DiscFlipEnd を発火して un-close pair を防ぐ。</summary>
        private readonly List<int> pendingFlips = new List<int>(20);

        /// <summary>
        /// The current inner step, reported through CurrentInnerName; only the hooks and
        /// ForceComplete change it.
        /// </summary>
        private Inner _inner;

        /// <summary>
        /// Each flag is true between a Begin and its End, and ForceComplete publishes an End only
        /// for the flags still true.
        /// </summary>
        private bool _turnOpen, _introOpen, _inputOpen, _placeOpen, _chainOpen, _passOpen;
        private DiscColor _turnColor;
        private bool _turnIsOpponent;
        private int _lastCell;
        private DiscColor _lastPlaceColor;
        private int _chainCount;

        public override string Name => "Playing";
        public override ReversiPhase Phase => ReversiPhase.Playing;
        public override string CurrentInnerName => _inner.ToString();

        public override void Enter(ReversiPresentationFsm fsm)
        {
            _inner = Inner.AwaitTurn;
            fsm.Publish(new PhaseEnter(ReversiPhase.Playing));
        }

        public override void OnTurnBegin(ReversiPresentationFsm fsm, DiscColor color, bool isOpponent)
        {
            _turnOpen = true; _turnColor = color; _turnIsOpponent = isOpponent;
            _inner = Inner.TurnIntro;
        }

        public override void OnTurnIntroBegin(ReversiPresentationFsm fsm, DiscColor color) { _introOpen = true; }
        public override void OnTurnIntroEnd(ReversiPresentationFsm fsm, DiscColor color)
        {
            _introOpen = false;
            // After the intro, an opponent turn waits in OpponentWaiting and a local turn in
            // InputAccepting; if another event has already moved the state on, this End changes
            // nothing.
            if (_inner == Inner.TurnIntro) _inner = _turnIsOpponent ? Inner.OpponentWaiting : Inner.InputAccepting;
        }

        public override void OnInputAcceptBegin(ReversiPresentationFsm fsm, DiscColor color)
        {
            _inputOpen = true; _inner = Inner.InputAccepting;
        }
        public override void OnInputAcceptEnd(ReversiPresentationFsm fsm, DiscColor color)
        {
            _inputOpen = false;
            if (_inner == Inner.InputAccepting) _inner = Inner.DiscPlacing;
        }

        public override void OnDiscPlaceBegin(ReversiPresentationFsm fsm, int cell, DiscColor color)
        {
            _placeOpen = true; _lastCell = cell; _lastPlaceColor = color; _inner = Inner.DiscPlacing;
        }
        public override void OnDiscPlaceEnd(ReversiPresentationFsm fsm, int cell, DiscColor color)
        {
            _placeOpen = false;
            // While a flip chain is open the state stays FlipAnimating and FlipChainEnd settles
            // the turn. For example, DiscPlaceBegin, FlipChainBegin, DiscPlaceEnd, FlipChainEnd
            // reaches TurnSettle only on the last event.
            if (_inner == Inner.DiscPlacing && !_chainOpen) _inner = Inner.TurnSettle;
        }

        public override void OnFlipChainBegin(ReversiPresentationFsm fsm, int count)
        {
            _chainOpen = true; _chainCount = count; _inner = Inner.FlipAnimating;
        }

        /// <summary>flip 個別の Open 追跡 — un-close pair 防止。</summary>
        public override void OnDiscFlipBegin(ReversiPresentationFsm fsm, int cell) => pendingFlips.Add(cell);
        public override void OnDiscFlipEnd(ReversiPresentationFsm fsm, int cell) => pendingFlips.Remove(cell);

        public override void OnFlipChainEnd(ReversiPresentationFsm fsm, int count)
        {
            _chainOpen = false;
            if (_inner == Inner.FlipAnimating) _inner = Inner.TurnSettle;
        }

        public override void OnPassBadgeBegin(ReversiPresentationFsm fsm, DiscColor color)
        {
            _passOpen = true; _inner = Inner.PassDisplay;
        }
        public override void OnPassBadgeEnd(ReversiPresentationFsm fsm, DiscColor color)
        {
            _passOpen = false;
            if (_inner == Inner.PassDisplay) _inner = Inner.TurnSettle;
        }

        public override void OnTurnEnd(ReversiPresentationFsm fsm, DiscColor color, bool wasPass)
        {
            _turnOpen = false;
            _inner = Inner.AwaitTurn; // ループ中継 (Outer 退出は Win/Lose/Draw 時のみ)
        }

        public override void Exit(ReversiPresentationFsm fsm) => fsm.Publish(new PhaseExit(ReversiPhase.Playing));

        public override void ForceComplete(ReversiPresentationFsm fsm)
        {
            // Setting Complete first means the state-guarded End hooks for intro, input,
            // placement, chain and pass leave the inner state alone if these published events come
            // back to this outer.
            _inner = Inner.Complete;
            // Missing End events are published innermost first: flips before their chain, the
            // chain before the placement, and the placement before the turn, so listeners see
            // properly nested pairs.
            if (_introOpen) { _introOpen = false; fsm.Publish(new TurnIntroEnd(_turnColor)); }
            if (_inputOpen) { _inputOpen = false; fsm.Publish(new InputAcceptEnd(_turnColor)); }
            if (_passOpen) { _passOpen = false; fsm.Publish(new PassBadgeEnd(_turnColor)); }
            // flip open 中の cell それぞれに ForceComplete の DiscFlipEnd pair を発火 (un-close 防止)。
            for (int i = pendingFlips.Count - 1; i >= 0; i--) fsm.Publish(new DiscFlipEnd(pendingFlips[i]));
            pendingFlips.Clear();
            if (_chainOpen) { _chainOpen = false; fsm.Publish(new FlipChainEnd(_chainCount)); }
            if (_placeOpen) { _placeOpen = false; fsm.Publish(new DiscPlaceEnd(_lastCell, _lastPlaceColor)); }
            // A forced TurnEnd reports WasPass as false regardless of any pass badge shown.
            if (_turnOpen) { _turnOpen = false; fsm.Publish(new TurnEnd(_turnColor, false)); }
        }
    }
}
