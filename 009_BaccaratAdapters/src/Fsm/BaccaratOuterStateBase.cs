/*
 * Defines the base for every Baccarat outer state, fixing the phase type to RoundPhase and giving
 * each presentation sub-event an empty virtual handler. BaccaratPresentationFsm forwards each bus
 * event to CurrentOuter through these methods. A state reacts only to the events it overrides, and
 * any other event is dropped without effect.
 */
using Baccarat.Logic;
using Minigame.Shell.Fsm;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Baccarat の Outer state 基底。<see cref="OuterStateBase{TFsm,TPhase}"/> の TPhase を
    /// <see cref="Baccarat.Logic.RoundPhase"/> に固定し、Baccarat 固有の sub event handler を
    /// virtual method として公開する。各 concrete Outer (WaitingOuter / BettingOuter / ...) は
    /// 必要な method だけ override する。
    /// </summary>
    public abstract class BaccaratOuterStateBase : OuterStateBase<BaccaratPresentationFsm, RoundPhase>
    {
        // 各イベントハンドラはデフォルト無視。
        // override するか否かは各 Outer の inner 状態で判断する。
        public virtual void OnBetTimeIntroEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnBetButtonRevealEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnBetAcceptingEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnBetPlaceEnd(BaccaratPresentationFsm fsm, int seat, BettingSide side, int amount) {}
        public virtual void OnChipPlaceAnimEnd(BaccaratPresentationFsm fsm, int seat, BettingSide side, int amount) {}
        public virtual void OnBetCloseEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnBetSummaryEnd(BaccaratPresentationFsm fsm) {}

        /// <summary>
        /// DealingOuter overrides this group. A DealCardEnd with isBanker true and cardIdx 1 is
        /// what moves it from the initial deal to the B2 reveal.
        /// </summary>
        public virtual void OnShoeIntroEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnDealCardEnd(BaccaratPresentationFsm fsm, bool isBanker, int cardIdx) {}
        public virtual void OnNaturalCheckEnd(BaccaratPresentationFsm fsm, bool playerNatural, bool bankerNatural) {}
        public virtual void OnPlayerThirdCheckEnd(BaccaratPresentationFsm fsm, bool willDraw) {}
        public virtual void OnPlayerThirdDealEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnBankerThirdCheckEnd(BaccaratPresentationFsm fsm, bool willDraw) {}
        public virtual void OnBankerThirdDealEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnSettleEnd(BaccaratPresentationFsm fsm, int playerTotal, int bankerTotal, WinningSide side) {}

        /// <summary>
        /// OnCardFlipEnd is used by DealingOuter rather than ShowdownOuter: the banker card 1 flip
        /// starts the natural check.
        /// </summary>
        public virtual void OnCardFlipEnd(BaccaratPresentationFsm fsm, bool isBanker, int cardIdx) {}
        public virtual void OnTotalRevealEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnWinnerBadgeEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnCommissionCalcEnd(BaccaratPresentationFsm fsm) {}
        public virtual void OnPayoutFlightEnd(BaccaratPresentationFsm fsm) {}
        /// <summary>
        /// IntermissionOuter decrements its pending count here; its ForceComplete publishes the
        /// event with seat -1.
        /// </summary>
        public virtual void OnBustOutEnd(BaccaratPresentationFsm fsm, int seat) {}

        /// <summary>
        /// Reached directly through OnRawPlayerBetChange, not through an event-bus subscription.
        /// </summary>
        public virtual void OnPlayerBetChange(BaccaratPresentationFsm fsm, int seat, BettingSide side, int prev, int next) {}
    }
}
