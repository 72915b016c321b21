using Blackjack.Logic;
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// Blackjack 専用の presentation FSM。<see cref="PresentationFsmBase{TFsm,TOuter,TPhase}"/> を継承し、
    /// - DebugLog / SelectOuterFor の供給
    /// - BJ 固有の Begin/End 仮想メソッドを <see cref="BlackjackOuterStateBase"/> へ forward
    /// のみを担う。
    /// </summary>
    public sealed class BlackjackPresentationFsm : PresentationFsmBase<BlackjackPresentationFsm, BlackjackOuterStateBase, RoundPhase>
    {
        public BlackjackPresentationFsm(BlackjackEventBus eventBus) : base(eventBus)
        {
            DebugLog = Log;
            StartFsm(new WaitingOuter());
        }

        public void OnRawPhaseChange(RoundPhase next)
        {
            DoTransition(next);
        }

        internal static void Log(string message)
        {
#if BJ_FSM_DEBUG
            Debug.Log(message);
#endif
        }

        protected override void WireSubscriptions()
        {
            SubscribeAndForward<RoundBegin>(ev => CurrentOuter?.OnRoundBegin(this, ev.RoundIndex));

            SubscribeAndForward<BetButtonsRevealBegin>(_ => CurrentOuter?.OnBetButtonsRevealBegin(this));
            SubscribeAndForward<BetButtonsRevealEnd>(_ => CurrentOuter?.OnBetButtonsRevealEnd(this));
            SubscribeAndForward<BetChipAddBegin>(ev => CurrentOuter?.OnBetChipAddBegin(this, ev.Amount));
            SubscribeAndForward<BetChipAddEnd>(ev => CurrentOuter?.OnBetChipAddEnd(this, ev.Amount));
            SubscribeAndForward<BetLockBegin>(ev => CurrentOuter?.OnBetLockBegin(this, ev.Manual));
            SubscribeAndForward<BetLockEnd>(_ => CurrentOuter?.OnBetLockEnd(this));

            SubscribeAndForward<RoundStartIntroBegin>(ev => CurrentOuter?.OnRoundStartIntroBegin(this, ev.DurationSec));
            SubscribeAndForward<RoundStartIntroEnd>(_ => CurrentOuter?.OnRoundStartIntroEnd(this));

            SubscribeAndForward<InitialDealBegin>(_ => CurrentOuter?.OnInitialDealBegin(this));
            SubscribeAndForward<InitialDealEnd>(_ => CurrentOuter?.OnInitialDealEnd(this));
            SubscribeAndForward<CardRevealBegin>(ev => CurrentOuter?.OnCardRevealBegin(this, ev.PlayerIdx, ev.HandIdx));
            SubscribeAndForward<CardRevealEnd>(ev => CurrentOuter?.OnCardRevealEnd(this, ev.PlayerIdx, ev.HandIdx));
            SubscribeAndForward<ActionButtonsRevealBegin>(_ => CurrentOuter?.OnActionButtonsRevealBegin(this));
            SubscribeAndForward<ActionButtonsRevealEnd>(_ => CurrentOuter?.OnActionButtonsRevealEnd(this));

            SubscribeAndForward<InsurancePromptBegin>(_ => CurrentOuter?.OnInsurancePromptBegin(this));
            SubscribeAndForward<InsurancePromptEnd>(ev => CurrentOuter?.OnInsurancePromptEnd(this, ev.Accepted));
            SubscribeAndForward<SplitPromptBegin>(_ => CurrentOuter?.OnSplitPromptBegin(this));
            SubscribeAndForward<SplitPromptEnd>(ev => CurrentOuter?.OnSplitPromptEnd(this, ev.Accepted));
            SubscribeAndForward<SplitDealBegin>(ev => CurrentOuter?.OnSplitDealBegin(this, ev.PlayerIdx));
            SubscribeAndForward<SplitDealEnd>(_ => CurrentOuter?.OnSplitDealEnd(this));

            SubscribeAndForward<PlayerBadgeBegin>(ev => CurrentOuter?.OnPlayerBadgeBegin(this, ev.HandIdx, ev.Badge));
            SubscribeAndForward<PlayerBadgeEnd>(ev => CurrentOuter?.OnPlayerBadgeEnd(this, ev.HandIdx, ev.Badge));
            SubscribeAndForward<HandAdvanceBegin>(ev => CurrentOuter?.OnHandAdvanceBegin(this, ev.NewHandIdx));
            SubscribeAndForward<HandAdvanceEnd>(ev => CurrentOuter?.OnHandAdvanceEnd(this, ev.NewHandIdx));
            SubscribeAndForward<WaitOthersBegin>(_ => CurrentOuter?.OnWaitOthersBegin(this));
            SubscribeAndForward<NaturalBJBadgeBegin>(ev => CurrentOuter?.OnNaturalBJBadgeBegin(this, ev.HandIdx));
            SubscribeAndForward<NaturalBJBadgeEnd>(ev => CurrentOuter?.OnNaturalBJBadgeEnd(this, ev.HandIdx));

            SubscribeAndForward<HoleRevealBegin>(_ => CurrentOuter?.OnHoleRevealBegin(this));
            SubscribeAndForward<HoleRevealEnd>(_ => CurrentOuter?.OnHoleRevealEnd(this));
            SubscribeAndForward<DealerDrawBegin>(ev => CurrentOuter?.OnDealerDrawBegin(this, ev.FaceUp, ev.IsInitialDeal));
            SubscribeAndForward<DealerDrawEnd>(ev => CurrentOuter?.OnDealerDrawEnd(this, ev.FaceUp, ev.IsInitialDeal));
            SubscribeAndForward<DealerBadgeBegin>(ev => CurrentOuter?.OnDealerBadgeBegin(this, ev.Badge));
            SubscribeAndForward<DealerBadgeEnd>(ev => CurrentOuter?.OnDealerBadgeEnd(this, ev.Badge));
            SubscribeAndForward<ResolveDisplayBegin>(_ => CurrentOuter?.OnResolveDisplayBegin(this));
            SubscribeAndForward<ResolveDisplayEnd>(_ => CurrentOuter?.OnResolveDisplayEnd(this));

            SubscribeAndForward<ChipAnimationBegin>(_ => CurrentOuter?.OnChipAnimationBegin(this));
            SubscribeAndForward<ChipAnimationEnd>(_ => CurrentOuter?.OnChipAnimationEnd(this));
            SubscribeAndForward<CardSweepBegin>(_ => CurrentOuter?.OnCardSweepBegin(this));
            SubscribeAndForward<CardSweepEnd>(_ => CurrentOuter?.OnCardSweepEnd(this));
        }

        protected override BlackjackOuterStateBase SelectOuterFor(RoundPhase phase)
        {
            switch (phase)
            {
                case RoundPhase.Waiting:            return new WaitingOuter();
                case RoundPhase.Betting:            return new BettingOuter();
                case RoundPhase.PlayerTurn:         return new PlayingOuter();
                case RoundPhase.DealerTurn:         return new DealerOuter();
                case RoundPhase.PostRoundIntervals: return new IntermissionOuter();
                case RoundPhase.Closed:             return new ClosedOuter();
                default:
                    return null;
            }
        }
    }
}
