/*
 * Static hooks that Unity registers before the first scene loads. They kill every DOTween tween
 * whenever the active scene changes and again after each scene unload. After the first scene has
 * loaded, DOTween logging is reduced to errors only. No component needs to be placed in a scene
 * for any of this.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reversi.Shell
{
    /// <summary>
    /// シーン切替時に DOTween の tween を KillAll して、
    /// 孤立 tween target での setter 失敗 cascade を防ぐ。
    /// </summary>
    public static class DOTweenSceneCleanup
    {
        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription per event if this
        /// method runs again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeBeforeScene()
        {
            // 2 段構え:
            //   1. sceneUnloaded: unload 完了後に KillAll(true)
            //   2. activeSceneChanged: unload 前段の補強で KillAll(false)
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeAfterScene()
        {
            // DOTween のログを ErrorsOnly にして、警告によるコンソール汚染を防ぐ。
            DOTween.logBehaviour = LogBehaviour.ErrorsOnly;
            Debug.Log("[DOTweenSceneCleanup] DOTween.logBehaviour set to ErrorsOnly (safe mode warnings suppressed).");
        }

        private static void OnSceneUnloaded(Scene scene)
        {
            // complete: true moves tweens to their end values before killing them. The return
            // value is the number of tweens killed, and it is logged only when it is above zero.
            int killed = DOTween.KillAll(complete: true);
            if (killed > 0)
            {
                Debug.Log($"[DOTweenSceneCleanup] sceneUnloaded '{scene.name}' — killed {killed} tween(s).");
            }
        }

        private static void OnActiveSceneChanged(Scene oldScene, Scene newScene)
        {
            // complete: false stops tweens where they are, with no final setter call on targets
            // that may be about to disappear.
            int killed = DOTween.KillAll(complete: false);
            if (killed > 0)
            {
                Debug.Log($"[DOTweenSceneCleanup] activeSceneChanged '{oldScene.name}' → '{newScene.name}' — killed {killed} tween(s) (pre-unload).");
            }
        }
    }
}
