/*
 * Shows a card-select badge once per ShoeIntroBegin event, then signals that the intro is over.
 * Play makes the badge visible and tweens its scale from zero to one. HoldThenOut waits out the
 * rest of the display time, tweens the scale back to zero and hides the badge. PublishEnd then
 * publishes ShoeIntroEnd and asks the game session to send dealing-ready. The routine field holds
 * the one running sequence, so a repeated event or Unbind can cancel it before it publishes.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using DG.Tweening;
using Minigame.Shell.Fsm;
using Baccarat.Adapters;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// ShoeIntroBegin → Badge_CardSelect popup を 1 回表示 → ShoeIntroEnd publish。
    /// 対応 FSM state: Shoe_intro。
    ///
    /// 演出設計:
    ///   - 運び層 = Badge_CardSelect prefab 由来の GameObject
    ///   - Tween = pop-in → hold → pop-out の 3 段階 (DOTween の localScale Tween)
    ///
    /// scene hook:
    ///   - badgeRoot: scene に配置した Badge_CardSelect prefab instance への参照。SetActive(false) で待機。
    /// </summary>
    public sealed class DealCardBadgePresentationStateComponent : StateComponentBase {
        [Tooltip("Badge_CardSelect prefab 由来の scene 配置インスタンス。SetActive(false) で待機。")]
        [SerializeField] private GameObject badgeRoot;

        [Tooltip("badge を表示する総時間 (秒、pop in + hold + pop out)。経過後に End publish。")]
        [SerializeField] private float displayDuration = 2.0f;
        [SerializeField] private float popInDuration = 0.35f;
        [SerializeField] private float popOutDuration = 0.25f;

        [SerializeField] private Ease popInEase = Ease.OutBack;
        [SerializeField] private Ease popOutEase = Ease.InBack;

        [SerializeField] private BaccaratGame game;

        private Coroutine routine;
        private RectTransform badgeRt;

        protected override void SubscribeAll()
        {
            // Falls back to a scene search when no game was assigned; PublishEnd skips the session
            // call if none is found.
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (badgeRoot != null) badgeRt = badgeRoot.GetComponent<RectTransform>();
            Subscribe<ShoeIntroBegin>(_ => Play());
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
            Log("ShoeIntro badge (CardSelect)");
            // Without a badge, the end event and the dealing-ready call happen at once, with no
            // animation or delay.
            if (badgeRoot == null) { PublishEnd(); return; }
            // Stopping the previous sequence keeps a single HoldThenOut alive, so a repeated begin
            // event produces one end publish.
            if (routine != null) StopCoroutine(routine);

            badgeRoot.SetActive(true);
            // Animator は DOTween の localScale Tween とぶつかるため無効化する。
            var animator = badgeRoot.GetComponent<Animator>();
            if (animator != null) animator.enabled = false;

            // 初期 Vector3.zero から pop in。
            var tr = badgeRoot.transform;
            // Killing by the transform target removes any leftover pop-out tween that would
            // otherwise keep driving the scale after it is reset to zero.
            DOTween.Kill(tr, false);
            tr.localScale = Vector3.zero;
            DOTween.To(() => tr.localScale, v => tr.localScale = v, Vector3.one, popInDuration)
                .SetEase(popInEase)
                .SetTarget(tr)
                .SetLink(badgeRoot)
                ;
            routine = StartCoroutine(HoldThenOut());
        }

        private IEnumerator HoldThenOut()
        {
            // The hold is what remains of displayDuration after both pops: 2.0 − 0.35 − 0.25 = 1.4
            // s, so the pop-out starts at 1.75 s and the total is 2.0 s. A displayDuration under
            // 0.6 s clamps the hold to zero, and the total becomes 0.6 s.
            var holdDuration = Mathf.Max(0f, displayDuration - popInDuration - popOutDuration);
            yield return new WaitForSeconds(popInDuration + holdDuration);

            if (badgeRoot != null)
            {
                var tr = badgeRoot.transform;
                DOTween.Kill(tr, false);
                DOTween.To(() => tr.localScale, v => tr.localScale = v, Vector3.zero, popOutDuration)
                    .SetEase(popOutEase)
                    .SetTarget(tr)
                    .SetLink(badgeRoot)
                    ;
                yield return new WaitForSeconds(popOutDuration);
                badgeRoot.SetActive(false);
            }
            routine = null;
            PublishEnd();
        }

        private void PublishEnd()
        {
            if (bus != null) bus.Publish(new ShoeIntroEnd());
            var session = game != null ? game.Session : null;
            session?.SendDealingReady();
        }
    }
}
