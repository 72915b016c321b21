/*
 * Plays dealerCardDealFeedbacks each time DealerDrawBegin is published on the bound session's bus;
 * the payload is ignored.
 */
using Blackjack.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// ディーラーカード配布演出。
    /// DealerDrawBegin payload を購読して dealerCardDealFeedbacks を再生する。
    /// </summary>
    public sealed class DealerCardDealFeedbackStateComponent : StateComponentBase
    {
        [Tooltip("ディーラーカード配布時の演出 MMF (旧 RoundOrchestrator.dealerCardDealFeedbacks と同一を割当)。")]
        [SerializeField] private MMF_Player dealerCardDealFeedbacks;

        protected override void SubscribeAll()
        {
            Subscribe<DealerDrawBegin>(_ =>
            {
                Log("DealerDrawBegin → dealerCardDealFeedbacks");
                // SafePlay turns an unassigned player into a no-op and logs, rather than rethrows,
                // any exception from playback.
                SafePlay(dealerCardDealFeedbacks);
            });
        }
    }
}
