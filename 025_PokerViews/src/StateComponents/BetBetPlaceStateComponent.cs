using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Bet フェーズ中の個別ベット確定 (BetPlaceBegin / BetPlaceEnd) 駆動コンポーネント。
    /// 注: 視覚的な chip 落下アニメは別コンポーネント (ChipPlaceAnim 系) で扱う。
    /// 本 component は個別ベット額変化の subtle な UI フィードバック用
    /// (数字増加ティック / 効果音など)。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Bet/Bet BetPlace State")]
    public sealed class BetBetPlaceStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [Tooltip("currentBet 増加検知 (= 誰かが bet を確定した瞬間、論理タイミング)。視覚 chip 落下は ChipPlaceAnim 系で別途。ここは subtle な UI feedback 用。")]
        [SerializeField] private MMF_Player mmfOnBetPlaceBegin;
        [SerializeField] private MMF_Player mmfOnBetPlaceEnd;

        protected override void SubscribeAll()
        {
            // Seat and amount go only to the log, so every seat's bet plays the same feedback.
            Subscribe<BetPlaceBegin>(ev =>
            {
                Log($"BetPlaceBegin s{ev.Seat} +${ev.Amount}");
                SafePlay(mmfOnBetPlaceBegin);
            });
            // Begin and End each have their own player so the two moments can be given different
            // feedback.
            Subscribe<BetPlaceEnd>(ev =>
            {
                Log($"BetPlaceEnd s{ev.Seat} +${ev.Amount}");
                SafePlay(mmfOnBetPlaceEnd);
            });
        }
    }
}
