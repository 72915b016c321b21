/*
 * Shows the duel badge once per DramaWaitEnd and passes the same side and card index onward. Play
 * publishes DuelBadgeBegin, makes the badge visible with its Animator disabled, and tweens the
 * scale from zero to one. Wait then holds, tweens the scale back to zero, hides the badge and
 * publishes DuelBadgeEnd. The timing matches the card-select badge: pop-in, then the hold left
 * over from displayDuration, then pop-out. Unbind stops the sequence and kills its tweens, so a
 * torn-down state publishes no end event.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using TMPro;
using DG.Tweening;
using Minigame.Shell.Fsm;
using Baccarat.Adapters;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// DramaWaitEnd → Badge_Duel popup を 1 回表示 → DuelBadgeEnd publish。
    /// 対応 FSM state: Badge_Duel。
    ///
    /// 演出設計:
    ///   - pop-in / hold / pop-out を localScale Tween で実施する。
    ///   - 内蔵 Animator は無効化し、DOTween の localScale 操作で pop-in を制御する。
    /// </summary>
    public sealed class DuelBadgePresentationStateComponent : StateComponentBase {
        [Tooltip("Badge_Duel prefab 由来の scene 配置インスタンス。SetActive(false) で待機。\n内蔵 Animator + MMFGate が SetActive(true) で自動 trigger。")]
        [SerializeField] private GameObject badgeRoot;

        [Tooltip("badge を表示する総時間 (秒、pop in + hold + pop out)。経過後に End publish。")]
        [SerializeField] private float displayDuration = 2.0f;
        [SerializeField] private float popInDuration = 0.35f;
        [SerializeField] private float popOutDuration = 0.25f;

        [SerializeField] private Ease popInEase = Ease.OutBack;
        [SerializeField] private Ease popOutEase = Ease.InBack;

        private Coroutine routine;
        private RectTransform badgeRt;
        private bool latestIsBanker;
        private int latestCardIdx;

        protected override void SubscribeAll()
        {
            // Cached for Unbind, which kills tweens by this target; for a UI badge this is the
            // same object as badgeRoot.transform, which the tweens use as their target.
            if (badgeRoot != null) badgeRt = badgeRoot.GetComponent<RectTransform>();
            Subscribe<DramaWaitEnd>(ev =>
            {
                latestIsBanker = ev.IsBanker;
                latestCardIdx = ev.CardIdx;
                Play();
            });
        }

        public override void Unbind()
        {
            if (routine != null) { StopCoroutine(routine); routine = null; }
            if (badgeRt != null) DOTween.Kill(badgeRt, false);
            if (badgeRoot != null) badgeRoot.SetActive(false);
            base.Unbind();
        }

        private void Play()
        {
            DbgLog($"DuelBadge subscribed idx={latestCardIdx} — Play ENTERED");
            // The begin event goes out even when no badge is assigned, so listeners see a begin
            // before the matching end.
            if (bus != null)
                bus.Publish(new DuelBadgeBegin(latestIsBanker, latestCardIdx));

            if (badgeRoot == null)
            {
                DbgLog($"DuelBadge: badgeRoot NULL → PublishEnd() (idx={latestCardIdx})");
                PublishEnd();
                return;
            }
            if (routine != null) StopCoroutine(routine);

            badgeRoot.SetActive(true);
            var animator = badgeRoot.GetComponent<Animator>();
            // Disabled so the DOTween scale tween is not competing with animation on the same
            // object.
            if (animator != null) animator.enabled = false;

            // localScale を Tween で 0 → 1。
            var tr = badgeRoot.transform;
            DOTween.Kill(tr, false);
            tr.localScale = Vector3.zero;
            DOTween.To(() => tr.localScale, v => tr.localScale = v, Vector3.one, popInDuration)
                .SetEase(popInEase)
                .SetTarget(tr)
                .SetLink(badgeRoot)
                ;
            routine = StartCoroutine(Wait());
        }

        private IEnumerator Wait()
        {
            // With the defaults, 2.0 − 0.35 − 0.25 gives a 1.4 s hold; waiting for the pop-in and
            // the hold separately still starts the pop-out at 1.75 s.
            var hold = Mathf.Max(0f, displayDuration - popInDuration - popOutDuration);
            yield return new WaitForSeconds(popInDuration);
            if (badgeRoot != null) _ = badgeRoot.transform;
            yield return new WaitForSeconds(hold);

            DbgLog($"DuelBadge lifted-up (idx={latestCardIdx}) - PublishEnd Next");
            if (badgeRoot != null)
            {
                var tr = badgeRoot.transform;
                // Kills any unfinished pop-in tween first, so the pop-out starts from the current
                // scale without two tweens writing it.
                DOTween.Kill(tr, false);
                DOTween.To(() => tr.localScale, v => tr.localScale = v, Vector3.zero, popOutDuration)
                    .SetEase(popOutEase)
                    .SetTarget(tr)
                    .SetLink(badgeRoot)
                    ;
                yield return new WaitForSeconds(popOutDuration);
                // The badge is hidden only after the pop-out wait so the shrink stays visible, and
                // the end event follows the hide.
                badgeRoot.SetActive(false);
            }
            routine = null;
            PublishEnd();
        }

        private void PublishEnd()
        {
            DbgLog($"DuelBadge PublishEnd(idx={latestCardIdx}) — bus={bus != null}");
            if (bus != null)
                bus.Publish(new DuelBadgeEnd(latestIsBanker, latestCardIdx));
        }

        [Conditional("BACCARAT_BADGE_DEBUG")]
        private static void DbgLog(string msg) { }
    }
}
