/*
 * Plays dealerHoleRevealFeedbacks whenever HoleRevealBegin arrives on the bus, without reading the
 * payload; the subscription exists only between a successful Bind and Unbind.
 */
using Blackjack.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// ディーラーホールカードめくり演出。
    /// HoleRevealBegin payload を購読して dealerHoleRevealFeedbacks を再生する。
    /// </summary>
    public sealed class DealerHoleRevealFeedbackStateComponent : StateComponentBase
    {
        [Tooltip("ホールカードめくり時の演出 MMF (旧 RoundOrchestrator.dealerHoleRevealFeedbacks と同一を割当)。")]
        [SerializeField] private MMF_Player dealerHoleRevealFeedbacks;

        protected override void SubscribeAll()
        {
            Subscribe<HoleRevealBegin>(_ =>
            {
                Log("HoleRevealBegin → dealerHoleRevealFeedbacks");
                // An unassigned MMF_Player makes this a silent no-op via SafePlay.
                SafePlay(dealerHoleRevealFeedbacks);
            });
        }
    }
}
