/*
 * Wraps the billiards presentation FSM on a private event bus and re-raises its phase enter and
 * exit notifications as this driver's own events, while Raise fires presentation cues directly
 * without touching the FSM. Begin starts the FSM in Matchmaking, RequestPhase moves it, and
 * Shutdown disposes it.
 */
using System;
using Billiards.Adapters.Fsm;

namespace Billiards.Adapters
{
    /// <summary>
    /// Owns the BilliardsEventBus + BilliardsPresentationFsm. Forwards lifecycle
    /// events via CLR events; adapters subscribe/unsubscribe freely.
    /// </summary>
    public sealed class BilliardsFsmDriver
    {
        private readonly BilliardsEventBus _bus;
        private readonly BilliardsPresentationFsm _fsm;

        public event Action<BilliardPhase> PhaseEntered;
        public event Action<BilliardPhase> PhaseExited;
        public event Action<BilliardsEventKey> PresentationCue;

        public void Raise(BilliardsEventKey key)
            => PresentationCue?.Invoke(key);

        public BilliardsFsmDriver()
        {
            _bus = new BilliardsEventBus();
            _fsm = new BilliardsPresentationFsm(_bus);
            // Each lambda reads this driver's event when it fires, so handlers attached to the
            // driver after construction are still reached.
            _fsm.PhaseEntered += p => PhaseEntered?.Invoke(p);
            _fsm.PhaseExited  += p => PhaseExited?.Invoke(p);
        }

        public void Begin() => _fsm.Begin();

        public void RequestPhase(BilliardPhase next) => _fsm.RequestPhase(next);

        public BilliardPhase CurrentPhase => _fsm.CurrentBilliardPhase;

        public void Shutdown() => _fsm.Shutdown();
    }
}
