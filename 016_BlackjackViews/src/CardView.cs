/*
 * Shows a card's face or back and animates two motions with DOTween: a deal slide-in and a flip
 * that squashes the scale along one axis. Initialize injects the face and back objects and shows
 * whichever matches IsFaceUp. SetFaceUp either switches the side at once or runs the flip, which
 * swaps the side at its midpoint. The flip and deal tweens are kept in separate fields, so a new
 * call kills only the previous tween of the same kind. Outside play mode both entry points skip
 * animation and just call back.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace Blackjack.Views
{
    /// <summary>
    /// カードのめくり / 配布アニメ制御。
    /// 表 (face) と 裏 (back) の GameObject は Initialize で受け取る。
    /// </summary>
    public sealed class CardView : MonoBehaviour
    {
        /// <summary>現在表かどうか。初期は true。</summary>
        public bool IsFaceUp { get; private set; } = true;

        /// <summary>
        /// The offset is added to the card's current local position to get the start point, e.g. a
        /// card resting at (0,0,0) starts at (0.6,0,0) and slides back to the origin.
        /// </summary>
        [Header("Deal Animation")]
        [Tooltip("配布アニメの開始位置オフセット (local space)。横スライドさせたいなら X に正値。")]
        [SerializeField] private Vector3 dealStartOffset = new Vector3(0.6f, 0f, 0f);

        [Tooltip("配布アニメ duration (秒)")]
        [SerializeField] private float dealDuration = 0.4f;

        [Tooltip("配布アニメで scale 0→1 を有効にするか (false なら最初から実寸で動くだけ)")]
        [SerializeField] private bool dealUseScalePop = true;

        /// <summary>
        /// Each component above 0.5 marks an axis to squash, so more than one axis can be collapsed
        /// at the same time.
        /// </summary>
        [Header("Flip Animation (Scale squish)")]
        [Tooltip("どの軸を 1→0→1 に潰すか。HandView root が Y軸 90° 回転しているため、見た目の対応が反転している点に注意。\n(0,0,1)=Z軸 → 画面で横方向に潰す（推奨デフォルト）\n(1,0,0)=X軸 → 画面で奥行/縦方向に潰す\n(0,1,0)=Y軸 → 厚み方向（ほぼ見えない）")]
        [SerializeField] private Vector3 flipSqueezeAxis = new Vector3(0f, 0f, 1f);

        /// <summary>
        /// Each half of the flip gets half of this value, e.g. 0.25 gives 0.125 seconds to fold and
        /// 0.125 seconds to open.
        /// </summary>
        [Tooltip("めくり全体 duration (秒)。前半 = 1→0 で scale 縮小、中点で face/back swap、後半 = 0→1 で復元")]
        [SerializeField] private float flipDuration = 0.25f;

        // face/back GameObject は Initialize で注入される
        private GameObject faceObject;
        private GameObject backObject;
        private Tween flipTween;
        private Tween dealTween;
        /// <summary>
        /// The scale captured when the current flip began, used by KillFlip to undo a partly
        /// squashed card.
        /// </summary>
        private Vector3 flipRestoreScale;

        /// <summary>
        /// face/back の GameObject を設定し、現在の表裏状態を反映する。
        /// </summary>
        public void Initialize(GameObject face, GameObject back)
        {
            faceObject = face;
            backObject = back;
            // Applies whatever IsFaceUp already holds, so a side chosen by SetFaceUp before
            // Initialize shows up here.
            ApplyVisibility();
        }

        /// <summary>
        /// カードの表/裏を制御。
        /// instant == true または非 Play モードでは即座に切り替え、
        /// それ以外は Scale 1→0→1 の Squish アニメで裏返す。
        /// Inspector の flipSqueezeAxis / flipDuration で見せ方を調整。
        /// </summary>
        public void SetFaceUp(bool faceUp, bool instant = true, Action onComplete = null)
        {
            // The running flip is killed first so its pending midpoint callback cannot later
            // overwrite the side set here.
            if (instant || !Application.isPlaying)
            {
                KillFlip();
                IsFaceUp = faceUp;
                ApplyVisibility();
                onComplete?.Invoke();
                return;
            }

            // A flip killed by a later call ends with Kill(false), so this onComplete is never
            // invoked in that case.
            PlayFlipAnimation(faceUp, onComplete);
        }

        /// <summary>
        /// 配布アニメ。
        /// 初期状態: localPosition に offset 加算した位置 + scale 0。これを tween で
        /// 元の localPosition + localScale に戻す。
        /// </summary>
        public void PlayDealAnimation(Action onComplete = null)
        {
            if (!Application.isPlaying)
            {
                onComplete?.Invoke();
                return;
            }

            // The old deal is stopped without completing, so the targets read below are wherever
            // that tween left the transform.
            dealTween?.Kill(false);

            // The resting position and scale are read before the offset is applied, so callers
            // must place the card at its final spot before calling.
            Vector3 targetLocalPos = transform.localPosition;
            Vector3 targetLocalScale = transform.localScale;

            // 初期状態にセット
            transform.localPosition = targetLocalPos + dealStartOffset;
            if (dealUseScalePop)
                transform.localScale = Vector3.zero;

            var seq = DOTween.Sequence();
            seq.Append(transform
                .DOLocalMove(targetLocalPos, dealDuration)
                .SetEase(Ease.OutQuad));

            if (dealUseScalePop)
            {
                // Join runs the scale-up alongside the move, with the same duration and ease.
                seq.Join(transform
                    .DOScale(targetLocalScale, dealDuration)
                    .SetEase(Ease.OutQuad));
            }

            if (onComplete != null)
                seq.OnComplete(() => onComplete());

            dealTween = seq;
        }

        /// <summary>
        /// めくりアニメの Squish 本体。
        /// 1) 前半: scale を flipSqueezeAxis 方向だけ 1→0 に落とす (縮む、畳まれる見え)
        /// 2) 中点: face/back 表示を targetFaceUp に切替
        /// 3) 後半: scale を 0→1 で元に戻す (開く見え)
        /// 合計 duration = flipDuration (前半・後半それぞれ 1/2)
        /// </summary>
        private void PlayFlipAnimation(bool targetFaceUp, Action onComplete = null)
        {
            KillFlip();

            Vector3 targetScale = transform.localScale;
            flipRestoreScale = targetScale;
            // Squashed axes go to zero and the rest keep their current values, e.g. scale (1,1,1)
            // with axis (0,0,1) gives (1,1,0).
            Vector3 squashedScale = new Vector3(
                flipSqueezeAxis.x > 0.5f ? 0f : targetScale.x,
                flipSqueezeAxis.y > 0.5f ? 0f : targetScale.y,
                flipSqueezeAxis.z > 0.5f ? 0f : targetScale.z);

            float halfDuration = flipDuration * 0.5f;

            var seq = DOTween.Sequence();

            // Stage 1: 現在の visual scale を 1→0 に (畳む)
            seq.Append(transform
                .DOScale(squashedScale, halfDuration)
                .SetEase(Ease.InQuad));

            // 中点: 表裏を切替
            seq.AppendCallback(() =>
            {
                // This runs when the squashed axis is at zero, so the side switch happens while
                // the card is flat.
                IsFaceUp = targetFaceUp;
                ApplyVisibility();
            });

            // Stage 2: 0→1 (開く)
            seq.Append(transform
                .DOScale(targetScale, halfDuration)
                .SetEase(Ease.OutQuad));

            if (onComplete != null)
                seq.OnComplete(() => onComplete());

            flipTween = seq;
        }

        /// <summary>
        /// Unassigned objects are skipped, so this can run before Initialize.
        /// </summary>
        private void ApplyVisibility()
        {
            if (faceObject != null) faceObject.SetActive(IsFaceUp);
            if (backObject != null) backObject.SetActive(!IsFaceUp);
        }

        private void KillFlip()
        {
            // Scale is restored only for a tween that is still active, because a finished flip
            // already ended at its starting scale.
            if (flipTween != null && flipTween.IsActive())
            {
                flipTween.Kill(false);
                transform.localScale = flipRestoreScale;
            }
            flipTween = null;
        }

        /// <summary>
        /// Tweens are killed without completing, so pending onComplete callbacks do not fire after
        /// destruction.
        /// </summary>
        private void OnDestroy()
        {
            flipTween?.Kill(false);
            dealTween?.Kill(false);
        }
    }
}
