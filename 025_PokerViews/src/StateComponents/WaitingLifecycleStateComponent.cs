/*
 * Plays Inspector-assigned feedback players when the Waiting phase is entered or left and when the
 * matching display begins or ends. The base class calls SubscribeAll only after Bind finds an
 * event bus, and disposes these subscriptions on Unbind or destroy.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// <para><b>Waiting (Phase=0) lifecycle MMF 発火用 component</b></para>
    /// <para>
    /// Phase enter/exit と Matching Display の Begin/End で対応する MMF を発火する。
    /// </para>
    /// </summary>
    [AddComponentMenu("Poker/State Components/Waiting/Waiting Lifecycle State")]
    public sealed class WaitingLifecycleStateComponent : StateComponentBase
    {
        /// <summary>
        /// Any slot may stay empty, because SafePlay skips a null player.
        /// </summary>
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] MMF_Player mmfOnPhaseEnter;
        [SerializeField] MMF_Player mmfOnPhaseExit;

        [Header("MMF Feedbacks — Matching Display")]
        [SerializeField] MMF_Player mmfOnMatchingDisplayBegin;
        [SerializeField] MMF_Player mmfOnMatchingDisplayEnd;

        protected override void SubscribeAll()
        {
            // Phase events are received for every phase, so each handler returns early unless the
            // phase is Waiting.
            Subscribe<PhaseEnter>(ev => { if (ev.Phase != RoundPhase.Waiting) return; Log("PhaseEnter(Waiting)"); SafePlay(mmfOnPhaseEnter); });
            Subscribe<PhaseExit>(ev => { if (ev.Phase != RoundPhase.Waiting) return; Log("PhaseExit(Waiting)"); SafePlay(mmfOnPhaseExit); });
            // Matching display events fire their players without any phase check.
            Subscribe<MatchingDisplayBegin>(_ => { Log("MatchingDisplayBegin"); SafePlay(mmfOnMatchingDisplayBegin); });
            Subscribe<MatchingDisplayEnd>(_ => { Log("MatchingDisplayEnd"); SafePlay(mmfOnMatchingDisplayEnd); });
        }
    }
}
