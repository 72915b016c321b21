/*
 * Shakes a camera briefly when a slot machine reports a win. If nothing is assigned, Start finds
 * the slot and a camera whose object is named "MainCamera". It then attaches Shake to either the
 * any-win event or the win-show start event. Each Shake runs a coroutine that jitters the camera's
 * local position with a fading random offset and restores it at the end.
 */
using System.Collections;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// スロットの当たり時にカメラを一瞬シェイクさせるマイナー演出。
    /// 既定は「どの当たりでも発火」。
    /// Inspector で OFF にすると勝利演出開始時のみ発火する。
    /// </summary>
    public class SlotWinCameraShake : MonoBehaviour
    {
        [Header("Shake")]
        [Tooltip("シェイク時間 (秒)")]
        [SerializeField] private float duration = 0.35f;
        [Tooltip("シェイク強度 (ワールド単位)。orthoSize=5.4 に対し 0.2〜0.4 が目安。")]
        [SerializeField] private float magnitude = 0.3f;
        [Tooltip("対象スロット。未割当なら自動検索。")]
        [SerializeField] private SlotController slot;
        [Tooltip("ON=どの当たりでも(AnyWinEvent) / OFF=勝利演出開始時(StartWinShowEvent)")]
        [SerializeField] private bool onAnyWin = true;
        [Tooltip("揺らすカメラ (= MainCamera の Transform)。未割当なら名前 'MainCamera' を検索。")]
        [SerializeField] private Transform cameraTransform;

        private Coroutine co;
        private bool subscribed;
        private Vector3 shakeBasePos;

        private void Start()
        {
            if (slot == null) { slot = FindFirstObjectByType<SlotController>(); }
            if (cameraTransform == null)
            {
                // Camera 型を総当たりで拾う
                var cams = FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                // Matches the GameObject name, not its tag, and includes inactive cameras; if none
                // matches, cameraTransform stays null and every Shake call returns at once.
                foreach (var cam in cams)
                {
                    if (cam.gameObject.name == "MainCamera")
                    {
                        cameraTransform = cam.transform;
                        break;
                    }
                }
            }

            if (slot != null)
            {
                if (onAnyWin) { slot.AnyWinEvent += Shake; }
                else { slot.StartWinShowEvent += Shake; }
                subscribed = true;
            }
        }

        private void OnDestroy()
        {
            if (slot != null && subscribed)
            {
                // Both events are unsubscribed, since removing a handler that was never added to a
                // C# event has no effect.
                slot.AnyWinEvent -= Shake;
                slot.StartWinShowEvent -= Shake;
            }
        }

        /// <summary>Unity Event や外部から呼んでシェイクさせる公開用</summary>
        public void Shake()
        {
            if (cameraTransform == null) { return; }
            // A running shake is stopped and the camera restored first; otherwise the new
            // coroutine would record the displaced position as its base, and the camera would
            // settle away from its rest point.
            if (co != null) { StopCoroutine(co); cameraTransform.localPosition = shakeBasePos; }
            co = StartCoroutine(ShakeCo(duration, magnitude));
        }

        /// <summary>強度・時間を直指定</summary>
        public void Shake(float dur, float mag)
        {
            if (cameraTransform == null) { return; }
            if (co != null) { StopCoroutine(co); cameraTransform.localPosition = shakeBasePos; }
            co = StartCoroutine(ShakeCo(dur, mag));
        }

        private IEnumerator ShakeCo(float dur, float mag)
        {
            Vector3 basePos = cameraTransform.localPosition;
            shakeBasePos = basePos;
            float t = 0f;
            while (t < dur)
            {
                t += Time.deltaTime;
                // Decay falls linearly from 1 to 0 over the duration, so with mag 0.3 the offset
                // halfway through stays within ±0.15 on x and y; z is never moved.
                float decay = Mathf.Clamp01(1f - (t / dur));
                float rx = (Random.value * 2f - 1f) * mag * decay;
                float ry = (Random.value * 2f - 1f) * mag * decay;
                cameraTransform.localPosition = basePos + new Vector3(rx, ry, 0f);
                yield return null;
            }
            // A duration of zero or less skips the loop and only restores the position.
            cameraTransform.localPosition = basePos;
            co = null;
        }
    }
}
