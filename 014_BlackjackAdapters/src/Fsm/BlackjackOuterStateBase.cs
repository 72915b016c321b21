/*
 * Gives every Blackjack phase state one virtual hook per Begin/End presentation event, each an
 * empty no-op by default. BlackjackPresentationFsm subscribes to each event type and calls the
 * matching hook on whichever state is current, passing itself and the event's payload fields. A
 * concrete state therefore overrides only the events it reacts to, and any other event reaching it
 * is silently dropped. Begin and End of one pair are separate calls. Each override must pair them,
 * count overlaps and tolerate stray Ends itself.
 */
using Blackjack.Logic;
using Minigame.Shell.Fsm;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// Blackjack 専用の outer state 骨格。<see cref="OuterStateBase{TFsm,TPhase}"/> に対し
    /// Blackjack 固有の Begin/End 仮想メソッドを追加し、全てデフォルト no-op で提供する。
    /// 具象 outer state は必要な Begin/End のみ override する。
    /// </summary>
    public abstract class BlackjackOuterStateBase : OuterStateBase<BlackjackPresentationFsm, RoundPhase>
    {
        // --- Round ---
        public virtual void OnRoundBegin(BlackjackPresentationFsm fsm, int roundIndex) { }

        // --- Betting phase ---
        public virtual void OnBetButtonsRevealBegin(BlackjackPresentationFsm fsm) { }
        /// <summary>
        /// BettingOuter overrides this whole group to step its inner state through reveal, placing,
        /// chip adds and lock.
        /// </summary>
        public virtual void OnBetButtonsRevealEnd(BlackjackPresentationFsm fsm) { }
        public virtual void OnBetChipAddBegin(BlackjackPresentationFsm fsm, int amount) { }
        public virtual void OnBetChipAddEnd(BlackjackPresentationFsm fsm, int amount) { }
        /// <summary>
        /// manual is copied from the BetLockBegin event; BettingOuter treats both values the same
        /// way.
        /// </summary>
        public virtual void OnBetLockBegin(BlackjackPresentationFsm fsm, bool manual) { }
        public virtual void OnBetLockEnd(BlackjackPresentationFsm fsm) { }

        // --- Round start intro ---
        public virtual void OnRoundStartIntroBegin(BlackjackPresentationFsm fsm, float durationSec) { }
        public virtual void OnRoundStartIntroEnd(BlackjackPresentationFsm fsm) { }

        // --- Deal phase ---
        public virtual void OnInitialDealBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnInitialDealEnd(BlackjackPresentationFsm fsm) { }
        /// <summary>
        /// playerIdx and handIdx are copied unchanged from the CardRevealBegin and CardRevealEnd
        /// events.
        /// </summary>
        public virtual void OnCardRevealBegin(BlackjackPresentationFsm fsm, int playerIdx, int handIdx) { }
        public virtual void OnCardRevealEnd(BlackjackPresentationFsm fsm, int playerIdx, int handIdx) { }
        public virtual void OnActionButtonsRevealBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnActionButtonsRevealEnd(BlackjackPresentationFsm fsm) { }

        // --- Insurance / Split decision ---
        public virtual void OnInsurancePromptBegin(BlackjackPresentationFsm fsm) { }
        /// <summary>
        /// accepted comes from the End event only; Begin carries no choice, so a state learns the
        /// outcome only when the prompt closes.
        /// </summary>
        public virtual void OnInsurancePromptEnd(BlackjackPresentationFsm fsm, bool accepted) { }
        public virtual void OnSplitPromptBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnSplitPromptEnd(BlackjackPresentationFsm fsm, bool accepted) { }
        public virtual void OnSplitDealBegin(BlackjackPresentationFsm fsm, int playerIdx) { }
        public virtual void OnSplitDealEnd(BlackjackPresentationFsm fsm) { }

        // --- Player turn (Hand A/B progression) ---
        public virtual void OnPlayerBadgeBegin(BlackjackPresentationFsm fsm, int handIdx, string badge) { }
        public virtual void OnPlayerBadgeEnd(BlackjackPresentationFsm fsm, int handIdx, string badge) { }
        public virtual void OnHandAdvanceBegin(BlackjackPresentationFsm fsm, int newHandIdx) { }
        public virtual void OnHandAdvanceEnd(BlackjackPresentationFsm fsm, int newHandIdx) { }
        /// <summary>
        /// Unlike its neighbours this event has no End hook, so an override cannot observe it
        /// finishing.
        /// </summary>
        public virtual void OnWaitOthersBegin(BlackjackPresentationFsm fsm) { }
        /// <summary>
        /// DealerOuter reacts to this pair by detouring through its NaturalBJBadge inner state
        /// ahead of the hole reveal.
        /// </summary>
        public virtual void OnNaturalBJBadgeBegin(BlackjackPresentationFsm fsm, int handIdx) { }
        public virtual void OnNaturalBJBadgeEnd(BlackjackPresentationFsm fsm, int handIdx) { }

        // --- Dealer turn ---
        public virtual void OnHoleRevealBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnHoleRevealEnd(BlackjackPresentationFsm fsm) { }
        /// <summary>
        /// isInitialDeal separates opening-deal dealer cards from later draws; DealerOuter returns
        /// early on true in both Begin and End.
        /// </summary>
        public virtual void OnDealerDrawBegin(BlackjackPresentationFsm fsm, bool faceUp, bool isInitialDeal) { }
        public virtual void OnDealerDrawEnd(BlackjackPresentationFsm fsm, bool faceUp, bool isInitialDeal) { }
        public virtual void OnDealerBadgeBegin(BlackjackPresentationFsm fsm, string badge) { }
        public virtual void OnDealerBadgeEnd(BlackjackPresentationFsm fsm, string badge) { }
        public virtual void OnResolveDisplayBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnResolveDisplayEnd(BlackjackPresentationFsm fsm) { }

        // --- Final phase ---
        public virtual void OnChipAnimationBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnChipAnimationEnd(BlackjackPresentationFsm fsm) { }
        public virtual void OnCardSweepBegin(BlackjackPresentationFsm fsm) { }
        public virtual void OnCardSweepEnd(BlackjackPresentationFsm fsm) { }
    }
}
