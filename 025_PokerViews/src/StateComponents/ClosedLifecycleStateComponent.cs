/*
 * Plays MMF feedbacks at the boundaries of RoundPhase.Finished, although the component name and
 * menu path say Closed. The filter in both handlers is the only thing that ties it to that phase.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Finished phase の boundary 駆動コンポーネント。
    /// PhaseEnter(Finished) / PhaseExit(Finished) で対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Closed/Closed Lifecycle State")]
    public sealed class ClosedLifecycleStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] private MMF_Player mmfOnPhaseEnter;
        [SerializeField] private MMF_Player mmfOnPhaseExit;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                // Phase events arrive for every phase. Without this check the MMF would fire on
                // every phase entry.
                if (ev.Phase != RoundPhase.Finished) return;
                Log($"PhaseEnter(Finished)");
                SafePlay(mmfOnPhaseEnter);
            });
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Finished) return;
                Log($"PhaseExit(Finished)");
                SafePlay(mmfOnPhaseExit);
            });
        }
    }
}
