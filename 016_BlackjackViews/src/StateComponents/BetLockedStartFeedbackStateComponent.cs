/*
 * Plays betLockedStartFeedbacks whenever RoundStartIntroBegin is published, the same event
 * RoundStartBadgeStateComponent uses to spawn its badge.
 */
using Blackjack.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// bet 確定後の開始演出。
    /// RoundStartIntroBegin payload を購読して betLockedStartFeedbacks を再生する。
    /// </summary>
    public sealed class BetLockedStartFeedbackStateComponent : StateComponentBase
    {
        [Tooltip("ベットロック直後の開始演出 MMF (旧 RoundOrchestrator.betLockedStartFeedbacks と同一を割当)。")]
        [SerializeField] private MMF_Player betLockedStartFeedbacks;

        protected override void SubscribeAll()
        {
            Subscribe<RoundStartIntroBegin>(_ =>
            {
                Log("RoundStartIntroBegin → betLockedStartFeedbacks");
                // SafePlay skips an unassigned player and logs any playback exception as a warning
                // instead of letting it reach the bus.
                SafePlay(betLockedStartFeedbacks);
            });
        }
    }
}
