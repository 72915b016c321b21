/*
 * Tracks which Inner presentation step the local client shows during the PlayerTurn phase. Each
 * animation reports a Begin/End pair. A Begin usually moves Inner to its step, and an End returns
 * to ActionWait only while Inner is still that step, so an overlapping or late End cannot undo a
 * newer step. The open flags and the reveal counter record which pairs are still unclosed.
 * ForceComplete logs them, clears them and settles Inner on WaitOthers. Card reveal, badge and
 * hand-advance Begins do not leave WaitOthers, but intro, split deal and prompt Begins do.
 */
using System;
using Blackjack.Logic;

namespace Blackjack.Adapters.Fsm
{
    public sealed class PlayingOuter : BlackjackOuterStateBase
    {
        // Inner state は各演出の Begin/End pair を受けて遷移する:
        //   intro Begin                → RoundStartIntro
        //   intro End                  → InitialDeal (RoundStartIntro 中のみ)
        //   deal Begin                 → InitialDeal (RoundStartIntro 中は保留)
        //   deal End                   → ActionWait (InitialDeal / RoundStartIntro 中のみ)
        //   ActionButtonsReveal Begin は ActionWait / InitialDeal / RoundStartIntro から遷移可
        private enum Inner
        {
            RoundStartIntro,
            InitialDeal,
            ActionButtonsReveal,
            InsurancePrompt,
            SplitPrompt,
            SplitDeal,
            ActionWait,
            CardRevealing,
            BadgeStage,
            HandAdvance,
            // 自分以外の action wait。
            WaitOthers,
        }
        private Inner inner;

        /// <summary>
        /// Each flag is set by its Begin and cleared by its End. ForceComplete reads them only to
        /// log which pairs were still open.
        /// </summary>
        private bool openRoundStartIntro;
        private bool openInitialDeal;
        private bool openSplitDeal;
        private bool openBadge;
        private string openBadgeName = "";
        private int openBadgeHandIdx;
        private bool openHandAdvance;
        private int openHandAdvanceIdx;
        /// <summary>
        /// This is a count rather than a flag because reveals overlap. For example, two Begins give
        /// 2; the first End gives 1 and Inner stays CardRevealing; the second End gives 0 and Inner
        /// returns to ActionWait.
        /// </summary>
        private int cardRevealsInFlight;

        public override string Name => "Playing";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.PlayerTurn;

