/*
 * Pairs PhaseEnter and PhaseExit for the Bet phase with two MMF slots. Both handlers filter on
 * RoundPhase.Bet, so events for other phases are ignored.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Bet phase の boundary 駆動コンポーネント。
    /// PhaseEnter(Bet) で Bet タイム開始、PhaseExit(Bet) で Bet タイム終了の MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Bet/Bet Lifecycle State")]
    public sealed class BetLifecycleStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] private MMF_Player mmfOnPhaseEnter;
        [SerializeField] private MMF_Player mmfOnPhaseExit;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != RoundPhase.Bet) return;
                Log($"PhaseEnter(Bet)");
                SafePlay(mmfOnPhaseEnter);
            });
            // BetForceCompleteStateComponent reacts to the same PhaseExit(Bet), so a scene with
            // both components plays both feedbacks on one exit.
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Bet) return;
                Log($"PhaseExit(Bet)");
                SafePlay(mmfOnPhaseExit);
            });
        }
    }
}
