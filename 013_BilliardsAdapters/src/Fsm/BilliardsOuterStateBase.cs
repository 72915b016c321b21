using Minigame.Shell.Fsm;

namespace Billiards.Adapters.Fsm
{
    /// <summary>
    /// outer 層の基底。Enter / Exit だけを持つ — Tick は内側 (PhaseFsm 側) に委ねる。
    /// </summary>
    public abstract class BilliardsOuterStateBase : OuterStateBase<BilliardsPresentationFsm, BilliardPhase>
    {
        /// <summary>
        /// Concrete outer states only publish PhaseEnter/PhaseExit; they add no per-frame work.
        /// </summary>
        protected BilliardsOuterStateBase() { }
    }
}
