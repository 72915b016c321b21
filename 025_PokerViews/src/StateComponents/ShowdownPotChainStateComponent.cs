/*
 * Plays the showdown's pot-award chain, with begin and end feedbacks for pot distribution, the
 * chip flight to the winners, and the hand-rank and win/lose badges. Most handlers only log and
 * play. The hand-rank reveal can also shake the camera. The win/lose reveal hands off to the next
 * step by publishing WinLoseRevealEnd on the bus once its player finishes. This component also
 * subscribes to WinLoseRevealEnd, so its own end handler reacts to that publish.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Showdown/Showdown PotChain State")]
    public sealed class ShowdownPotChainStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Pot Distribution")]
        [SerializeField] private MMF_Player mmfOnPotDistributeBegin;
        [SerializeField] private MMF_Player mmfOnPotAwarded;
        [SerializeField] private MMF_Player mmfOnPotDistributeEnd;

        [Header("MMF Feedbacks — Chip Flight")]
        [SerializeField] private MMF_Player mmfOnChipsToWinnerBegin;
        [SerializeField] private MMF_Player mmfOnChipsToWinnerEnd;

        [Header("MMF Feedbacks — Tail Badges")]
        [SerializeField] private MMF_Player mmfOnHandRankRevealBegin;
        [SerializeField] private MMF_Player mmfOnHandRankRevealEnd;
        [SerializeField] private MMF_Player mmfOnWinLoseRevealBegin;
        [SerializeField] private MMF_Player mmfOnWinLoseRevealEnd;

        [Header("Camera Shake (役 reveal 時)")]
        [Tooltip("カメラシェイクに使う SimpleCameraShake。未設定なら Camera.main から自動探索。")]
        [SerializeField] private SimpleCameraShake cameraShake;

        [Tooltip("役 (HandRank) badge が出るタイミング (HandRankRevealBegin) でカメラを揺らす。\nBetChipAnimating の chip 揺れと同じ SimpleCameraShake パターン (2026-05-27 追加)。")]
        [SerializeField] private bool shakeOnHandRankReveal = true;

        protected override void SubscribeAll()
        {
            Subscribe<PotDistributeBegin>(ev =>
            {
                // A null Winners array is replaced by an empty one, so the log reads winners=[]
                // and does not fail. Winners {2, 5} with pot 300 log as winners=[2,5] pot=$300.
                Log($"PotDistributeBegin winners=[{string.Join(",", ev.Winners ?? new int[0])}] pot=${ev.TotalPot}");
                SafePlay(mmfOnPotDistributeBegin);
            });
            Subscribe<PotAwarded>(ev =>
            {
                // Seat and amount are only logged, so every PotAwarded replays the same player.
                Log($"PotAwarded s{ev.Seat} +${ev.Amount}");
                SafePlay(mmfOnPotAwarded);
            });
            Subscribe<PotDistributeEnd>(_ =>
            {
                Log("PotDistributeEnd");
                SafePlay(mmfOnPotDistributeEnd);
            });

            Subscribe<ChipsToWinnerBegin>(ev =>
            {
                Log($"ChipsToWinnerBegin winners=[" + string.Join(",", ev.WinnerSeats ?? new int[0]) + "]");
                SafePlay(mmfOnChipsToWinnerBegin);
            });
            Subscribe<ChipsToWinnerEnd>(_ =>
            {
                Log("ChipsToWinnerEnd");
                SafePlay(mmfOnChipsToWinnerEnd);
            });

            Subscribe<HandRankRevealBegin>(ev =>
            {
                Log($"HandRankRevealBegin {ev.DurationSec}s");
                SafePlay(mmfOnHandRankRevealBegin);
                if (shakeOnHandRankReveal) TryShake();
            });
            Subscribe<HandRankRevealEnd>(_ =>
            {
                Log("HandRankRevealEnd");
                SafePlay(mmfOnHandRankRevealEnd);
            });

            // The win/lose reveal drives the next step. WinLoseRevealEnd is published only after
            // this player completes, or right away when no player is assigned or it does not start.
            Subscribe<WinLoseRevealBegin>(ev =>
            {
                Log("WinLoseRevealBegin winners=[" + string.Join(",", ev.WinnerSeats ?? new int[0]) + "]");
                if (mmfOnWinLoseRevealBegin != null)
                {
                    // 念のため enable TriggerMMFeedbacksEvents (Hand/Table の sibling と同 path)。
                    mmfOnWinLoseRevealBegin.Events.TriggerMMFeedbacksEvents = true;
                    // MMF 完了時に WinLoseRevealEnd を publish する一度切りの listener。
                    UnityEngine.Events.UnityAction onComplete = null;
                    // completed records whether onComplete has already run, which can happen
                    // inside SafePlay if the player finishes within that call. The check after
                    // SafePlay reads it so that WinLoseRevealEnd is not published twice.
                    bool completed = false;
                    // onComplete is declared before it is assigned so the lambda can refer to
                    // itself and remove its own listener. No leftover handler then republishes on
                    // a later play of the same player.
                    onComplete = () =>
                    {
                        completed = true;
                        mmfOnWinLoseRevealBegin.Events.OnComplete.RemoveListener(onComplete);
                        Log("WinLoseReveal MMF OnComplete → publishing WinLoseRevealEnd (event-driven)");
                        bus?.Publish(new WinLoseRevealEnd());
                    };
                    mmfOnWinLoseRevealBegin.Events.OnComplete.AddListener(onComplete);
                    SafePlay(mmfOnWinLoseRevealBegin);
                    // If the player has neither finished nor started playing after SafePlay,
                    // OnComplete would never arrive. The handler is therefore invoked directly: it
                    // removes the listener and publishes WinLoseRevealEnd at once.
                    if (!completed && !mmfOnWinLoseRevealBegin.IsPlaying) onComplete();
                }
                else
                {
                    // MMF 未設定ならそのまま即時 publish (Prefab Swap 忘れへの保険)。
                    Log("WinLoseRevealBegin: mmfOnWinLoseRevealBegin is null — publishing WinLoseRevealEnd immediately (no MMF to wait for)");
                    bus?.Publish(new WinLoseRevealEnd());
                }
            });
            Subscribe<WinLoseRevealEnd>(_ =>
            {
                Log("WinLoseRevealEnd");
                SafePlay(mmfOnWinLoseRevealEnd);
            });
        }

        /// <summary>
        /// Finds the shake component lazily. When none is assigned, it looks on Camera.main and
        /// caches what it finds, so the lookup repeats only while nothing has been found. With no
        /// main camera or no component, it does nothing.
        /// </summary>
        private void TryShake()
        {
            if (cameraShake == null)
            {
                var main = Camera.main;
                if (main != null) cameraShake = main.GetComponent<SimpleCameraShake>();
            }
            if (cameraShake != null) cameraShake.Shake();
        }
    }
}
