/*
 * Wraps every scene change in a full-screen dark fade. Before the first scene loads it registers
 * itself as SceneRouter's transition provider. Each transition fades to opaque, runs the load
 * action it is given, waits a frame, then fades back. One overlay object is built on first use and
 * kept across loads. While a transition runs, input is blocked and only the latest new request is
 * held.
 */
using System;
using System.Collections;
using Minigame.Shell;
using UnityEngine;
using UnityEngine.UI;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// 全シーン共通のフェード演出オーバーレイ。
    /// 全シーンへ自動注入して画面遷移をフェードにする。
    /// 黒フェード自体は演出のみ。実際のシーン読み込みは SceneRouter から渡される処理に任せる。
    /// </summary>
    public sealed class SceneTransitionOverlay : MonoBehaviour
    {
        /// <summary>
        /// Fades are timed with unscaled delta time, so they still run when timeScale is 0.
        /// </summary>
        const float FadeOutSeconds = 0.18f;
        const float FadeInSeconds = 0.30f;
        static readonly Color ShadeColor = new Color(0.024f, 0.039f, 0.075f, 1f); // 濃紺

        static SceneTransitionOverlay instance;

        CanvasGroup group;
        bool transitioning;
        /// <summary>
        /// Path of the last scene actually loaded; a held request for the same path is dropped.
        /// </summary>
        string lastLoadedPath;
        (string path, Action doLoad)? pending;

        // ----------------------------------------------------------------
        // 入口：自動注入。シーン不要・自動存在。
        // ----------------------------------------------------------------
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Bootstrap()
        {
            // SceneRouter に遷移処理を委譲させる。
            SceneRouter.TransitionProvider = (path, doLoad) => Ensure().BeginTransition(path, doLoad);
        }

        static SceneTransitionOverlay Ensure()
        {
            if (instance != null) return instance;

            // Built in code and kept across loads, so no scene needs to contain it.
            var go = new GameObject("SceneTransitionOverlay");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SceneTransitionOverlay>();

            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Screen-space overlay at a high sorting order, so it draws above canvases with lower
            // orders.
            canvas.sortingOrder = 32600; // どのシーンの何より前面

            instance.group = go.AddComponent<CanvasGroup>();
            // Idle state: fully transparent and click-through.
            instance.group.alpha = 0f;
            instance.group.blocksRaycasts = false;
            instance.group.interactable = false;

            // The shade stretches to all four edges with zero offsets to cover the screen; its
            // raycast target is what stops clicks once the group blocks raycasts.
            var shadeGo = new GameObject("Shade", typeof(RectTransform), typeof(Image));
            shadeGo.transform.SetParent(go.transform, false);
            var shadeRt = (RectTransform)shadeGo.transform;
            shadeRt.anchorMin = Vector2.zero;
            shadeRt.anchorMax = Vector2.one;
            shadeRt.offsetMin = Vector2.zero;
            shadeRt.offsetMax = Vector2.zero;
            var img = shadeGo.GetComponent<Image>();
            img.color = ShadeColor;
            img.raycastTarget = true;

            return instance;
        }

        // ----------------------------------------------------------------
        // 遷移本体
        // ----------------------------------------------------------------
        void BeginTransition(string path, Action doLoad)
        {
            // Example: while going to A, requests for B then C leave only C held; when A finishes
            // C runs, while a held request for A itself would be skipped.
            if (transitioning)
            {
                // 演出中の追加要求は最後の一件だけ保留（演出中は操作を入力停止）
                pending = (path, doLoad);
                return;
            }
            StartCoroutine(Run(path, doLoad));
        }

        IEnumerator Run(string path, Action doLoad)
        {
            transitioning = true;
            group.blocksRaycasts = true;

            // 暗転（unscaledDeltaTime なので TimeScale を止めても進む）
            float t = 0f;
            while (t < FadeOutSeconds)
            {
                // Alpha is sampled before t advances, so the first frame shows 0 and SmoothStep
                // eases both ends; the loop can exit short of 1, hence the explicit 1 after it.
                float k = Mathf.SmoothStep(0f, 1f, t / FadeOutSeconds);
                group.alpha = k;
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            group.alpha = 1f;

            // 実シーンの読み込み・破棄はここだけ（オーバーレイ所有物は残る）
            doLoad();
            lastLoadedPath = path;

            // 次シーンのバインド猶予で 1 フレーム空ける（暗幕が映る瞬間を作る）
            yield return null;

            // 次シーン上に明転
            t = 0f;
            while (t < FadeInSeconds)
            {
                group.alpha = 1f - Mathf.SmoothStep(0f, 1f, t / FadeInSeconds);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            group.alpha = 0f;
            // Input is released only after the fade-in completes.
            group.blocksRaycasts = false;
            transitioning = false;

            // 保留分があれば直列に処理（同一パスはスキップ）
            if (pending.HasValue)
            {
                var p = pending.Value;
                pending = null;
                if (p.path != lastLoadedPath)
                    BeginTransition(p.path, p.doLoad);
            }
        }
    }
}
