/*
 * Moves the transform it sits on between a default pose and focus poses for split hands. Moves are
 * DOTween tweens of local position and local rotation. Every move kills both running tweens before
 * starting new ones, so the latest call wins and both tweens share one duration and ease. The snap
 * methods, available from the context menu, set the same poses instantly after killing tweens.
 */
using System.IO;
using DG.Tweening;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// メインカメラを ローカル空間で吸い寄せ / 元の位置に戻す。
    /// プレイヤーハンド (PlayerHand / PlayerHand2) ⇔ 既定位置 の構図切替でズームする用途。
    /// 移動・回転はすべて親ローカル空間で行う。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CameraFocusController : MonoBehaviour
    {
        [Header("Default (Round 開始時の位置)")]
        [Tooltip("Awake で記録された localPosition。Inspector からも override 可。")]
        [SerializeField] private Vector3 defaultPosition = new Vector3(0f, -0.3f, -0.75f);
        [Tooltip("Awake で記録された localEulerAngles。")]
        [SerializeField] private Vector3 defaultRotationEuler = new Vector3(50f, 0f, 0f);
        [Tooltip("Awake で初期 transform 値を defaultPosition/Rotation に上書きするか。\ntrue: シーン上の transform 値を採用 (default が override される)。\nfalse: Inspector で指定した default を使う (transform 値は無視)。")]
        [SerializeField] private bool captureDefaultFromTransform = true;

        [Header("Split Focus (= プレイヤーのスプリット中の寄り位置)")]
        [Tooltip("(legacy) FocusOnSplit() 用の単一位置。新しい FocusOnHand(idx) では使わない。")]
        [SerializeField] private Vector3 splitFocusPosition = new Vector3(0f, -0.479f, -0.554f);
        [SerializeField] private Vector3 splitFocusRotationEuler = new Vector3(50f, 0f, 0f);

        [Header("Per-Hand Focus (= スプリット中の active hand 切替で使う寄り位置)")]
        [Tooltip("hand 0 (PlayerHand) アクティブ時の寄り位置。")]
        [SerializeField] private Vector3 focusHand0Position = new Vector3(0f, -0.479f, -0.554f);
        [SerializeField] private Vector3 focusHand0RotationEuler = new Vector3(50f, 0f, 0f);
        [Tooltip("hand 1 (PlayerHand2) アクティブ時の寄り位置。")]
        [SerializeField] private Vector3 focusHand1Position = new Vector3(0f, -0.479f, -0.554f);
        [SerializeField] private Vector3 focusHand1RotationEuler = new Vector3(50f, 0f, 0f);

        [Header("Transition")]
        [Tooltip("Focus / Restore 遷移にかかる時間 (秒)")]
        [SerializeField] private float transitionDuration = 0.5f;
        [Tooltip("DOTween Ease type")]
        [SerializeField] private Ease transitionEase = Ease.OutQuad;

        /// <summary>
        /// These keep the latest tweens so the next move, snap or OnDestroy can kill them. Both are
        /// null until the first move.
        /// </summary>
        Tween posTween;
        Tween rotTween;

        void Awake()
        {
            if (captureDefaultFromTransform)
            {
                defaultPosition = transform.localPosition;
                // Unity reports local Euler angles in the 0–360 range, so a scene tilt of -10° is
                // stored as 350°.
                defaultRotationEuler = transform.localEulerAngles;
            }
        }

        /// <summary>スプリット開始時に寄るカメラ位置 (= splitFocusPosition / Rotation)。</summary>
        public void FocusOnSplit()
        {
            MoveTo(splitFocusPosition, splitFocusRotationEuler);
        }

        /// <summary>アクティブハンド切替に合わせて寄るカメラ位置。0=hand0 / 1=hand1。</summary>
        public void FocusOnHand(int handIndex)
        {
            // Any index other than 1, including negative values or 2, falls back to hand 0.
            if (handIndex == 1)
                MoveTo(focusHand1Position, focusHand1RotationEuler);
            else
                MoveTo(focusHand0Position, focusHand0RotationEuler);
        }

        /// <summary>Round 開始時点の位置へ戻す。</summary>
        public void RestoreDefault()
        {
            string msg = $"[CamDbg] RestoreDefault called. defaultPosition={defaultPosition} defaultEuler={defaultRotationEuler} currentLocalPos={transform.localPosition}";
            Debug.Log(msg);
            // Any exception from the file append is caught and discarded, so the move below still
            // runs.
            try { File.AppendAllText("D:/tmp/cam_debug.log", System.DateTime.Now.ToString("HH:mm:ss.fff ") + msg + "\n"); } catch {}
            MoveTo(defaultPosition, defaultRotationEuler);
        }

        /// <summary>任意のローカル座標に移動（テスト・カスタム位置用）。</summary>
        public void MoveTo(Vector3 localPos, Vector3 localEulerAngles)
        {
            // Kill(false) stops a running tween where it is without jumping to its end value. A
            // new move called mid-transition therefore starts from the camera's current pose.
            posTween?.Kill(false);
            rotTween?.Kill(false);
            // Position and rotation use the same duration and ease, so they finish together.
            posTween = transform.DOLocalMove(localPos, transitionDuration).SetEase(transitionEase);
            rotTween = transform.DOLocalRotate(localEulerAngles, transitionDuration).SetEase(transitionEase);
        }

        /// <summary>補間なしで即座に default 位置にスナップ（テスト用）。</summary>
        [ContextMenu("Snap to Default")]
        public void SnapToDefault()
        {
            posTween?.Kill(false);
            rotTween?.Kill(false);
            // The tweens are killed first, or a running tween would overwrite this snapped pose on
            // its next update.
            transform.localPosition = defaultPosition;
            transform.localEulerAngles = defaultRotationEuler;
        }

        /// <summary>補間なしで即座に split focus にスナップ（テスト用 / legacy 経路）。</summary>
        [ContextMenu("Snap to Split Focus")]
        public void SnapToSplitFocus()
        {
            posTween?.Kill(false);
            rotTween?.Kill(false);
            transform.localPosition = splitFocusPosition;
            transform.localEulerAngles = splitFocusRotationEuler;
        }

        /// <summary>補間なしで即座に hand 0 focus にスナップ（テスト用）。</summary>
        [ContextMenu("Snap to Hand 0 Focus")]
        public void SnapToHand0Focus()
        {
            posTween?.Kill(false);
            rotTween?.Kill(false);
            transform.localPosition = focusHand0Position;
            transform.localEulerAngles = focusHand0RotationEuler;
        }

        /// <summary>補間なしで即座に hand 1 focus にスナップ（テスト用）。</summary>
        [ContextMenu("Snap to Hand 1 Focus")]
        public void SnapToHand1Focus()
        {
            posTween?.Kill(false);
            rotTween?.Kill(false);
            transform.localPosition = focusHand1Position;
            transform.localEulerAngles = focusHand1RotationEuler;
        }

        void OnDestroy()
        {
            // Killing the tweens stops them from updating a destroyed transform.
            posTween?.Kill(false);
            rotTween?.Kill(false);
        }
    }
}
