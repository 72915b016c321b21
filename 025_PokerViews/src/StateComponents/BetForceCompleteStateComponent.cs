/*
 * Plays one MMF whenever the Bet phase is exited. It listens to the generic PhaseExit event and
 * drops every other phase. It keys only on the phase value, so a normal exit and a forced exit
 * look the same here.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Bet phase 終了 (= PhaseExit(Bet)) 駆動コンポーネント。
    /// PhaseExit(Bet) 受信を「Bet 完了」として解釈する (通常遷移/強制完了どちらでも発火)。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Bet/Bet ForceComplete State")]
    public sealed class BetForceCompleteStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnBetComplete;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Bet) return;
                Log($"PhaseExit(Bet) — Bet complete (normal or forced)");
                SafePlay(mmfOnBetComplete);
            });
        }
    }
}
