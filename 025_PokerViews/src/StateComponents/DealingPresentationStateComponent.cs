/*
 * Splits the pre-deal presentation into three stretches: a delay after matching, the start intro
 * badge, and a delay before dealing. Each stretch is announced by a Begin event and an End event
 * and has its own pair of MMF slots. The Begin events carry a length in seconds (Seconds or
 * DurationSec) that is only logged. This component times nothing itself, so each End feedback runs
 * only when its End event arrives.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Dealing phase 中の Presentation 駆動 (PostMatchingDelay / StartIntro バッジ / PreDealDelay) コンポーネント。
    /// 各 Begin / End イベントで対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Dealing/Dealing Presentation State")]
    public sealed class DealingPresentationStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — PostMatchingDelay")]
        [SerializeField] private MMF_Player mmfOnPostMatchingDelayBegin;
        [SerializeField] private MMF_Player mmfOnPostMatchingDelayEnd;

        [Header("MMF Feedbacks — StartIntro Badge")]
        [SerializeField] private MMF_Player mmfOnStartIntroBegin;
        [SerializeField] private MMF_Player mmfOnStartIntroEnd;

        [Header("MMF Feedbacks — PreDealDelay")]
        [SerializeField] private MMF_Player mmfOnPreDealDelayBegin;
        [SerializeField] private MMF_Player mmfOnPreDealDelayEnd;

        protected override void SubscribeAll()
        {
            // For example, a Seconds value of 2 logs "PostMatchingDelayBegin 2s" and plays the
            // Begin MMF at once. The matching End MMF waits for PostMatchingDelayEnd.
            Subscribe<PostMatchingDelayBegin>(ev =>
            {
                Log($"PostMatchingDelayBegin {ev.Seconds}s");
                SafePlay(mmfOnPostMatchingDelayBegin);
            });
            Subscribe<PostMatchingDelayEnd>(_ =>
            {
                Log($"PostMatchingDelayEnd");
                SafePlay(mmfOnPostMatchingDelayEnd);
            });
            Subscribe<StartIntroBegin>(ev =>
            {
                Log($"StartIntroBegin {ev.DurationSec}s");
                SafePlay(mmfOnStartIntroBegin);
            });
            Subscribe<StartIntroEnd>(_ =>
            {
                Log($"StartIntroEnd");
                SafePlay(mmfOnStartIntroEnd);
            });
            Subscribe<PreDealDelayBegin>(ev =>
            {
                Log($"PreDealDelayBegin {ev.Seconds}s");
                SafePlay(mmfOnPreDealDelayBegin);
            });
            Subscribe<PreDealDelayEnd>(_ =>
            {
                Log($"PreDealDelayEnd");
                SafePlay(mmfOnPreDealDelayEnd);
            });
        }
    }
}
