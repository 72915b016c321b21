using DG.Tweening;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// 自身および配下の全 Transform を target とする DOTween を OnDestroy で kill する cleanup component。
    /// <para>
    /// OnDestroy で self + descendant Transform それぞれに
    /// `DOTween.Kill(transform, complete: false)` を呼び、Destroy 後に tween が残り続けるのを防ぐ。
    /// target 指定の無い tween は対象外。
    /// </para>
    /// <para>
    /// <see cref="LogDestroyDiagnostic"/> が true の場合、kill した tween 数を console に出す。
    /// </para>
    /// </summary>
    public sealed class DOTweenKillOnDestroy : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by every instance; it is off unless set.
        /// </summary>
        public static bool LogDestroyDiagnostic;

        private void OnDestroy()
        {
            int total = 0;
            // Inactive children are included so their tweens are killed as well.
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t == null) continue;
                // complete is false, so tweens stop where they are and no completion callbacks
                // fire.
                int n = DOTween.Kill(t, complete: false);
                total += n;
            }
            if (LogDestroyDiagnostic && total > 0)
            {
                Debug.Log($"[DOTweenKillOnDestroy] {gameObject.name} killed {total} tween(s) at OnDestroy");
            }
        }
    }
}
