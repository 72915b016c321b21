/*
 * Plays feedbacks on entering and leaving Intermission and at each round end. The two phase
 * handlers filter by phase. The RoundEnd handler has no filter and runs for any RoundEnd that is
 * published, whatever phase is current.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Intermission/Intermission Lifecycle State")]
    public sealed class IntermissionLifecycleStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] private MMF_Player mmfOnPhaseEnter;
        [SerializeField] private MMF_Player mmfOnPhaseExit;

        [Header("MMF Feedbacks — Round Boundary")]
        [SerializeField] private MMF_Player mmfOnRoundEnd;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != RoundPhase.Intermission) return;
                Log("PhaseEnter(Intermission)");
                SafePlay(mmfOnPhaseEnter);
            });

            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Intermission) return;
                Log("PhaseExit(Intermission)");
                SafePlay(mmfOnPhaseExit);
            });

            Subscribe<RoundEnd>(ev =>
            {
                // The round index is only logged; the same round-end player runs for every round.
                Log($"RoundEnd r={ev.RoundIndex}");
                SafePlay(mmfOnRoundEnd);
            });
        }
    }
}
