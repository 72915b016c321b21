/*
 * Plays separate feedbacks as the Draw phase is entered and as it is left. Both handlers listen to
 * phase-wide events and return early for any phase other than Draw, so the two players follow only
 * the Draw boundaries.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Draw/Draw Lifecycle State")]
    public sealed class DrawLifecycleStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] private MMF_Player mmfOnPhaseEnter;
        [SerializeField] private MMF_Player mmfOnPhaseExit;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                // The same check guards the exit handler below; without it these players would run
                // on every phase change.
                if (ev.Phase != RoundPhase.Draw) return;
                Log("PhaseEnter(Draw)");
                SafePlay(mmfOnPhaseEnter);
            });

            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Draw) return;
                Log("PhaseExit(Draw)");
                SafePlay(mmfOnPhaseExit);
            });
        }
    }
}
