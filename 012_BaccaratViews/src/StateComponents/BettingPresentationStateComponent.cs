/*
 * On BetButtonRevealBegin, this waits revealSec (0.25 s by default) and then publishes
 * BetButtonRevealEnd, running the delay as a coroutine on this component.
 */
using Baccarat.Adapters;
using UnityEngine;

namespace Baccarat.Views.StateComponents
{
    /// <summary>Betting 中盤の演出 State Component。<c>BetButtonRevealBegin</c>
    /// 受信後、<c>revealSec</c> 秒待って <c>BetButtonRevealEnd</c> を publish する。</summary>
    public sealed class BettingPresentationStateComponent : StateComponentBase
    {
        [SerializeField] private float revealSec = 0.25f;

        protected override void SubscribeAll()
        {
            Subscribe<BetButtonRevealBegin>(_ =>
            {
                Log("BetButtonReveal");
                After(revealSec, () => bus.Publish(default(BetButtonRevealEnd)));
            });
        }

        private void After(float sec, System.Action act)
        {
            // An inactive component cannot start coroutines, so the action runs at once with no
            // delay.
            if (!isActiveAndEnabled) { act(); return; }
            StartCoroutine(Co(sec, act));
        }

        private System.Collections.IEnumerator Co(float sec, System.Action act)
        {
            yield return new WaitForSeconds(sec);
            // Skips the action if bus was cleared during the wait.
            if (bus != null) act();
        }
    }
}
