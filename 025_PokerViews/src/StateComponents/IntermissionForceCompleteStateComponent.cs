/*
 * Plays one feedback when the round leaves the Intermission phase. PhaseExit for any other phase
 * is ignored, and nothing here separates a normal exit from a forced one, so every Intermission
 * exit plays the same player.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Intermission/Intermission ForceComplete State")]
    public sealed class IntermissionForceCompleteStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnIntermissionComplete;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Intermission) return;
                Log("PhaseExit(Intermission) — Intermission complete (normal or forced)");
                SafePlay(mmfOnIntermissionComplete);
            });
        }
    }
}
