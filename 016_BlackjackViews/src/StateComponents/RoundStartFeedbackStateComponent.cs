/*
 * Plays roundStartFeedbacks on each RoundBegin event from the bound session's bus, ignoring the
 * payload.
 */
using Blackjack.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// ラウンド開始時の演出。
    /// RoundBegin payload を購読して roundStartFeedbacks を再生する。
    /// </summary>
    public sealed class RoundStartFeedbackStateComponent : StateComponentBase
    {
        [Tooltip("ラウンド開始時に再生する MMF (旧 RoundOrchestrator.roundStartFeedbacks と同一を割当)。")]
        [SerializeField] private MMF_Player roundStartFeedbacks;

        protected override void SubscribeAll()
        {
            Subscribe<RoundBegin>(_ =>
            {
                Log("RoundBegin → roundStartFeedbacks");
                // A missing MMF_Player is a no-op, and playback exceptions are caught and logged
                // by SafePlay.
                SafePlay(roundStartFeedbacks);
            });
        }
    }
}
