using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Bet フェーズ中の Betting Round Turn Info (BetTurnBegin / BetTurnEnd) 駆動コンポーネント。
    /// 各 seat の turn 開始/終了で対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Bet/Bet TurnFlow State")]
    public sealed class BetTurnFlowStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnBetTurnBegin;
        [SerializeField] private MMF_Player mmfOnBetTurnEnd;

        protected override void SubscribeAll()
        {
            // Seat is logged but not used, so one shared feedback plays for every seat's turn, the
            // local player's included.
            Subscribe<BetTurnBegin>(ev =>
            {
                Log($"BetTurnBegin seat={ev.Seat}");
                SafePlay(mmfOnBetTurnBegin);
            });
            Subscribe<BetTurnEnd>(ev =>
            {
                Log($"BetTurnEnd seat={ev.Seat}");
                SafePlay(mmfOnBetTurnEnd);
            });
        }
    }
}
