/*
 * Shows one line of text in a shared centre badge by raising a CanvasGroup's alpha each frame. The
 * text then either stays until Clear or is held for a set time and faded out. Group and label come
 * from the inspector or are looked up in Awake, so Show and ShowTransient expect Awake to have
 * run. Only one fade coroutine runs at a time. When the badge parts are missing, the callback is
 * invoked at once, so callers waiting on it still advance.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// 中央バッジ。CanvasGroup のフェードでテキストを表示する。
    /// </summary>
    public sealed class CenterBadgeView : MonoBehaviour
    {
        [Tooltip("バッジの CanvasGroup (未割当なら Canvas/Game/CenterInfo を自動解決)。")]
        [SerializeField] private CanvasGroup group;
        [Tooltip("バッジの本文 (未割当なら CenterInfo/Label を自動解決)。")]
        [SerializeField] private TMP_Text label;

        /// <summary>
        /// Handle of the running fade, or null when idle.
        /// </summary>
        private Coroutine routine;

        /// <summary>バッジにテキストが表示されているか。</summary>
        public bool HasText => label != null && !string.IsNullOrEmpty(label.text)
                            && group != null && group.alpha > 0f;

        private void Awake()
        {
            if (group == null)
            {
                var go = GameObject.Find("Canvas/Game/CenterInfo");
                if (go != null) group = go.GetComponent<CanvasGroup>();
            }
            // The label is searched only under the resolved group, inactive children included.
            if (label == null && group != null) label = group.GetComponentInChildren<TMP_Text>(true);
        }

        public void Show(string text, System.Action onComplete = null)
        {
            if (group == null || label == null)
            {
                if (onComplete != null) onComplete();
                return;
            }
            // Because the previous fade is stopped first, its callback never fires; only the
            // newest call's callback can run.
            StopFade();
            label.text = text;
            // Alpha restarts at 0, so every show fades in fully, even over text that is already
            // visible.
            group.alpha = 0f;
            routine = StartCoroutine(FadeIn(onComplete));
        }

        /// <summary>
        /// フェードイン後 holdSec 秒保持してフェードアウトする。onFadedIn はフェードイン完了時に呼ぶ。
        /// </summary>
        public void ShowTransient(string text, float holdSec, System.Action onFadedIn = null)
        {
            if (group == null || label == null)
            {
                if (onFadedIn != null) onFadedIn();
                return;
            }
            StopFade();
            label.text = text;
            group.alpha = 0f;
            routine = StartCoroutine(FadeInHoldOut(holdSec, onFadedIn));
        }

        public void Clear()
        {
            StopFade();
            if (group != null) group.alpha = 0f;
            if (label != null) label.text = string.Empty;
        }

        private void StopFade()
        {
            if (routine != null) { StopCoroutine(routine); routine = null; }
        }

        private IEnumerator FadeIn(System.Action onComplete)
        {
            while (group.alpha < 1f)
            {
                // With the default step of 0.02, a fade from 0 takes about 50 frames, so its
                // duration depends on frame rate.
                group.alpha += fadeStep;
                yield return null;
            }
            routine = null;
            if (onComplete != null) onComplete();
        }

        private IEnumerator FadeInHoldOut(float holdSec, System.Action onFadedIn)
        {
            while (group.alpha < 1f)
            {
                group.alpha += fadeStep;
                yield return null;
            }
            if (onFadedIn != null) onFadedIn();
            // The hold starts only after onFadedIn, once the badge is fully visible.
            yield return new WaitForSeconds(holdSec);
            while (group.alpha > 0f)
            {
                group.alpha -= fadeStep;
                yield return null;
            }
            // The label is emptied after the fade-out, so HasText reports false.
            label.text = string.Empty;
            routine = null;
        }

        [Tooltip("フェードイン速度 (alpha/frame、資産の 0.02 を踏襲)。")]
        [SerializeField] private float fadeStep = 0.02f;
    }
}
