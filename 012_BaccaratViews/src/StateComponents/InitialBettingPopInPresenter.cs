/*
 * Keeps a set of betting UI elements at zero scale until betting starts, then pops them in once
 * with a stagger. The first BetButtonRevealBegin or BetAcceptingBegin sets hasPoppedIn and runs
 * PopInAll; later events of either kind are ignored. PopInAll starts one delayed scale tween per
 * non-null target and attaches a completion callback only to the last one, which refreshes the
 * ChipSelector's selection.
 */
using DG.Tweening;
using UnityEngine;
using Minigame.Shell.Fsm;
using Baccarat.Adapters;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// BetButtonRevealBegin を subscribe し、Inspector で指定した RectTransform 群を scale=0 から scale=1 へ pop in させる。
    /// SubscribeAll / Start で 0 化し、初回の BetButtonRevealBegin / BetAcceptingBegin で 1 に pop in する。
    /// pop-in 完了後に ChipSelector.RefreshSelection() を呼んで selected chip の scale を再適用する。
    /// </summary>
    public sealed class InitialBettingPopInPresenter : StateComponentBase
    {
        [Tooltip("Waiting で scale=0、初回 Betting で scale=1 にポップインする RectTransform 群。配列順序が stagger 順序。")]
        [SerializeField] private RectTransform[] popInTargets;

        [Tooltip("ChipSelector への参照。pop-in 完了後に RefreshSelection() を呼んで selected chip の 1.15 倍 scale を戻す。")]
        [SerializeField] private ChipSelector chipSelector;

        [SerializeField] private float popInDuration = 0.4f;
        [SerializeField] private float staggerDelay = 0.08f;
        [SerializeField] private Ease popInEase = Ease.OutBack;

        /// <summary>
        /// Set by whichever reveal event arrives first and never cleared here, so the pop-in runs
        /// once per component instance.
        /// </summary>
        private bool hasPoppedIn;

        protected override void SubscribeAll()
        {
            if (chipSelector == null)
                chipSelector = FindAnyObjectByType<ChipSelector>();

            HideAllImmediate();

            Subscribe<BetButtonRevealBegin>(_ =>
            {
                if (hasPoppedIn) return;
                hasPoppedIn = true;
                PopInAll();
            });

            // BetButtonRevealBegin が来ない場合の保険。
            Subscribe<BetAcceptingBegin>(_ =>
            {
                if (hasPoppedIn) return;
                hasPoppedIn = true;
                PopInAll();
            });
        }

        /// <summary>
        /// Skips the hide once a pop-in has started, so a reveal event handled before Start is not
        /// undone.
        /// </summary>
        private void Start()
        {
            // pop in 前の初期状態で確実に 0 化する。
            if (!hasPoppedIn) HideAllImmediate();
        }

        private void HideAllImmediate()
        {
            if (popInTargets == null) return;
            foreach (var rt in popInTargets)
            {
                if (rt == null) continue;
                DOTween.Kill(rt, false);
                rt.localScale = Vector3.zero;
            }
        }

        private void PopInAll()
        {
            if (popInTargets == null || popInTargets.Length == 0) return;
            var lastIdx = popInTargets.Length - 1;
            // Finds the last non-null entry, whose tween has the largest delay and so finishes
            // last; if every entry is null, no tween is created.
            for (var i = popInTargets.Length - 1; i >= 0; i--)
            {
                if (popInTargets[i] != null) { lastIdx = i; break; }
            }
            for (var i = 0; i < popInTargets.Length; i++)
            {
                var rt = popInTargets[i];
                if (rt == null) continue;
                DOTween.Kill(rt, false);
                rt.localScale = Vector3.zero;
                // The delay grows with the array index, not with the count of non-null entries: at
                // 0.08 s, index 3 starts at 0.24 s even if index 1 is null.
                var delay = i * staggerDelay;
                var capturedRt = rt;
                var isLast = i == lastIdx;
                var tw = DOTween.To(() => capturedRt.localScale, v => capturedRt.localScale = v, Vector3.one, popInDuration)
                    .SetDelay(delay)
                    .SetEase(popInEase)
                    .SetTarget(rt)
                    .SetLink(rt.gameObject);
                if (isLast)
                    tw.OnComplete(() => { if (chipSelector != null) chipSelector.RefreshSelection(); });
            }
        }

    }
}
