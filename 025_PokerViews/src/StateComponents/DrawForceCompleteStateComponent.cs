/*
 * Plays a feedback when the round leaves the Draw phase. The single PhaseExit handler drops exits
 * of every other phase and makes no distinction between a normal and a forced exit, so any Draw
 * exit plays the same player.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Draw/Draw ForceComplete State")]
    public sealed class DrawForceCompleteStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [Tooltip("Draw phase 終了時に再生する MMF。通常遷移/ForceComplete どちらでも発火。")]
        [SerializeField] private MMF_Player mmfOnDrawComplete;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Draw) return;
                Log("PhaseExit(Draw) — Draw complete (normal or forced)");
                SafePlay(mmfOnDrawComplete);
            });
        }
    }
}
