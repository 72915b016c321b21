using Baccarat.Logic;
using UnityEngine;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Betting Outer state。室内 input 受付 Inner phase のみ (cam / lighting / chrome cue は
    /// 別 mux の関心事)。
    ///
    /// Sub-phase progression:
    ///   BetTimeIntro → BetButtonReveal → Accepting → (idle、BetPlaceEnd 到着まで継続) → BetClose → BetSummary → Complete
    ///
    /// Bet place は <c>Accepting</c> 中に N 回発火可能 (= 各 place が独立した VFX 単位続行)、
    /// 各 <see cref="BetPlaceEnd"/> を CurrentOuter が受けて BetChipInVfx を spawn する。
    /// Accepting 中に他 seat の bet place event が来ない場合は VFX が走らないだけで問題なし。
    /// </summary>
    public sealed class BettingOuter : BaccaratOuterStateBase
    {
        /// <summary>
        /// The order matches the progression, and the ForceComplete fall-through depends on it.
        /// </summary>
        internal enum Inner
        {
            BetTimeIntro,
            BetButtonReveal,
            Accepting,
            BetClose,
            BetSummary,
            Complete,
        }
        /// <summary>
        /// Defaults to BetTimeIntro until Enter or EnterResumed sets it.
        /// </summary>
        Inner inner;

        public override string Name => "Betting";
        public override RoundPhase Phase => RoundPhase.Betting;
        public override string CurrentInnerName => inner.ToString();

        public override void Enter(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Betting));
            // Enter は now-playing 中身を見ず「Betting 開始」を表明する。
            // payload は Inner state / 次の Outer / Inner event いずれの舵も変えない。
            inner = Inner.BetTimeIntro;
            // BetTimeIntro 演出 start を request。timeline.PlayById で実体呼出。
            fsm.Publish(new BetTimeIntroBegin());
        }

        /// <summary>Betting 途中からの再開時は intro 演出を飛ばして Accepting から始める。</summary>
        public override void EnterResumed(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Betting));
            // Resuming skips the intro and button reveal, so any later BetTimeIntroEnd or
            // BetButtonRevealEnd is ignored by the guards.
            inner = Inner.Accepting;
            fsm.Publish(new BetAcceptingBegin(0u));
        }

        public override void OnBetTimeIntroEnd(BaccaratPresentationFsm fsm)
        {
            // The guard makes duplicate or out-of-order completion events no-ops.
            if (inner != Inner.BetTimeIntro) return;
            inner = Inner.BetButtonReveal;
            fsm.Publish(new BetButtonRevealBegin());
        }
        public override void OnBetButtonRevealEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.BetButtonReveal) return;
            inner = Inner.Accepting;
            // countdown 完走で BetAcceptingEnd → BetClose に進む。
            fsm.Publish(new BetAcceptingBegin(0u));
        }
        // BetPlaceEnd は CountDownMs watchdog とは別軸で、Accepting 中いつでも受ける (= 各 bet が独立した VFX 単位続行)。
        // 状態遷移なしなので OnBetPlaceEnd は override せず、FSM 側で CurrentOuter に直 forward する経路を持たせる。
        public override void OnBetAcceptingEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.Accepting) return;
            inner = Inner.BetClose;
            fsm.Publish(new BetCloseBegin());
        }
        public override void OnBetCloseEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.BetClose) return;
            inner = Inner.BetSummary;
            fsm.Publish(new BetSummaryBegin());
        }
        public override void OnBetSummaryEnd(BaccaratPresentationFsm fsm)
        {
            if (inner != Inner.BetSummary) return;
            // Complete emits nothing; leaving Betting waits for the server phase change.
            inner = Inner.Complete;
        }
        public override void Exit(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Betting));
        }

        public override void ForceComplete(BaccaratPresentationFsm fsm)
        {
            // Falls through from the current step to the end, publishing each remaining End. Those
            // publishes may re-enter the handlers; the guards plus the final assignment leave the
            // inner at Complete.
            switch (inner)
            {
                case Inner.BetTimeIntro:   fsm.Publish(new BetTimeIntroEnd());    goto case Inner.BetButtonReveal;
                case Inner.BetButtonReveal: fsm.Publish(new BetButtonRevealEnd());  goto case Inner.Accepting;
                case Inner.Accepting:      fsm.Publish(new BetAcceptingEnd());    goto case Inner.BetClose;
                case Inner.BetClose:       fsm.Publish(new BetCloseEnd());        goto case Inner.BetSummary;
                case Inner.BetSummary:     fsm.Publish(new BetSummaryEnd());      break;
                default: break;
            }
            inner = Inner.Complete;
        }
    }
}
