/*
 * Plays playerCardDealFeedbacks each time CardRevealBegin arrives; no payload field is read, so
 * every reveal plays the same effect.
 */
using Blackjack.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// プレイヤーカード配布時の演出。
    /// CardRevealBegin payload を購読して playerCardDealFeedbacks を再生する。
    /// </summary>
    public sealed class PlayerCardDealFeedbackStateComponent : StateComponentBase
    {
        [Tooltip("プレイヤーカード配布時の演出 MMF (旧 RoundOrchestrator.playerCardDealFeedbacks と同一を割当)。")]
        [SerializeField] private MMF_Player playerCardDealFeedbacks;

        protected override void SubscribeAll()
        {
            Subscribe<CardRevealBegin>(_ =>
            {
                Log("CardRevealBegin → playerCardDealFeedbacks");
                // With no player assigned SafePlay returns at once; playback exceptions become
                // warnings.
                SafePlay(playerCardDealFeedbacks);
            });
        }
    }
}
