/*
 * Routes four presentation events to four MMF slots, one per event type: the begin and end of the
 * badge intro, and the begin and end of the bet button reveal. The timing values in the Begin
 * events (DurationSec, DelaySeconds) appear only in the log. The MMF players get no parameter, so
 * their own setup must match the durations the events carry.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Bet フェーズ中の Presentation 駆動 (Bet Time バッジイントロ / Bet Button reveal) コンポーネント。
    /// 各 Begin / End イベントで対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Bet/Bet Presentation State")]
    public sealed class BetPresentationStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — BetTime Badge")]
        [SerializeField] private MMF_Player mmfOnBetTimeIntroBegin;
        [SerializeField] private MMF_Player mmfOnBetTimeIntroEnd;

        [Header("MMF Feedbacks — BetButton Reveal")]
        [SerializeField] private MMF_Player mmfOnBetButtonRevealBegin;
        [SerializeField] private MMF_Player mmfOnBetButtonRevealEnd;

        protected override void SubscribeAll()
        {
            Subscribe<BetTimeIntroBegin>(ev =>
            {
                Log($"BetTimeIntroBegin {ev.DurationSec}s");
                SafePlay(mmfOnBetTimeIntroBegin);
            });
            // The End events carry nothing used here, so their lambdas discard the argument.
            Subscribe<BetTimeIntroEnd>(_ =>
            {
                Log($"BetTimeIntroEnd");
                SafePlay(mmfOnBetTimeIntroEnd);
            });
            Subscribe<BetButtonRevealBegin>(ev =>
            {
                Log($"BetButtonRevealBegin {ev.DelaySeconds}s");
                SafePlay(mmfOnBetButtonRevealBegin);
            });
            Subscribe<BetButtonRevealEnd>(_ =>
            {
                Log($"BetButtonRevealEnd");
                SafePlay(mmfOnBetButtonRevealEnd);
            });
        }
    }
}
