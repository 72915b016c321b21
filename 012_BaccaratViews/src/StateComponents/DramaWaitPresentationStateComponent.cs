/*
 * Inserts a fixed pause after the final card lands. Each FinalCardLanded publishes DramaWaitBegin,
 * waits waitSeconds in a coroutine, then publishes DramaWaitEnd carrying the same side and card
 * index. A newer landing event restarts the wait and overwrites the cached values, and Unbind
 * stops the wait so that no end event follows.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Minigame.Shell.Fsm;
using Baccarat.Adapters;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// FinalCardLanded → N 秒間の dramatic wait → DramaWaitEnd publish。
    /// 対応 FSM state: Drama_wait。
    ///
    /// 設計判断: wait は state 内のコルーチンで管理する。
    /// </summary>
    public sealed class DramaWaitPresentationStateComponent : StateComponentBase {
        [Tooltip("最終 card 着地から Badge_Duel 演出開始までの待機時間 (秒)。\nユーザー期待: 5 秒の dramatic pause を挟む。")]
        [SerializeField] private float waitSeconds = 5f;

        private Coroutine routine;
        /// <summary>
        /// Cached from the triggering event so Wait can repeat them in the end event after the
        /// delay.
        /// </summary>
        private bool latestIsBanker;
        private int latestCardIdx;

        protected override void SubscribeAll()
        {
            Subscribe<FinalCardLanded>(ev =>
            {
                latestIsBanker = ev.IsBanker;
                latestCardIdx = ev.CardIdx;
                Begin();
            });
        }

        public override void Unbind()
        {
            if (routine != null) { StopCoroutine(routine); routine = null; }
            base.Unbind();
        }

        private void Begin()
        {
            // wait 開始通知。
            if (bus != null)
                bus.Publish(new DramaWaitBegin(latestIsBanker, latestCardIdx));

            if (routine != null) StopCoroutine(routine);
            routine = StartCoroutine(Wait());
        }

        private IEnumerator Wait()
        {
            yield return new WaitForSeconds(waitSeconds);
            DbgLog($"DramaWait done idx={latestCardIdx} → publish End (P-then-Duel)");
            routine = null;
            if (bus != null)
                bus.Publish(new DramaWaitEnd(latestIsBanker, latestCardIdx));
        }

        /// <summary>
        /// Calls, and the evaluation of their interpolated arguments, are removed unless
        /// BACCARAT_BADGE_DEBUG is defined; the body is empty either way.
        /// </summary>
        [Conditional("BACCARAT_BADGE_DEBUG")]
        private static void DbgLog(string msg) { }
    }
}
