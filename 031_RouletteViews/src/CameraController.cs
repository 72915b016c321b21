/*
 * Tweens the camera between the pose it had on Awake and a target transform's pose, moving and
 * rotating together over duration with an in-out sine ease.
 */
using DG.Tweening;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// Moves the camera between its starting view of the table and a close-up of the wheel.
    /// </summary>
    public sealed class CameraController : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private float duration = 1.2f;

        private Vector3 originPosition;
        private Quaternion originRotation;

        private void Awake()
        {
            originPosition = transform.position;
            originRotation = transform.rotation;
        }

        public void GoToOrigin() => MoveTo(originPosition, originRotation);

        public void GoToTarget()
        {
            if (target != null) MoveTo(target.position, target.rotation);
        }

        private void MoveTo(Vector3 position, Quaternion rotation)
        {
            // Killing running tweens first lets a new move start from wherever the camera is now,
            // instead of competing with an older tween.
            transform.DOKill();
            transform.DOMove(position, duration).SetEase(Ease.InOutSine).SetLink(gameObject);
            transform.DORotateQuaternion(rotation, duration).SetEase(Ease.InOutSine).SetLink(gameObject);
        }
    }
}
