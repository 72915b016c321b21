/*
 * Treats leaving the Dealing phase as the single completion signal. It plays one MMF on
 * PhaseExit(Dealing) and ignores exits of other phases. DealingLifecycleStateComponent also reacts
 * to this exit through its own slot, so both play if both components are present.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Dealing phase 終了 (= PhaseExit(Dealing)) 駆動コンポーネント。
    /// 通常遷移/ForceComplete どちらでも発火するため、PhaseExit を Dealing 完了イベントとして扱う。
    /// 例: 自動演出の再生完了通知、盤面を操作可能状態に切替 など。
    /// </summary>
    [AddComponentMenu("Poker/State Components/Dealing/Dealing ForceComplete State")]
    public sealed class DealingForceCompleteStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [Tooltip("Dealing phase 終了時に再生する MMF。通常遷移/ForceComplete どちらでも発火。")]
        [SerializeField] private MMF_Player mmfOnDealingComplete;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseExit>(ev =>
            {
                if (ev.Phase != RoundPhase.Dealing) return;
                Log($"PhaseExit(Dealing) — Dealing complete (normal or forced)");
                SafePlay(mmfOnDealingComplete);
            });
        }
    }
}
