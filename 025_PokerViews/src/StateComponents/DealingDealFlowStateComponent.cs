/*
 * Drives two nested levels of deal feedback. DealBegin and DealEnd frame the whole deal, and
 * DealCardBegin and DealCardEnd arrive for each card inside it. Each level has its own pair of MMF
 * slots, so the overall effects and the per-card effects can be set up separately.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Dealing フェーズ中の per-card DEAL アニメ (DealBegin / DealCardBegin / DealCardEnd / DealEnd) 駆動コンポーネント。
    /// 配布全体の開始/終了と、1 枚ごとの開始/終了で対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Dealing/Dealing DealFlow State")]
    public sealed class DealingDealFlowStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Overall Deal")]
        [SerializeField] private MMF_Player mmfOnDealBegin;
        [SerializeField] private MMF_Player mmfOnDealEnd;

        [Header("MMF Feedbacks — Per Card")]
        [SerializeField] private MMF_Player mmfOnDealCardBegin;
        [SerializeField] private MMF_Player mmfOnDealCardEnd;

        protected override void SubscribeAll()
        {
            Subscribe<DealBegin>(_ =>
            {
                Log($"DealBegin");
                SafePlay(mmfOnDealBegin);
            });
            Subscribe<DealEnd>(_ =>
            {
                Log($"DealEnd");
                SafePlay(mmfOnDealEnd);
            });
            // Arrives once per card. Seat and HandIdx identify the card but reach only the log, so
            // every card plays the same MMF whoever receives it.
            Subscribe<DealCardBegin>(ev =>
            {
                Log($"DealCardBegin s{ev.Seat} idx={ev.HandIdx}");
                SafePlay(mmfOnDealCardBegin);
            });
            Subscribe<DealCardEnd>(ev =>
            {
                Log($"DealCardEnd s{ev.Seat} idx={ev.HandIdx}");
                SafePlay(mmfOnDealCardEnd);
            });
        }
    }
}
