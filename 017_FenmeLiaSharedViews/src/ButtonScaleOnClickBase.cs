/*
 * Plays a two-step scale punch on a Button whenever it receives a pointer click: it shrinks to
 * pressedScale of the resting scale, then springs back with an OutBack overshoot. The resting
 * scale is captured once, either in Awake or on the first click. Each click kills the previous
 * sequence and snaps back to the resting scale before starting again, so rapid clicks never
 * compound the shrink. A ButtonShowHideBase on the same object has its show animation completed
 * first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FenmeLia.Shared.Views
{
    [RequireComponent(typeof(Button))]
    public abstract class ButtonScaleOnClickBase :
        MonoBehaviour, IPointerClickHandler
    {
        [UnityEngine.Tooltip("押下時の最小スケール倍率 (0.75 = 75%)")]
        [SerializeField] private float pressedScale = 0.75f;
        [UnityEngine.Tooltip("押下フェーズの duration (秒)。1.0 → pressedScale。")]
        [SerializeField] private float pressDuration = 0.05f;

        [UnityEngine.Tooltip("解放フェーズの duration (秒)。pressedScale → (overshoot) → 1.0 を Ease.OutBack 1 段階で。")]
        [SerializeField] private float releaseDuration = 0.15f;

        [UnityEngine.Tooltip("Ease.OutBack の overshoot 強度。")]
        [SerializeField] private float backOvershoot = 4f;

        private Vector3 originalScale;
        private bool originalScaleCaptured;
        private Tween tween;

        private void Awake() => CaptureOriginalScaleIfNeeded();

        private void CaptureOriginalScaleIfNeeded()
        {
            if (originalScaleCaptured) return;
            originalScale = transform.localScale;
            originalScaleCaptured = true;
        }

        public void OnPointerClick(PointerEventData eventData) => PlayPunch();

        private void PlayPunch()
        {
            // ButtonShowHide が付いていて Show 演出中なら即完了させて
            // DOKill で位置ずれするのを防ぐ（Show→押下で 0.5s 待たされる問題の対策）
            var showHide = GetComponent<ButtonShowHideBase>();
            if (showHide != null) showHide.CompleteShowImmediate();

            CaptureOriginalScaleIfNeeded();
            // Killing the running sequence and resetting to originalScale means a click mid-punch
            // restarts from full size. With a resting scale of 2 and pressedScale 0.75, every
            // press targets 1.5.
            tween?.Kill();
            transform.localScale = originalScale;

            var s = DOTween.Sequence();
            s.Append(transform.DOScale(originalScale * pressedScale, pressDuration).SetEase(Ease.OutQuad));
            s.Append(transform.DOScale(originalScale, releaseDuration).SetEase(Ease.OutBack, backOvershoot));
            tween = s;
        }

        private void OnDestroy()
        {
            tween?.Kill();
        }
    }
}
