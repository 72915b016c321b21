/*
 * Tracks which step of the dealer turn the presentation is in, moving a private inner state as
 * dealer-related Begin/End notifications arrive. Begin handlers switch unconditionally. End
 * handlers advance only if inner still shows that Begin's step, so an End arriving after a later
 * Begin cannot rewind the state. Opening-deal draws are skipped entirely, and later draws are
 * counted in drawsInFlight. ForceComplete clears the count and jumps to Complete.
 */
using Blackjack.Logic;
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Blackjack.Adapters.Fsm
{
    /// <summary>
    /// フェーズ ③ DealerTurn。通常経路は
    /// <c>PreHoleDelay → HoleReveal → HoleHold → Drawing → DealerBadge → Complete</c>、
    /// Natural 経由は <c>PreHoleDelay → NaturalBJBadge → PreHoleDelay → HoleReveal → ...</c>。
    /// drawing inner は <c>isInitialDeal=false</c> の Begin/End のみカウントし、初期配布分は無視する。
    /// </summary>
    public sealed class DealerOuter : BlackjackOuterStateBase
    {
        private enum Inner { PreHoleDelay, NaturalBJBadge, HoleReveal, HoleHold, Drawing, DealerBadge, Complete }

        private Inner inner;
        /// <summary>
        /// Dealer-turn draws begun but not yet ended; reset on Enter and ForceComplete and clamped
        /// at zero on End.
        /// </summary>
        private int drawsInFlight;

        public override string Name => "Dealer";
        public override string CurrentInnerName => inner.ToString();
        public override RoundPhase Phase => RoundPhase.DealerTurn;

        public override void Enter(BlackjackPresentationFsm fsm)
        {
            inner = Inner.PreHoleDelay;
            drawsInFlight = 0;
            fsm.Publish(new PhaseEnter(RoundPhase.DealerTurn));
        }

        public override void Exit(BlackjackPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.DealerTurn));
        }

        public override void OnNaturalBJBadgeBegin(BlackjackPresentationFsm fsm, int handIdx)
        {
            SetInner(Inner.NaturalBJBadge);
        }

        public override void OnNaturalBJBadgeEnd(BlackjackPresentationFsm fsm, int handIdx)
        {
            // Returns to PreHoleDelay so the natural badge sits ahead of the normal hole reveal
            // path.
            if (inner == Inner.NaturalBJBadge) SetInner(Inner.PreHoleDelay);
        }

        public override void OnHoleRevealBegin(BlackjackPresentationFsm fsm)
        {
            SetInner(Inner.HoleReveal);
        }

        public override void OnHoleRevealEnd(BlackjackPresentationFsm fsm)
        {
            if (inner == Inner.HoleReveal) SetInner(Inner.HoleHold);
        }

        public override void OnDealerDrawBegin(BlackjackPresentationFsm fsm, bool faceUp, bool isInitialDeal)
        {
            // Opening-deal cards are filtered here and in OnDealerDrawEnd alike, so they neither
            // count nor move inner to Drawing.
            if (isInitialDeal) return; // 初期配布分は FSM では無視
            drawsInFlight++;
            SetInner(Inner.Drawing);
        }

        public override void OnDealerDrawEnd(BlackjackPresentationFsm fsm, bool faceUp, bool isInitialDeal)
        {
            if (isInitialDeal) return;
            // Ending a draw leaves inner unchanged; it stays at Drawing until another Begin
            // handler or ForceComplete moves it.
            drawsInFlight = Mathf.Max(0, drawsInFlight - 1);
        }

        public override void OnDealerBadgeBegin(BlackjackPresentationFsm fsm, string badge)
        {
            SetInner(Inner.DealerBadge);
        }

        public override void OnDealerBadgeEnd(BlackjackPresentationFsm fsm, string badge)
        {
            if (inner == Inner.DealerBadge) SetInner(Inner.Complete);
        }

        /// <summary>
        /// フェイルセーフ経路から呼ばれる強制完了。未完了の drawsInFlight をゼロリセットし、
        /// inner ステートを Complete へ倒す。
        /// </summary>
        public override void ForceComplete(BlackjackPresentationFsm fsm)
        {
            drawsInFlight = 0;
            SetInner(Inner.Complete);
        }

        private void SetInner(Inner next)
        {
            if (inner == next) return;
            BlackjackPresentationFsm.Log($"[FSM] Dealer.Inner {inner} → {next}");
            inner = next;
        }
    }
}
