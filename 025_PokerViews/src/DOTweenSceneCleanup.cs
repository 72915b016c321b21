/*
 * Hooks scene events before the first scene loads so that every running tween is killed both when
 * the active scene changes and when a scene is unloaded. After the first scene loads it lowers
 * DOTween logging to errors only. The activeSceneChanged pass kills tweens without completing
 * them. The sceneUnloaded pass passes complete=true, so any tween still alive jumps to its end
 * state as it is killed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Poker.Views
{
    public static class DOTweenSceneCleanup
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeBeforeScene()
        {
            // Removing each handler before adding it keeps it subscribed at most once if this
            // initializer runs more than once.
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeAfterScene()
        {
            // DOTween 自体の safe mode は ON のまま（ランタイムの再生は継続）。
            // ただし LogBehaviour.ErrorsOnly で「実際にエラーが起きたとき」だけ
            // 通知するようにして、警告レベルの log まで抑止する。
            DOTween.logBehaviour = LogBehaviour.ErrorsOnly;
            Debug.Log("[DOTweenSceneCleanup] DOTween.logBehaviour set to ErrorsOnly (safe mode warnings suppressed).");
        }

        private static void OnSceneUnloaded(Scene scene)
        {
            int killed = DOTween.KillAll(true);
            if (killed > 0)
            {
                Debug.Log($"[DOTweenSceneCleanup] sceneUnloaded '{scene.name}' — killed {killed} tween(s).");
            }
        }

        private static void OnActiveSceneChanged(Scene oldScene, Scene newScene)
        {
            int killed = DOTween.KillAll(false);
            if (killed > 0)
            {
                Debug.Log(
                    $"[DOTweenSceneCleanup] activeSceneChanged '{oldScene.name}' → '{newScene.name}' — killed {killed} tween(s) (pre-unload).");
            }
        }
    }
}
