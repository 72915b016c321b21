/*
 * Drives a badge cut-in through an Animator and the object's active state. Show activates or
 * restarts the badge and records the time. EndLoop starts a single Co_End coroutine, which waits
 * out minVisibleSec, cross-fades to the end state and then deactivates the object. HideImmediate
 * cancels that and hides at once. endCo also serves as the "already ending" flag, so every path
 * that stops the coroutine also clears it.
 */
using UnityEngine;

namespace ArcadePool3D.UI
{
    /// <summary>
    /// バッジ cut-in: Show で Start 再生・SetActive ON。
    /// EndLoop 後は「最低表示時間」を満たすまで畳まない。
    /// EndLoop(): 最低表示時間の経過後に End へ CrossFade → 完了後 SetActive(false)。
    /// </summary>
    public sealed class CutInController : MonoBehaviour
    {
        [Header("Animator ステート名 (Badge_CutIn.controller と一致)")]
        [SerializeField] private Animator animator;

        [SerializeField] private string startState = "Badge_CutIn_Start";
        [SerializeField] private string endState = "Badge_CutIn_End";

        [Tooltip("最低表示時間 (秒)。EndLoop がこれより早く来ても経過するまで畳まない。0 = 即畳む。D-clip の待ちが短い間はここを 1.5 程度にすると Start 演出が最後まで見える。")]
        [SerializeField] private float minVisibleSec;

        [Header("タイミング")]
        [Tooltip("End への CrossFade 時間 (秒)")]
        [SerializeField] private float endFadeSec = 0.12f;

        [Tooltip("End クリップ長 + 余韻。経過後に SetActive(false)")]
        [SerializeField] private float endHoldSec = 0.5f;

        private float shownAt;
        private Coroutine endCo;

        public bool IsShowing => gameObject.activeSelf;

        private void EnsureAnimator()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
        }

        public void Show()
        {
            // A pending end sequence is cancelled so that it cannot hide the badge just shown.
            if (endCo != null)
            {
                StopCoroutine(endCo);
                endCo = null;
            }

            shownAt = Time.time;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                // On fresh activation only shownAt is reset. The start state is replayed from time
                // 0 only when the badge is already visible.
                return;
            }

            EnsureAnimator();
            if (animator != null)
                animator.Play(startState, 0, 0f);
        }

        public void EndLoop()
        {
            if (!gameObject.activeSelf)
                return;
            if (endCo != null)
                return;
            endCo = StartCoroutine(Co_End());
        }

        public void HideImmediate()
        {
            if (endCo != null)
            {
                StopCoroutine(endCo);
                endCo = null;
            }

            if (gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        private System.Collections.IEnumerator Co_End()
        {
            // This is the remaining minimum time in scaled seconds. With minVisibleSec 1.5 and
            // EndLoop called 0.4 s after Show, it waits 1.1 s. A value of 0 or less skips the
            // wait.
            float wait = minVisibleSec - (Time.time - shownAt);
            if (wait > 0f)
                yield return new WaitForSeconds(wait);

            EnsureAnimator();
            if (animator != null)
                animator.CrossFadeInFixedTime(endState, endFadeSec, 0);

            // With the default values, this is 0.12 + 0.5 = 0.62 s before deactivation.
            yield return new WaitForSeconds(endFadeSec + endHoldSec);
            endCo = null;
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // coroutine は非アクティブ化で止まるが、EndLoop() 側のガード用に追従
            endCo = null;
        }
    }
}
