using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Reversi.Views
{
    /// <summary>
    /// Button に付けて PopHide / PopShow を公開する小コンポーネント。
    /// 既存 GameObject の localScale 値を base scale として保持し、Hide で 0 に、Show で OutBack overshoot 付きで
    /// 元の値へ pop する。DOTween を使用する。
    /// </summary>
    [RequireComponent(typeof(Button))]
    public sealed class ButtonPopFader : MonoBehaviour
    {
        [Tooltip("ポップ消失の duration (秒)。InBack で 0 まで縮む。")]
        [SerializeField] private float hideDuration = 0.22f;
        [Tooltip("ポップ復元の duration (秒)。OutBack で 0 → baseScale へバウンド。")]
        [SerializeField] private float showDuration = 0.38f;
        [Tooltip("ポップ復元時の OutBack overshoot 強度。")]
        [SerializeField] private float showOvershoot = 5f;

        private Vector3 baseScale = Vector3.one;
        private bool baseCaptured;

        private void Awake()
        {
            CaptureBaseIfNeeded();
        }

        private void CaptureBaseIfNeeded()
        {
            // Captured only once, so a scale of zero left over from a hide is never taken as the
            // base.
            if (baseCaptured) return;
            // Scene に置いた初期 localScale を基準に保持する (Hide で 0 にしても再 Show で戻す基準)。
            baseScale = transform.localScale;
            baseCaptured = true;
        }

        public void PopHide()
        {
            CaptureBaseIfNeeded();
            // Kills a running tween without completing it, so a pending show cannot snap to full
            // scale mid-hide.
            transform.DOKill(false);

            // 消失中は押せないよう無効化しておく。
            Button btn = GetComponent<Button>();
            // PopShow never sets interactable back to true; the caller must re-enable the button.
            if (btn != null) btn.interactable = false;

            transform.DOScale(Vector3.zero, hideDuration)
                .SetEase(Ease.InBack)
                .SetLink(gameObject);
        }

        public void PopShow()
        {
            CaptureBaseIfNeeded();
            transform.DOKill(false);

            // scale を 0 にしてからオーバーシュートで baseScale に戻す。
            transform.localScale = Vector3.zero;
            transform.DOScale(baseScale, showDuration)
                .SetEase(Ease.OutBack, showOvershoot)
                .SetLink(gameObject);
        }
    }
}
