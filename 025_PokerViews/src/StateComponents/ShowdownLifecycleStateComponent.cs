/*
 * Plays one feedback on entering Showdown and another on leaving it. Each handler receives every
 * PhaseEnter or PhaseExit and returns early unless the phase is Showdown, so transitions of other
 * phases never reach these players.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Showdown/Showdown Lifecycle State")]
    public sealed class ShowdownLifecycleStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] private MMF_Player mmfOnPhaseEnter;
        [SerializeField] private MMF_Player mmfOnPhaseExit;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                // The check comes before logging, so other phases leave no log line either.
                if (ev.Phase != RoundPhase.Showdown) return;
                Log("PhaseEnter(Showdown)");
                SafePlay(mmfOnPhaseEnter);
            });

            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Showdown) return;
                Log("PhaseExit(Showdown)");
                SafePlay(mmfOnPhaseExit);
            });
        }
    }
}
