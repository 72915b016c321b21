/*
 * Maps three ante events to three MMF slots: one when collection starts, one per charged seat, and
 * one when collection ends. The seat, the amount and the resulting pot are used only in the log.
 * The feedbacks are not told which seat paid or how much.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Dealing フェーズ中の ANTE 徴収 (AnteCollectBegin / AntePlayerCharged / AnteCollectEnd) 駆動コンポーネント。
    /// 徴収開始、各プレイヤーへの課金、徴収完了 (POT 確定) で対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Dealing/Dealing AnteCollect State")]
    public sealed class DealingAnteCollectStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnAnteCollectBegin;
        [SerializeField] private MMF_Player mmfOnAntePlayerCharged;
        [SerializeField] private MMF_Player mmfOnAnteCollectEnd;

        protected override void SubscribeAll()
        {
            Subscribe<AnteCollectBegin>(_ =>
            {
                Log($"AnteCollectBegin");
                SafePlay(mmfOnAnteCollectBegin);
            });
            // Plays once for each AntePlayerCharged event, so when several seats are charged the
            // same MMF_Player is played once per seat.
            Subscribe<AntePlayerCharged>(ev =>
            {
                Log($"AntePlayerCharged s{ev.Seat} +${ev.Amount}");
                SafePlay(mmfOnAntePlayerCharged);
            });
            Subscribe<AnteCollectEnd>(ev =>
            {
                Log($"AnteCollectEnd pot=${ev.PotAfter}");
                SafePlay(mmfOnAnteCollectEnd);
            });
        }
    }
}
