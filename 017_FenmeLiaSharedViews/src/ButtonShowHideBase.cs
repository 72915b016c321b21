using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// Pops a button in (0 → overshoot → 1) and out (1 → overshoot → 0), then deactivates it.
    /// isShowing tracks the intended state, which may differ from activeSelf while a hide is still
    /// playing.
    /// </summary>
    public abstract class ButtonShowHideBase : MonoBehaviour
    {
        [UnityEngine.Tooltip("各フェーズ duration (秒)。Show: 0→1.2→1、Hide: 1→1.2→0 の合計時間。")]
        [SerializeField] private float duration = 0.5f;

        [UnityEngine.Tooltip("オーバーシュート時のスケール (1.2 で 20% 拡大)。")]
        [SerializeField] private float overshootScale = 1.2f;

        private Vector3 originalScale = Vector3.one;
        private bool originalScaleCaptured;
        private Tween tween;
        private bool isShowing;

        public bool IsFullyShown { get; private set; }

        private void Awake()
        {
            CaptureOriginalScaleIfNeeded();
            // An object that starts active counts as shown, so an early Show() call does nothing.
            isShowing = gameObject.activeSelf;
        }

        private void CaptureOriginalScaleIfNeeded()
        {
            // A near-zero scale is not taken as the original and is retried on later calls. This
            // matters because a hidden button saved at scale 0 would otherwise become permanently
            // invisible.
            if (originalScaleCaptured) return;
            // 現在のスケールが極小 (< 0.001) なら 0 とみなし
            // デフォルトの Vector3.one を使う（この場合は取得済みにしない）。
            if (transform.localScale.sqrMagnitude > 0.001f)
            {
                originalScale = transform.localScale;
                originalScaleCaptured = true;
            }
            else
            {
                originalScale = Vector3.one;
            }
        }

        private void OnEnable()
        {
            // ゲーム再生中でない (Editor の prefab view / 編集モードでの active 化等) は
            // 演出を入れず即表示扱い。
            if (!Application.isPlaying) return;

            // Every activation in play mode replays the pop-in, including a SetActive(true) from
            // outside Show().
            isShowing = true;
            PlayShowAnim();
        }

        /// <summary>
        /// 表示する。既に Showing 中かつアクティブなら何もしない。
        /// 非アクティブなら gameObject.SetActive(true) → OnEnable → PlayShowAnim の順で演出が始まる。
        /// </summary>
        public void Show()
        {
            // 演出中または Show 済みで何もしない
            if (isShowing && gameObject.activeSelf) return;
            isShowing = true;

            // 非アクティブなら SetActive(true) のみ要求し、アニメは OnEnable に任せる。
            // 既にアクティブなら直接 PlayShowAnim を呼ぶ。
            if (!gameObject.activeSelf)
            {
                // SetActive(true) を呼ぶと OnEnable → 演出 に再入する。
                gameObject.SetActive(true);
                // OnEnable runs the animation; calling PlayShowAnim here as well would start it
                // twice.
                return;
            }

            PlayShowAnim();
        }

        /// <summary>
        /// 非表示にする。既に isShowing == false、または非アクティブなら何もしない。
        /// 演出中は interactable を false にし、演出完了後に非アクティブにする。
        /// </summary>
        public void Hide()
        {
            // A second Hide while one is already playing is ignored, so the shrink is not
            // restarted.
            if (!isShowing) return;
            if (!gameObject.activeSelf) return;
            isShowing = false;

            // 演出中の多重押し防止。アニメ完了後に duration の 1/2 → 0 を経て SetActive(false) になる。
            var btn = GetComponent<Button>();
            // Disabled during the shrink so a press cannot land on a button that is disappearing.
            // Show re-enables it.
            if (btn != null) btn.interactable = false;

            PlayHideAnim();
        }

        /// <summary>
        /// 任意の bool で Show / Hide を切り替える薄いラッパー。
        /// 判定は Hide / Show 側に委譲するため、ここでは単純な分岐のみ。
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (visible) Show(); else Hide();
        }

        private void PlayShowAnim()
        {
            CaptureOriginalScaleIfNeeded();
            tween?.Kill();
            IsFullyShown = false;

            // Hide で無効化した interactable を Show 時に再有効化する。
            var btn = GetComponent<Button>();
            if (btn != null) btn.interactable = true;

            // Scale が originalScale の近傍でないときは 0 から開始する。
            bool alreadyNearOriginal =
                originalScale.sqrMagnitude > 0.0001f &&
                Mathf.Abs(transform.localScale.sqrMagnitude - originalScale.sqrMagnitude)
                    < originalScale.sqrMagnitude * 0.3f;
            // If the squared magnitude is within 30% of the original, the hop starts from the
            // current size. A show that interrupts a hide therefore does not jump back to zero.
            // Example: original scale 1 gives sqrMagnitude 3, so a sqrMagnitude between 2.1 and
            // 3.9 counts as near.
            if (!alreadyNearOriginal)
            {
                transform.localScale = Vector3.zero;
            }

            // The total duration is split evenly between the two phases, so 0.5 s gives 0.25 s up
            // and 0.25 s down.
            float phase = duration * 0.5f;
            var s = DOTween.Sequence();
            // ホップ: 0 / 現在値 → 1.2 倍
            s.Append(transform.DOScale(originalScale * overshootScale, phase).SetEase(Ease.OutQuad));
            // 減拠り: 1.2 → 1.0
            s.Append(transform.DOScale(originalScale, phase).SetEase(Ease.InQuad));

            s.OnComplete(() =>
            {
                // Guards against the callback firing after the component is destroyed.
                if (this != null)
                {
                    IsFullyShown = true;
                }
            });

            tween = s;
        }

        /// <summary>
        /// Show 演出中なら即座に完了させる（tween を完了 + scale を originalScale に強制）。
        /// ButtonScaleOnClick が PlayPunch する前に呼ぶことで、Show→押下時に
        /// 0.5秒待たされる & DOKill 位置ずれを防ぐ。
        /// </summary>
        public void CompleteShowImmediate()
        {
            // Does nothing while hidden or hiding, so a click during the hide does not snap the
            // button back to full size.
            if (!isShowing) return;
            if (tween != null && tween.IsActive())
            {
                // Completing with callbacks lets the OnComplete set IsFullyShown as a normal
                // finish would.
                tween.Complete(withCallbacks: true);
                tween = null;
            }
            // tween が既に Kill / 完了済みでも scale を保証する
            CaptureOriginalScaleIfNeeded();
            transform.localScale = originalScale;
            IsFullyShown = true;
        }

        private void PlayHideAnim()
        {
            CaptureOriginalScaleIfNeeded();
            tween?.Kill();
            IsFullyShown = false;

            float phase = duration * 0.5f;
            var s = DOTween.Sequence();
            // ホップ: 現在値 → 1.2 倍
            s.Append(transform.DOScale(originalScale * overshootScale, phase).SetEase(Ease.OutQuad));
            // 収縮: 1.2 → 0
            s.Append(transform.DOScale(Vector3.zero, phase).SetEase(Ease.InQuad));

            s.OnComplete(() =>
            {
                if (this != null)
                {
                    // Deactivation goes through OnDisable, which resets the flags and restores the
                    // scale. The next enable then starts from a known state.
                    gameObject.SetActive(false);
                }
            });

            tween = s;
        }

        private void OnDisable()
        {
            tween?.Kill();
            tween = null;
            isShowing = false;
            IsFullyShown = false;

            // 取得済みの originalScale で localScale を書き戻しておく。
            if (originalScaleCaptured)
            {
                // Keeps the object from being saved or re-enabled at a mid-tween or zero scale.
                transform.localScale = originalScale;
            }
        }

        private void OnDestroy()
        {
            tween?.Kill();
        }
    }
}
