/*
 * Turns each of three showdown Begin events into its matching End event after a configured delay.
 * It uses a coroutine per event, which is skipped if the component is unbound while waiting.
 */
using Baccarat.Adapters;
using UnityEngine;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// TotalReveal / WinnerBadge / CommissionCalc を wall-clock 駆動する。
    /// 各 Begin を受けて所定秒数後に対応する End を発火する。
    /// </summary>
    public sealed class ShowdownPresentationStateComponent : StateComponentBase
    {
        [SerializeField]
        private float totalRevealSec = 0.6f;

        [SerializeField]
        private float winnerBadgeSec = 0.9f;

        [SerializeField]
        private float commissionSec = 0.4f;

        protected override void SubscribeAll()
        {
            Subscribe<TotalRevealBegin>(_ =>
            {
                Log("TotalReveal");
                After(totalRevealSec, () => bus.Publish(new TotalRevealEnd()));
            });

            Subscribe<WinnerBadgeBegin>(_ =>
            {
                Log("WinnerBadge");
                After(winnerBadgeSec, () => bus.Publish(new WinnerBadgeEnd()));
            });

            Subscribe<CommissionCalcBegin>(_ =>
            {
                Log("CommissionCalc");
                After(commissionSec, () => bus.Publish(new CommissionCalcEnd()));
            });
        }

        private void After(float sec, System.Action act)
        {
            // An inactive component cannot start coroutines, so the End event is published
            // immediately inside the Begin handler.
            if (!isActiveAndEnabled)
            {
                act();
                return;
            }

            StartCoroutine(Co(sec, act));
        }

        private System.Collections.IEnumerator Co(float sec, System.Action act)
        {
            yield return new WaitForSeconds(sec);
            // Skips publishing if Unbind ran during the wait, since bus is then null.
            if (bus != null)
            {
                act();
            }
        }
    }
}
