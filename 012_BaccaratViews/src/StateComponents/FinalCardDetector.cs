using Minigame.Shell.Fsm;
using Baccarat.Logic;
using Baccarat.Boundary;
using Baccarat.Adapters;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// 「final カード着地」イベント publisher。
    ///
    /// queue-based refactor 後は SharedHandView が <see cref="FinalCardLanded"/> を直接 publish して
    /// その責務を引き受けるため、本 class は no-op で残す。
    /// </summary>
    public sealed class FinalCardDetector : StateComponentBase
    {
        /// <summary>
        /// These fields are only written by ResetRound and Publish, which nothing in this class
        /// calls.
        /// </summary>
        private bool decided;
        private bool bankerThirdComing;
        private bool latestIsBanker;
        private int latestCardIdx;
        private Card latestCard;

        protected override void SubscribeAll()
        {
            // no-op: SharedHandView publishes FinalCardLanded directly.
            UnityEngine.Debug.Log("[FinalCardDetector] no-op: SharedHandView publishes FinalCardLanded directly.");
        }

        /// <summary>
        /// Clears the per-round flags; not invoked anywhere in this class.
        /// </summary>
        private void ResetRound()
        {
            decided = false;
            bankerThirdComing = false;
        }

        private void Publish()
        {
            decided = true;
            bankerThirdComing = false;
            bus.Publish(new FinalCardLanded(latestIsBanker, latestCardIdx, latestCard));
        }
    }
}
