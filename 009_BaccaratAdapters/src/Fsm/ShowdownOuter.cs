using Baccarat.Logic;
using UnityEngine;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Showdown Outer state。Settle 終了から Payout 完了までの局面。Sequence の制御単位。
    ///
    /// Inner progression:
    ///   TotalReveal → WinnerBadge → CommissionCalc → PayoutFlight → Complete
    ///
    /// 各 sub-event directly 由来の VFX Bridge / Presenter が structure sub-phase に作用する。
    /// inner Sequence の programmatic 累計は行わない (data flow は structure)。
    /// </summary>
    public sealed class ShowdownOuter : BaccaratOuterStateBase
    {
        internal enum Inner { TotalReveal, WinnerBadge, CommissionCalc, PayoutFlight, Complete }
        Inner inner;

        public override string Name => "Showdown";
        public override RoundPhase Phase => RoundPhase.Showdown;
        public override string CurrentInnerName => inner.ToString();

        public override void Enter(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Showdown));
            // ShowdownBegin precedes TotalRevealBegin so bridges reset before the first sub-step.
            fsm.Publish(new ShowdownBegin());
            inner = Inner.TotalReveal;
            // TotalReveal 演出 start を request。
            fsm.Publish(new TotalRevealBegin());
        }

        /// <summary>Round reconcile 経路で Showdown outer に途中投入された時に使用。
        /// showdown VFX batch (= totalReveal / winnerBadge / commission) は fire-forget で
        /// 完了の典型、PayoutFlight から resume する。ShowdownBegin で VFX Bridge の state が
        /// reset されるため、payoutFlight Inner は zero total / unset badge で走る。
        /// 次 payout beat は T0 server timing cycle で reconcile patch 受領時に再発火される
        /// 前提の暫定行動。</summary>
        public override void EnterResumed(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Showdown));
            fsm.Publish(new ShowdownBegin());
            // Jumps directly to PayoutFlight; earlier-step End events are then ignored by the
            // guards.
            inner = Inner.PayoutFlight;
            fsm.Publish(new PayoutFlightBegin());
        }

        public override void OnTotalRevealEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.TotalReveal) return;
            inner = Inner.WinnerBadge;
            fsm.Publish(new WinnerBadgeBegin(fsm.Session.WinningSide));
        }
        public override void OnWinnerBadgeEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.WinnerBadge) return;
            inner = Inner.CommissionCalc;
            fsm.Publish(new CommissionCalcBegin());
        }
        public override void OnCommissionCalcEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.CommissionCalc) return;
            inner = Inner.PayoutFlight;
            fsm.Publish(new PayoutFlightBegin());
        }
        public override void OnPayoutFlightEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.PayoutFlight) return;
            inner = Inner.Complete;
            fsm.Publish(new ShowdownEnd());
        }

        public override void Exit(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Showdown));
        }

        public override void ForceComplete(BaccaratPresentationFsm fsm)
        {
            switch (inner)
            {
                case Inner.TotalReveal:    fsm.Publish(new TotalRevealEnd());    goto case Inner.WinnerBadge;
                case Inner.WinnerBadge:    fsm.Publish(new WinnerBadgeEnd());    goto case Inner.CommissionCalc;
                case Inner.CommissionCalc: fsm.Publish(new CommissionCalcEnd()); goto case Inner.PayoutFlight;
                // The PayoutFlight case publishes ShowdownEnd itself only when the handler has not
                // already reached Complete and published it.
                case Inner.PayoutFlight:   fsm.Publish(new PayoutFlightEnd());   if (inner != Inner.Complete) fsm.Publish(new ShowdownEnd()); break;
                default: break;
            }
            inner = Inner.Complete;
        }
    }
}