        public override void Enter(BlackjackPresentationFsm fsm)
        {
            inner = Inner.RoundStartIntro;
            fsm.Publish(new PhaseEnter(RoundPhase.PlayerTurn));
        }
        public override void Exit(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.PlayerTurn));
        }

        public override void OnRoundStartIntroBegin(BlackjackPresentationFsm fsm, float durationSec)
        {
            openRoundStartIntro = true;
            // The intro Begin always forces RoundStartIntro, even out of WaitOthers or a prompt.
            SetInner(Inner.RoundStartIntro);
        }
        public override void OnRoundStartIntroEnd(BlackjackPresentationFsm fsm)
        {
            openRoundStartIntro = false;
            // Inner moves on only if it is still on the intro; if another step already took over,
            // that step is kept.
            if (inner == Inner.RoundStartIntro) SetInner(Inner.InitialDeal);
        }

        public override void OnInitialDealBegin(BlackjackPresentationFsm fsm)
        {
            openInitialDeal = true;
            // intro の End (= SetInner(InitialDeal)) より先に deal Begin が届く可能性に備え、
            // RoundStartIntro 中は遷移しない (= ResetCard 再生中の Inner 維持を優先)。
            if (inner != Inner.RoundStartIntro) SetInner(Inner.InitialDeal);
        }
        public override void OnInitialDealEnd(BlackjackPresentationFsm fsm)
        {
            openInitialDeal = false;
            // deal Begin が RoundStartIntro 中に届いていた場合も、deal End で ActionWait へ進める。
            if (inner == Inner.InitialDeal || inner == Inner.RoundStartIntro) SetInner(Inner.ActionWait);
        }

        public override void OnCardRevealBegin(BlackjackPresentationFsm fsm, int playerIdx, int handIdx)
        {
            // The count is raised even when Inner is not overwritten below, so the matching End
            // calls still balance it back to zero.
            cardRevealsInFlight++;
            // RoundStartIntro / InitialDeal / SplitDeal / WaitOthers 中は inner を上書きしない
            // (= deal 演出中 / 他者手番中の表示を維持する)。
            if (inner == Inner.RoundStartIntro || inner == Inner.InitialDeal ||
                inner == Inner.SplitDeal || inner == Inner.WaitOthers) return;
            SetInner(Inner.CardRevealing);
        }
        public override void OnCardRevealEnd(BlackjackPresentationFsm fsm, int playerIdx, int handIdx)
        {
            // The count is clamped at zero because an End can arrive after ForceComplete has
            // already reset it to 0; without the clamp it would go negative and block the return
            // to ActionWait.
            cardRevealsInFlight = Math.Max(0, cardRevealsInFlight - 1);
            if (cardRevealsInFlight == 0 && inner == Inner.CardRevealing) SetInner(Inner.ActionWait);
        }

        public override void OnPlayerBadgeBegin(BlackjackPresentationFsm fsm, int handIdx, string badge)
        {
            openBadge = true;
            openBadgeHandIdx = handIdx;
            openBadgeName = badge;
            // A badge shown during another player's turn leaves WaitOthers in place; the flag is
            // still recorded.
            if (inner != Inner.WaitOthers) SetInner(Inner.BadgeStage);
        }
        public override void OnPlayerBadgeEnd(BlackjackPresentationFsm fsm, int handIdx, string badge)
        {
            openBadge = false;
            if (inner == Inner.BadgeStage) SetInner(Inner.ActionWait);
        }

        public override void OnSplitDealBegin(BlackjackPresentationFsm fsm, int playerIdx)
        {
            openSplitDeal = true;
            // A split deal Begin overrides any step, WaitOthers included.
            SetInner(Inner.SplitDeal);
        }
        public override void OnSplitDealEnd(BlackjackPresentationFsm fsm)
        {
            openSplitDeal = false;
            if (inner == Inner.SplitDeal) SetInner(Inner.ActionWait);
        }

        public override void OnHandAdvanceBegin(BlackjackPresentationFsm fsm, int newHandIdx)
        {
            openHandAdvance = true;
            openHandAdvanceIdx = newHandIdx;
            // 自分以外の手番中 (= WaitOthers) は inner を上書きしない。
            if (inner != Inner.WaitOthers) SetInner(Inner.HandAdvance);
        }
        public override void OnHandAdvanceEnd(BlackjackPresentationFsm fsm, int newHandIdx)
        {
            openHandAdvance = false;
            if (inner == Inner.HandAdvance) SetInner(Inner.ActionWait);
        }

        public override void ForceComplete(BlackjackPresentationFsm fsm)
        {
            // This only logs. The coroutines still deliver their End calls later; those calls then
            // find Inner at WaitOthers and change nothing, except that they clear flags that are
            // already false.
            if (openRoundStartIntro || openInitialDeal || openSplitDeal || openBadge
                || openHandAdvance || cardRevealsInFlight > 0)
            {
                BlackjackPresentationFsm.Log(
                    $"[FSM] Playing.ForceComplete: open pairs remain (intro={openRoundStartIntro} " +
                    $"deal={openInitialDeal} split={openSplitDeal} badge={openBadge} " +
                    $"advance={openHandAdvance} cards={cardRevealsInFlight}) — 実 End は coroutine から後着する");
            }
            // All pairs are cleared so the next Begin/End cycle starts from a closed state.
            openRoundStartIntro = false;
            openInitialDeal = false;
            openSplitDeal = false;
            openBadge = false;
            openHandAdvance = false;
            cardRevealsInFlight = 0;
            // ForceComplete 後は WaitOthers に確定する。
            SetInner(Inner.WaitOthers);
        }

        private void SetInner(Inner next)
        {
            if (inner == next) return;
            BlackjackPresentationFsm.Log($"[FSM] Playing.Inner {inner} → {next}");
            inner = next;
        }

        public override void OnActionButtonsRevealBegin(BlackjackPresentationFsm fsm)
        {
            // ActionWait / InitialDeal / RoundStartIntro の場合のみ ActionButtonsReveal へ遷移する。
            if (inner == Inner.ActionWait || inner == Inner.InitialDeal || inner == Inner.RoundStartIntro)
                SetInner(Inner.ActionButtonsReveal);
        }
        public override void OnActionButtonsRevealEnd(BlackjackPresentationFsm fsm)
        {
            // The step returns to ActionWait only if no other step, such as a prompt, replaced the
            // button reveal in between.
            if (inner == Inner.ActionButtonsReveal) SetInner(Inner.ActionWait);
        }

        public override void OnInsurancePromptBegin(BlackjackPresentationFsm fsm)
        {
            // The insurance prompt takes over from any step, including WaitOthers and an
            // in-progress reveal.
            SetInner(Inner.InsurancePrompt);
        }
        public override void OnInsurancePromptEnd(BlackjackPresentationFsm fsm, bool accepted)
        {
            // Inner returns to ActionWait whether or not the insurance was accepted.
            if (inner == Inner.InsurancePrompt) SetInner(Inner.ActionWait);
        }

        public override void OnSplitPromptBegin(BlackjackPresentationFsm fsm)
        {
            SetInner(Inner.SplitPrompt);
        }
        public override void OnSplitPromptEnd(BlackjackPresentationFsm fsm, bool accepted)
        {
            // As with insurance, whether the split was accepted does not affect the Inner
            // transition.
            if (inner == Inner.SplitPrompt) SetInner(Inner.ActionWait);
        }

        // WaitOthers に遷移させ、通常の local action wait との区別を FSM 側に持たせる。
        public override void OnWaitOthersBegin(BlackjackPresentationFsm fsm)
        {
            // Entering WaitOthers is what makes later card reveal, badge and hand-advance Begins
            // leave Inner unchanged.
            if (inner != Inner.WaitOthers) SetInner(Inner.WaitOthers);
        }
    }
}
