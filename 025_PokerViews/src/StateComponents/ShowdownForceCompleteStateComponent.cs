/*
 * Plays one feedback when the round leaves the Showdown phase. Exits of other phases are dropped
 * by the phase check. Only PhaseExit is observed, so a forced exit is handled exactly like a
 * normal one.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Showdown/Showdown ForceComplete State")]
    public sealed class ShowdownForceCompleteStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnShowdownComplete;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Showdown) return;
                Log("PhaseExit(Showdown) — Showdown complete (normal or forced)");
                SafePlay(mmfOnShowdownComplete);
            });
        }
    }
}
