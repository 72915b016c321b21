using Baccarat.Logic;

namespace Baccarat.Adapters.Fsm
{
    /// <summary>
    /// Intermission Outer state。次ラウンド開始までの待機局面。Showdown を経た後の reaction。
    ///
    /// Inner progression:
    ///   ShowingResult → (BustOut 進行中なら BustOutDisplay inner) → WaitingNext → Complete
    ///
    /// BustOut は ShowingResult 中に sub event として到達することが多く、
    /// IntermissionOuter は到達時の inner が BustOutDisplay になるよう retarget する。
    /// BustOutDisplay 完了 (= 全 seat 分の BustOutEnd 到達) 後に WaitingNext へ戻る。
    /// </summary>
    public sealed class IntermissionOuter : BaccaratOuterStateBase
    {
        /// <summary>
        /// ShowingResult is set in Enter and replaced immediately, so in practice only
        /// BustOutDisplay, WaitingNext and Complete are observed.
        /// </summary>
        internal enum Inner { ShowingResult, BustOutDisplay, WaitingNext, Complete }
        Inner inner;
        /// <summary>
        /// Counts bust-outs not yet ended. Multiple seats stack, so the display holds until all are
        /// done.
        /// </summary>
        int pendingBustOuts;

        public override string Name => "Intermission";
        public override RoundPhase Phase => RoundPhase.Intermission;
        public override string CurrentInnerName => inner.ToString();

        public override void Enter(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseEnter(RoundPhase.Intermission));
            inner = Inner.ShowingResult;
            // 結果画面滞留時間は server phase.intermission.dur に従って CurrentOuter 側の
            // 内部 timer で時間駆動する想定。FSM は server 駆動 transition のみ。
            // intermission が始まった時点で ShowingResult は完了扱い。BustOut 進行中の
            // inner 移行は OnBustOutEnd で handle。
            inner = Inner.WaitingNext;
        }

        /// <summary>BustOutEnd event 到達時に呼ばれる。pending なら inner を BustOutDisplay に移し、
        /// 全 seat 完了で WaitingNext へ。</summary>
        public override void OnBustOutEnd(BaccaratPresentationFsm fsm, int seat)
        {
            // Never drops below zero. A stray BustOutEnd with no enqueue leaves the count at 0
            // and, outside BustOutDisplay, changes nothing.
            if (pendingBustOuts > 0) pendingBustOuts--;
            if (pendingBustOuts <= 0 && inner == Inner.BustOutDisplay)
            {
                inner = Inner.WaitingNext;
            }
        }

        /// <summary>BustOut 到達時 (= 1 seat 分) を呼んで inner を矯正。pending を 1 進める。
        /// CurrentOuter の BustOutQueue drain とは独立に動くため、bool flag では別 seat の
        /// 進行中に次の seat の BustOutEnd に負けて復帰してしまう問題を queue 化で回避。</summary>
        internal void EnqueueBustOut(BaccaratPresentationFsm fsm, int seat)
        {
            // Incremented before publishing, so an End delivered synchronously still finds the
            // count above zero.
            pendingBustOuts++;
            if (inner != Inner.BustOutDisplay) inner = Inner.BustOutDisplay;
            fsm.Publish(new BustOutBegin(seat));
        }

        public override void Exit(BaccaratPresentationFsm fsm)
        {
            fsm.Publish(new PhaseExit(RoundPhase.Intermission));
            // 次 round 開始 intention。timeline mux が PlayBySemantic(OnRoundStart) で next round 演出を再生。
            fsm.Publish(new RoundEnd(0));
        }

        public override void ForceComplete(BaccaratPresentationFsm fsm)
        {
            // pending な BustOut を全 drain して End 相当として捨てる (= ForceComplete は teardown 用)。
            int remaining = pendingBustOuts;
            pendingBustOuts = 0;
            while (remaining > 0)
            {
                // Uses seat -1 because the real seat is not tracked. The count is cleared before
                // publishing, so a re-entered handler leaves it at zero and every End is sent.
                fsm.Publish(new BustOutEnd(-1));
                remaining--;
            }
            inner = Inner.Complete;
        }
    }
}
