using System;
using Minigame.Shell.Fsm;

namespace Billiards.Adapters.Fsm
{
    /// <summary>
    /// Billiards presentation FSM. 共通 <see cref="PresentationFsmBase{TSelf, TOuterBase, TPhase}"/> を
    /// 継承し、各フェーズに対応する外側 state を登録する。
    ///
    /// 本 FSM は presentation layer 専用 — 遷移と表示状態のみを扱う。
    /// </summary>
    public sealed class BilliardsPresentationFsm : PresentationFsmBase<
        BilliardsPresentationFsm, BilliardsOuterStateBase, BilliardPhase>
    {
        public event Action<BilliardPhase> PhaseEntered;
        public event Action<BilliardPhase> PhaseExited;

        /// <summary>
        /// Bus is supplied by the caller so external code can subscribe before Begin().
        /// Concrete adapters bridge bus events to CLR C# events on their own subscriber
        /// registries — adding a new event CLS means: declare it here, forward it there.
        /// </summary>
        public BilliardsPresentationFsm(BilliardsEventBus eventBus) : base(eventBus)
        {
            // Base-class diagnostics go to the Unity console.
            DebugLog = UnityEngine.Debug.Log;
            // Set before any subscription so a throwing handler is logged instead of breaking
            // Publish.
            eventBus.OnHandlerException = UnityEngine.Debug.LogException;
            // Bridges bus events into CLR events; BilliardsFsmDriver re-exposes these two.
            SubscribeAndForward<PhaseEnter>(ev => PhaseEntered?.Invoke(ev.Phase));
            SubscribeAndForward<PhaseExit>(ev => PhaseExited?.Invoke(ev.Phase));
        }

        /// <summary>
        /// Always starts in Matchmaking, whatever the server phase is at the time.
        /// </summary>
        public void Begin() => StartFsm(new MatchmakingOuter());

        public void RequestPhase(BilliardPhase next) => DoTransition(next);

        public BilliardPhase CurrentBilliardPhase => CurrentPhase;

        /// <summary>
        /// After Shutdown the FSM is disposed and should not get Begin or RequestPhase again.
        /// </summary>
        public void Shutdown() => Dispose();

        // ----- PresentationFsmBase hooks -----

        protected override BilliardsOuterStateBase SelectOuterFor(BilliardPhase phase)
        {
            // Builds a fresh state on each transition; Win and Lose share one class told apart by
            // its phase.
            switch (phase)
            {
                case BilliardPhase.Matchmaking: return new MatchmakingOuter();
                case BilliardPhase.TurnStart:   return new TurnStartOuter();
                case BilliardPhase.Hitting:     return new HittingOuter();
                case BilliardPhase.InMotion:    return new InMotionOuter();
                case BilliardPhase.Resolving:   return new ResolvingOuter();
                // AITurn is served by the opponent-turn state; the enum name is kept as it stands.
                case BilliardPhase.AITurn:      return new OpponentTurnOuter();
                case BilliardPhase.Resetting:   return new ResettingOuter();
                case BilliardPhase.Win:         return new GameOverOuter(BilliardPhase.Win);
                case BilliardPhase.Lose:        return new GameOverOuter(BilliardPhase.Lose);
                case BilliardPhase.Pause:       return new PauseOuter();
                // Phases not listed here get no outer state.
                default:                        return null;
            }
        }
    }
}
