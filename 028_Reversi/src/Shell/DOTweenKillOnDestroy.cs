using DG.Tweening;
using UnityEngine;

namespace Reversi.Shell
{
    /// <summary>
    /// 付けたオブジェクトが破棄されるとき、
    /// その下の全 transform を target にした DOTween tween を Kill する（Shared と同パターン）。
    /// これが無いと tween が残り、死んだ transform への setter が動き続ける。
    /// <see cref="LogDestroyDiagnostic"/> が true なら Kill した tween 総数をログに出す。
    /// </summary>
    public sealed class DOTweenKillOnDestroy : MonoBehaviour
    {
        /// <summary>
        /// Static, so one switch covers every instance.
        /// </summary>
        public static bool LogDestroyDiagnostic = false;

        private void OnDestroy()
        {
            int total = 0;
            // The true argument includes inactive children, so tweens on hidden objects are also
            // killed.
            var transforms = GetComponentsInChildren<Transform>(true);
            foreach (var t in transforms)
            {
                if (t == null) continue;
                // Only tweens targeting a Transform are killed; tweens targeting other components
                // or materials stay alive.
                int n = DOTween.Kill(t);
                total += n;
            }
            if (LogDestroyDiagnostic && total > 0)
            {
                Debug.Log($"[DOTweenKillOnDestroy] {gameObject.name} killed {total} tween(s) at OnDestroy");
            }
        }
    }
}
