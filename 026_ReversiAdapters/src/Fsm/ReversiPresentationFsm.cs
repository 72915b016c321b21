/*
 * Owns the current outer state and routes bus events to it. WireSubscriptions maps each event type
 * to the matching hook on CurrentOuter, and SelectOuterFor builds a new outer object for each
 * phase entered. Outers call back into it to publish events, request the next phase, and open or
 * close rounds. The round counter lives here rather than in an outer, so it survives phase
 * changes; SetupOuter opens a round on each entry.
 */
using System;
using Minigame.Shell.Fsm;
using Reversi.Adapters.Fsm.Manual;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Adapters.Fsm
{
    /// <summary>
    /// Reversi standalone 演出 FSM の中核。Outer-only。
    /// シーン非依存、純粋な FSM。
    /// </summary>
    public sealed class ReversiPresentationFsm : PresentationFsmBase<ReversiPresentationFsm, ReversiOuterStateBase, ReversiPhase>
    {
        /// <summary>
        /// Starts at 0, so the first BeginNewRound yields game index 1.
        /// </summary>
        private int gameIndex = 0;
        /// <summary>
        /// True between a RoundBegin and its RoundEnd, which keeps the round events paired.
        /// </summary>
        private bool roundOpen = false;

        public ReversiPresentationFsm(ReversiEventBus eventBus) : base(eventBus)
        {
            DebugLog = s => Debug.Log(s);
            // The machine starts in Waiting as soon as it is constructed.
            StartFsm(new WaitingOuter());
        }

        /// <summary>現在の game index (1-based、新 game ごとに increment)。scene 側 subscribe の tag。</summary>
        public int GameIndex => gameIndex;

        // ----- public API -----
        public void RequestPhase(ReversiPhase next) => DoTransition(next);
        public void SyncToSnapshot(ReversiPhase target) => DoSyncToSnapshot(target, true);
        internal void BeginNewRound()
        {
            // A round that is still open is closed first; for example, with round 2 open this
            // publishes RoundEnd(2) and then RoundBegin(3).
            if (roundOpen) Publish(new RoundEnd(gameIndex));
            gameIndex++;
            roundOpen = true;
            Publish(new RoundBegin(gameIndex));
        }
        internal void CloseRound()
        {
            // Calling this again after a close, or before any round has begun, publishes nothing.
            if (!roundOpen) return;
            roundOpen = false;
            Publish(new RoundEnd(gameIndex));
        }



        // ----- subscribe 配線 -----
        protected override void WireSubscriptions()
        {
            // Waiting Inner (Matching Display UI)
            SubscribeAndForward<MatchingDisplayBegin>(_ => CurrentOuter?.OnMatchingDisplayBegin(this));

            // Setup Inner
            SubscribeAndForward<StartBadgeEnd>(_ => CurrentOuter?.OnStartBadgeEnd(this));
            // Only the Setup End events are subscribed; SetupOuter publishes the Begin events
            // itself.
            SubscribeAndForward<BoardCleanupEnd>(_ => CurrentOuter?.OnBoardCleanupEnd(this));
            SubscribeAndForward<BoardIntroEnd>(_ => CurrentOuter?.OnBoardIntroEnd(this));
            SubscribeAndForward<InitialDiscPlaceEnd>(_ => CurrentOuter?.OnInitialDiscPlaceEnd(this));
            SubscribeAndForward<ColorAnnounceEnd>(_ => CurrentOuter?.OnColorAnnounceEnd(this));

            // Playing Inner
            SubscribeAndForward<TurnBegin>(ev => CurrentOuter?.OnTurnBegin(this, ev.Color, ev.IsOpponent));
            // Playing events are forwarded in both halves, and the ?. skips the call when no outer
            // is current.
            SubscribeAndForward<TurnIntroBegin>(ev => CurrentOuter?.OnTurnIntroBegin(this, ev.Color));
            SubscribeAndForward<TurnIntroEnd >(ev => CurrentOuter?.OnTurnIntroEnd(this, ev.Color));
            SubscribeAndForward<InputAcceptBegin>(ev => CurrentOuter?.OnInputAcceptBegin(this, ev.Color));
            SubscribeAndForward<InputAcceptEnd >(ev => CurrentOuter?.OnInputAcceptEnd(this, ev.Color));
            SubscribeAndForward<DiscPlaceBegin>(ev => CurrentOuter?.OnDiscPlaceBegin(this, ev.Cell, ev.Color));
            SubscribeAndForward<DiscPlaceEnd >(ev => CurrentOuter?.OnDiscPlaceEnd(this, ev.Cell, ev.Color));
            SubscribeAndForward<FlipChainBegin>(ev => CurrentOuter?.OnFlipChainBegin(this, ev.Count));
            SubscribeAndForward<DiscFlipBegin>(ev => CurrentOuter?.OnDiscFlipBegin(this, ev.Cell));
            SubscribeAndForward<DiscFlipEnd >(ev => CurrentOuter?.OnDiscFlipEnd(this, ev.Cell));
            SubscribeAndForward<FlipChainEnd >(ev => CurrentOuter?.OnFlipChainEnd(this, ev.Count));
            SubscribeAndForward<PassBadgeBegin>(ev => CurrentOuter?.OnPassBadgeBegin(this, ev.Color));
            SubscribeAndForward<PassBadgeEnd >(ev => CurrentOuter?.OnPassBadgeEnd(this, ev.Color));
            SubscribeAndForward<TurnEnd>(ev => CurrentOuter?.OnTurnEnd(this, ev.Color, ev.WasPass));

            // Showdown Inner
            SubscribeAndForward<CountRevealEnd >(ev => CurrentOuter?.OnCountRevealEnd(this, ev.Black, ev.White));
            SubscribeAndForward<WinnerBadgeEnd >(ev => CurrentOuter?.OnWinnerBadgeEnd(this, ev.Winner));

            // Intermission Inner
            SubscribeAndForward<ScoreBoardEnd >(_ => CurrentOuter?.OnScoreBoardEnd(this));
            SubscribeAndForward<OpponentSwapEnd >(_ => CurrentOuter?.OnOpponentSwapEnd(this));
            SubscribeAndForward<ContinueChoiceEnd >(_ => CurrentOuter?.OnContinueChoiceEnd(this));
        }

        /// <summary>
        /// A new object per entry means inner state never carries over from an earlier visit to the
        /// same phase; any phase outside the six listed maps to null.
        /// </summary>
        protected override ReversiOuterStateBase SelectOuterFor(ReversiPhase phase) => phase switch
        {
            ReversiPhase.Waiting      => new WaitingOuter(),
            ReversiPhase.Setup        => new SetupOuter(),
            ReversiPhase.Playing      => new PlayingOuter(),
            ReversiPhase.Showdown     => new ShowdownOuter(),
            ReversiPhase.Intermission => new IntermissionOuter(),
            ReversiPhase.Closed       => new ClosedOuter(),
            _ => null
        };
    }
}
