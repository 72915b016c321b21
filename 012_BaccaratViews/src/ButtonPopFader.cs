/*
 * Animates a button in and out by tweening its localScale with DOTween. The resting scale is read
 * from the transform once, the first time either Awake or a pop call needs it. Both pop calls kill
 * any running tween on the transform before starting their own, so hide and show can be called in
 * any order without two tweens fighting.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// ボタンを popshow で表示/非表示する UI 演出補助。
    ///
    /// 演出は transform.localScale を DOTween で制御する。
    /// 消失は InBack で 0 まで縮め、復元は OutBack のオーバーシュートで baseScale へ戻す。
    /// </summary>
    [RequireComponent(typeof(Button))]
    public sealed class ButtonPopFader : MonoBehaviour
    {
        [Tooltip("ポップ消失の duration (秒)。InBack で 0 まで縮む。")]
        [SerializeField] private float hideDuration = 0.22f;

        [Tooltip("ポップ復元の duration (秒)。OutBack で 0 → baseScale へバウンド。")]
        [SerializeField] private float showDuration = 0.38f;

        /// <summary>
        /// Passed as the OutBack overshoot amount. A larger value makes the button swell further
        /// past baseScale before settling.
        /// </summary>
        [Tooltip("ポップ復元時の OutBack overshoot 強度。")]
        [SerializeField] private float showOvershoot = 5f;

        // base 値は SerializeField を持たせず、初回に実測値を記録する。
        private Vector3 baseScale = Vector3.one;
        /// <summary>
        /// Makes the capture happen only once. A later PopHide, which leaves the scale at zero,
        /// therefore never overwrites the recorded resting scale.
        /// </summary>
        private bool    baseCaptured;

        private void Awake()
        {
            CaptureBaseIfNeeded();
        }

        private void CaptureBaseIfNeeded()
        {
            if (baseCaptured) return;
            // Example: a scale of (0, 0, 0) is recorded as (1, 1, 1), while (0.8, 0.8, 1) is kept
            // as it is. The fallback applies only when all three axes are below the threshold.
            var ls = transform.localScale;
            // ほぼ 0 で記録されてしまった場合に備えて Vector3.one へフォールバックする。
            baseScale = (ls.x < 0.0001f &&
                         ls.y < 0.0001f &&
                         ls.z < 0.0001f)
                ? Vector3.one
                : ls;
            baseCaptured = true;
        }

        /// <summary>ボタンをポップ消失させる（scale: baseScale → 0）。InBack で overshoot しながら縮む。</summary>
        public void PopHide()
        {
            CaptureBaseIfNeeded();
            transform.DOKill();
            var b = GetComponent<Button>();
            // Clicks are blocked at once, before the shrink finishes.
            if (b != null) b.interactable = false;

            // SetLink ties the tween to this GameObject, so destroying the button also kills the
            // tween.
            transform.DOScale(Vector3.zero, hideDuration)
                .SetEase(Ease.InBack)
                .SetLink(gameObject);
        }

        /// <summary>ボタンをポップ復元する（scale: 0 → baseScale）。OutBack でオーバーシュートしながら戻る。</summary>
        public void PopShow()
        {
            CaptureBaseIfNeeded();
            transform.DOKill();
            // Starting from zero makes the pop run the full 0 → baseScale curve, even when PopShow
            // interrupts a half-finished hide.
            transform.localScale = Vector3.zero;

            transform.DOScale(baseScale, showDuration)
                .SetEase(Ease.OutBack, showOvershoot)
                .SetLink(gameObject);
        }
    }
}
