/*
 * Drives the bubble with a single coroutine that scales and fades its CanvasGroup and then
 * deactivates the object; Show restarts that coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// クイックチャットの「吹き出し」。プレイヤーの上に定型句を pop in → 待機 → fade out して消す。
    /// アニメは timeScale の影響を受けないよう unscaledDeltaTime / WaitForSecondsRealtime で進める。
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public sealed class QuickChatBubble : MonoBehaviour
    {
        [SerializeField] private float appearTime = 0.15f;
        [SerializeField] private float holdTime = 2.6f;
        [SerializeField] private float fadeTime = 0.35f;

        [SerializeField] private TMP_Text label;

        private CanvasGroup cg;
        private Coroutine playing;

        private void Awake() => cg = GetComponent<CanvasGroup>();

        /// <summary>吹き出しを text で表示する(表示中なら置き換える)。</summary>
        public void Show(string text)
        {
            if (label != null) label.text = text;
            gameObject.SetActive(true);
            // Stopping the previous run keeps two coroutines from writing scale and alpha at once.
            // Calling Show mid-fade restarts the pop-in from scale 0.6 and alpha 0.
            if (playing != null) StopCoroutine(playing);
            playing = StartCoroutine(Play());
        }

        private IEnumerator Play()
        {
            // pop in: 少しオーバーシュートして 1 にスケールしながらフェードイン
            float t = 0f;
            while (t < appearTime)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / appearTime);
                // The sine bump is 0 at both ends and peaks at k=0.5. There Lerp gives 0.8,
                // overshoot gives 1.15, and the scale is 0.92.
                float overshoot = 1f + 0.15f * Mathf.Sin(k * Mathf.PI);
                transform.localScale = Vector3.one * Mathf.Lerp(0.6f, 1f, k) * overshoot;
                cg.alpha = k;
                yield return null;
            }
            // Writes the exact final values, since Sin(PI) leaves a tiny float residue. If
            // appearTime is 0 or less, the loop is skipped and these lines alone set the shown
            // state.
            transform.localScale = Vector3.one;
            cg.alpha = 1f;

            yield return new WaitForSecondsRealtime(holdTime);

            t = 0f;
            while (t < fadeTime)
            {
                t += Time.unscaledDeltaTime;
                cg.alpha = 1f - Mathf.Clamp01(t / fadeTime);
                yield return null;
            }
            // Cleared here so a later Show does not try to stop a coroutine that has finished.
            playing = null;
            gameObject.SetActive(false);
        }
    }
}
