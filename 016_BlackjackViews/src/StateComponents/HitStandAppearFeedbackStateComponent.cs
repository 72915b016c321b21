/*
 * Plays hitStandAppearFeedbacks on every InitialDealEnd event, so the Hit/Stand effect starts once
 * the initial deal is reported finished.
 */
using Blackjack.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// Hit/Stand ボタン出現演出。
    /// InitialDealEnd payload を購読して hitStandAppearFeedbacks を再生する。
    /// </summary>
    public sealed class HitStandAppearFeedbackStateComponent : StateComponentBase
    {
        [Tooltip("Hit/Stand ボタン出現の演出 MMF (旧 RoundOrchestrator.hitStandAppearFeedbacks と同一を割当)。")]
        [SerializeField] private MMF_Player hitStandAppearFeedbacks;

        protected override void SubscribeAll()
        {
            Subscribe<InitialDealEnd>(_ =>
            {
                Log("InitialDealEnd → hitStandAppearFeedbacks");
                // Playback failures are only logged as a warning by SafePlay and not rethrown to
                // the bus.
                SafePlay(hitStandAppearFeedbacks);
            });
        }
    }
}
