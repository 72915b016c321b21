/*
 * Shakes this object's local position and rotation with DOTween, using inspector settings or
 * per-call duration and strengths. The first shake or preview stores the local pose, and
 * RestoreOriginal stops both tweens and returns to that pose. Starting a shake completes any
 * running one first.
 */
using DG.Tweening;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    [DisallowMultipleComponent]
    public abstract class SimpleCameraShakeBase : MonoBehaviour
    {
        [Tooltip("揺れの長さ (秒)")]
        [SerializeField] private float duration = 0.4f;

        [Tooltip("位置揺れ強度 (XYZ 軸別、世界単位)。Z 軸 = カメラ奥行方向。")]
        [SerializeField] private Vector3 positionStrength = new Vector3(0.05f, 0.05f, 0.05f);

        [Tooltip("回転揺れ強度 (XYZ 軸別、degree)。")]
        [SerializeField] private Vector3 rotationStrength = new Vector3(2f, 2f, 2f);

        [Tooltip("揺れの振動回数")]
        [SerializeField] private int vibrato = 12;

        /// <summary>
        /// Multiplied by 90 when passed to DOTween, so the default 0.7 becomes 63 degrees of
        /// randomness.
        /// </summary>
        [Tooltip("ランダム性 (0-1)")]
        [SerializeField][Range(0f, 1f)] private float randomness = 0.7f;

        private Tween posTween;
        private Tween rotTween;
        private Vector3 originalLocalPosition;
        private Quaternion originalLocalRotation;
        /// <summary>
        /// Set once by the first capture and never reset, so restores always return to the pose
        /// held at that first shake.
        /// </summary>
        private bool originalCaptured;

        public void Shake()
        {
            CaptureOriginalIfNeeded();
            // Kill(true) completes the current shakes before new ones start, so shakes do not
            // stack.
            posTween?.Kill(true);
            rotTween?.Kill(true);

            posTween = transform.DOShakePosition(duration, positionStrength, vibrato, randomness * 90f, false, true);
            rotTween = transform.DOShakeRotation(duration, rotationStrength, vibrato, randomness * 90f);
        }

        /// <summary>
        /// Takes duration and strengths from the caller but vibrato and randomness from the
        /// inspector.
        /// </summary>
        public void Shake(float dur, Vector3 posStr, Vector3 rotStr)
        {
            CaptureOriginalIfNeeded();
            posTween?.Kill(true);
            rotTween?.Kill(true);

            posTween = transform.DOShakePosition(dur, posStr, vibrato, randomness * 90f);
            rotTween = transform.DOShakeRotation(dur, rotStr, vibrato, randomness * 90f);
        }

        [ContextMenu("Play Preview")]
        public void PlayPreview()
        {
            CaptureOriginalIfNeeded();
            posTween?.Kill(true);
            rotTween?.Kill(true);

            // Outside play mode the preview only logs the settings.
            if (!Application.isPlaying)
            {
                Debug.Log($"[SimpleCameraShake] Preview: dur={duration} pos={positionStrength} rot={rotationStrength}\n" + "(Edit-mode では DOTween アニメは進まないため Play モードで実動作を確認してください)");
                StartEditorPreview();
                return;
            }

            Shake();
        }

        [ContextMenu("Restore Original")]
        public void RestoreOriginal()
        {
            // Kill(false) stops at the current frame before the stored pose is applied; with no
            // prior capture the transform stays where it stopped.
            posTween?.Kill(false);
            rotTween?.Kill(false);

            if (originalCaptured)
            {
                transform.localPosition = originalLocalPosition;
                transform.localRotation = originalLocalRotation;
            }
        }

        private void CaptureOriginalIfNeeded()
        {
            if (originalCaptured)
            {
                return;
            }

            originalLocalPosition = transform.localPosition;
            originalLocalRotation = transform.localRotation;
            originalCaptured = true;
        }

        private void StartEditorPreview()
        {
        }

        private void OnDestroy()
        {
            posTween?.Kill(false);
            rotTween?.Kill(false);
        }
    }
}
