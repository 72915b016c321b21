using Minigame.Shell.Fsm;

namespace Billiards.Adapters
{
    /// <summary>
    /// Billiards-side concrete event bus (共通 `EventBus` 抽象から派生). Holds no
    /// business subscribers; handler exceptions route to UnityEngine.Debug.LogException
    /// via OnHandlerException in BilliardsPresentationFsm constructor.
    /// </summary>
    public sealed class BilliardsEventBus : EventBus
    {
        public BilliardsEventBus() { }
    }

    // --- core.flow lifecycle events ---

    public readonly struct PhaseEnter
    {
        /// <summary>
        /// Carried by value; the phase is fixed at construction so handlers see the phase being
        /// entered, never a later one.
        /// </summary>
        public readonly BilliardPhase Phase;
        public PhaseEnter(BilliardPhase phase) { Phase = phase; }
    }

    /// <summary>
    /// Published from an outer state's Exit, paired with the PhaseEnter its Enter published for the
    /// same phase.
    /// </summary>
    public readonly struct PhaseExit
    {
        public readonly BilliardPhase Phase;
        public PhaseExit(BilliardPhase phase) { Phase = phase; }
    }
}
