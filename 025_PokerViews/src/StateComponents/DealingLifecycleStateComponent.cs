/*
 * Combines the Dealing phase boundaries with the round boundary. Phase enter and exit are filtered
 * to RoundPhase.Dealing, while RoundBegin is handled for every round with no filter.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Dealing phase の boundary 駆動コンポーネント。
    /// PhaseEnter(Dealing) / PhaseExit(Dealing) と Round 開始 (RoundBegin) で対応する MMF を再生する。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Dealing/Dealing Lifecycle State")]
    public sealed class DealingLifecycleStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Phase")]
        [SerializeField] private MMF_Player mmfOnPhaseEnter;
        [SerializeField] private MMF_Player mmfOnPhaseExit;

        [Header("MMF Feedbacks — Round Boundary")]
        [SerializeField] private MMF_Player mmfOnRoundBegin;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != RoundPhase.Dealing) return;
                Log($"PhaseEnter(Dealing)");
                SafePlay(mmfOnPhaseEnter);
            });
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Dealing) return;
                Log($"PhaseExit(Dealing)");
                SafePlay(mmfOnPhaseExit);
            });
            // There is no phase check here: the MMF plays on each RoundBegin whatever phase is
            // current. RoundIndex is used only in the log, so every round gets the same feedback.
            Subscribe<RoundBegin>(ev =>
            {
                Log($"RoundBegin r={ev.RoundIndex}");
                SafePlay(mmfOnRoundBegin);
            });
        }
    }
}
