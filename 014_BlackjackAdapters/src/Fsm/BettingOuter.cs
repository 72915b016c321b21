/*
 * Tracks which step of the Betting phase the presentation is in, moving a private inner state as
 * Begin/End notifications arrive from BlackjackPresentationFsm. Button reveal, chip adds and the
 * lock each move the inner state. Open-pair flags and a chip-add counter record which Begins still
 * await their End. Chip adds may overlap each other and interleave with the lock, so the state to
 * return to after the last add is kept separately, and lock events update it while an add is
 * showing. ForceComplete clears this bookkeeping and parks at WaitOthers without publishing
 * anything.
 */
using Blackjack.Logic;
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// フェーズ ① Betting。内部シーケンスは
    /// <c>ButtonsReveal → Placing ⮂ ChipAdding → Locked → WaitOthers</c>。
    /// </summary>
    public sealed class BettingOuter : BlackjackOuterStateBase
    {
        private enum Inner { ButtonsReveal, Placing, ChipAdding, Locked, WaitOthers }

        private Inner inner;
        private bool openButtonsReveal;
        private bool openLock;
        private int chipAddsInFlight;
        /// <summary>
        /// State restored when the last overlapping chip add ends; the lock handlers overwrite it
        /// so lock progress reported mid-add is not lost.
        /// </summary>
        private Inner innerBeforeChipAdd = Inner.Placing;

        /// <summary>
        /// フェイルセーフ経路から呼ばれる強制完了。未完了の Begin/End ペアのフラグをリセットし、
        /// inner を WaitOthers へ倒す。捏造 Begin/End の publish は行わない。
        /// </summary>
        public override void ForceComplete(BlackjackPresentationFsm fsm)
        {
            if (openButtonsReveal || openLock || chipAddsInFlight > 0)
            {
                BlackjackPresentationFsm.Log(
                    $"[FSM] Betting.ForceComplete: open pairs remain (buttonsReveal={openButtonsReveal} " +
                    $"lock={openLock} chipAdds={chipAddsInFlight}) — 実 End は View から後着する (補完 publish なし)");
            }
            openButtonsReveal = false;
            openLock = false;
            chipAddsInFlight = 0;
            // WaitOthers は「自分の操作が終わり他者を待っている」状態で、強制終了の終着点として最も妥当。
            SetInner(Inner.WaitOthers);
        }

        public override string Name => "Betting";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.Betting;

        public override void Enter(BlackjackPresentationFsm fsm)
        {
            inner = Inner.ButtonsReveal;
            fsm.Publish(new PhaseEnter(RoundPhase.Betting));
        }

        public override void Exit(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Betting));
        }

        public override void OnBetButtonsRevealBegin(BlackjackPresentationFsm fsm)
        {
            openButtonsReveal = true;
            SetInner(Inner.ButtonsReveal);
        }

        public override void OnBetButtonsRevealEnd(BlackjackPresentationFsm fsm)
        {
            openButtonsReveal = false;
            if (inner == Inner.ButtonsReveal) SetInner(Inner.Placing);
        }

        public override void OnBetChipAddBegin(BlackjackPresentationFsm fsm, int amount)
        {
            // Captured only on the first add of a burst: Placing, add, add leaves the counter at 2
            // and this field at Placing, because the second add sees inner already at ChipAdding.
            if (chipAddsInFlight == 0 && inner != Inner.ChipAdding)
                innerBeforeChipAdd = inner;
            chipAddsInFlight++;
            SetInner(Inner.ChipAdding);
        }

        public override void OnBetChipAddEnd(BlackjackPresentationFsm fsm, int amount)
        {
            // Clamped so an End with no counted Begin, such as one arriving after ForceComplete,
            // cannot push the counter below zero.
            chipAddsInFlight = Mathf.Max(0, chipAddsInFlight - 1);
            if (chipAddsInFlight == 0 && inner == Inner.ChipAdding)
                SetInner(innerBeforeChipAdd == Inner.ButtonsReveal ? Inner.Placing : innerBeforeChipAdd);
        }

        public override void OnBetLockBegin(BlackjackPresentationFsm fsm, bool manual)
        {
            openLock = true;
            innerBeforeChipAdd = Inner.Locked;
            // While a chip add is showing the switch is deferred, and the last OnBetChipAddEnd
            // applies Locked through innerBeforeChipAdd.
            if (inner != Inner.ChipAdding) SetInner(Inner.Locked);
        }

        public override void OnBetLockEnd(BlackjackPresentationFsm fsm)
        {
            openLock = false;
            innerBeforeChipAdd = Inner.WaitOthers;
            if (inner != Inner.ChipAdding) SetInner(Inner.WaitOthers);
        }

        private void SetInner(Inner next)
        {
            if (inner == next) return;
            BlackjackPresentationFsm.Log($"[FSM] Betting.Inner {inner} → {next}");
            inner = next;
        }
    }
}
