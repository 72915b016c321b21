/*
 * Shows the bet-time badge when BetTimeIntroBegin arrives and publishes BetTimeIntroEnd when it is
 * done. Play pops the badge in by tweening its scale from zero to one, then starts the HoldThenOut
 * coroutine, which waits, scales the badge back to zero, hides it and publishes End. The coroutine
 * handle and the cached RectTransform are shared with Unbind, which stops both and hides the
 * badge. An intro cut short by Unbind therefore publishes no End. If badgeRoot is unset, End is
 * published at once.
 */
using Baccarat.Adapters;
using DG.Tweening;
using UnityEngine;

namespace Baccarat.Views.StateComponents
{
    /// <summary>BetTimeIntro (ベットTime) の演出本体。<c>displayDuration</c>
    /// 秒間固定で表示してから <c>BetTimeIntroEnd</c> を publish する。
    ///
    /// <para>flow: BetTimeIntroBegin 受信 → badge SetActive(true) →
    /// <c>displayDuration</c> 秒 coroutine → badgeRoot.SetActive(false) →
    /// BetTimeIntroEnd publish</para>
    /// </summary>
    public sealed class BetTimeBadgePresentationStateComponent : StateComponentBase
    {
        [Tooltip("Badge_BetTime prefab 由来の scene 配置インスタンス。SetActive(false) で待機させておく。")]
        [SerializeField] private GameObject badgeRoot;
        [Tooltip("badge を表示する総時間 (秒、pop in + hold + pop out)。経過後に End publish。")]
        [SerializeField] private float displayDuration = 2.0f;
        [Tooltip("scale 0→1 で出現する時間。")]
        [SerializeField] private float popInDuration = 0.35f;
        [Tooltip("scale 1→0 で消える時間。")]
        [SerializeField] private float popOutDuration = 0.25f;
        [Tooltip("pop in / pop out の easing。OutBack/InBack で「ぽよん」感。")]
        [SerializeField] private Ease popInEase = Ease.OutBack;
        [SerializeField] private Ease popOutEase = Ease.InBack;

        /// <summary>
        /// Holds the running HoldThenOut so that a repeated Begin or Unbind can stop it; it is null
        /// when idle.
        /// </summary>
        private Coroutine routine;
        private RectTransform badgeRt;

        protected override void SubscribeAll()
        {
            if (badgeRoot != null)
            {
                // Unbind's Kill matches the pop tweens only because a UI object's transform is
                // this same RectTransform; without one, badgeRt stays null and Unbind kills no
                // tween.
                badgeRt = badgeRoot.GetComponent<RectTransform>();
            }
            Subscribe<BetTimeIntroBegin>(_ => Play());
        }

        public override void Unbind()
        {
            if (routine != null) { StopCoroutine(routine); routine = null; }
            // 進行中の pop tween を殺してから inactive に。
            if (badgeRt != null) DOTween.Kill(badgeRt);
            if (badgeRoot != null) badgeRoot.SetActive(false);
            base.Unbind();
        }

        private void Play()
        {
            Log("BetTimeIntro badge");

            // badgeRoot 未設定なら即 End。
            if (badgeRoot == null)
            {
                PublishEnd();
                return;
            }

            // A Begin that arrives mid-intro restarts the badge, and only the new run publishes
            // End.
            if (routine != null) StopCoroutine(routine);

            // localScale を 0 から pop in。
            badgeRoot.SetActive(true);
            // Animator が DOTween を上書きしないように停止。
            var anim = badgeRoot.GetComponent<Animator>();
            if (anim != null) anim.enabled = false;

            var tr = badgeRoot.transform;
            // Kills a pop-out still running from an earlier play before the scale is reset to
            // zero.
            DOTween.Kill(tr);
            tr.localScale = Vector3.zero;
            DOTween.To(() => tr.localScale, v => tr.localScale = v, Vector3.one, popInDuration)
                .SetEase(popInEase).SetTarget(tr)
                .SetLink(badgeRoot);

            routine = StartCoroutine(HoldThenOut());
        }

        private System.Collections.IEnumerator HoldThenOut()
        {
            // 出現 + 維持の合計時間を displayDuration に揃える (出現 = popInDuration)。
            float holdDur = Mathf.Max(0f, displayDuration - popInDuration - popOutDuration);
            // With the defaults 2.0, 0.35 and 0.25, the hold is 1.4, so this wait is 1.75 s and
            // the total is 2.0 s; if the pop times exceed displayDuration, the hold clamps to 0
            // and the total runs longer.
            yield return new WaitForSeconds(popInDuration + holdDur);

            // pop out で消える。
            if (badgeRoot != null)
            {
                var tr = badgeRoot.transform;
                DOTween.Kill(tr);
                DOTween.To(() => tr.localScale, v => tr.localScale = v, Vector3.zero, popOutDuration)
                    .SetEase(popOutEase).SetTarget(tr)
                    .SetLink(badgeRoot);
                yield return new WaitForSeconds(popOutDuration);
                badgeRoot.SetActive(false);
            }

            // Cleared before publishing, so a handler that starts a new intro synchronously is not
            // stopped by Play's StopCoroutine.
            routine = null;
            PublishEnd();
        }

        private void PublishEnd()
        {
            if (bus != null) bus.Publish(default(BetTimeIntroEnd));
        }
    }
}
