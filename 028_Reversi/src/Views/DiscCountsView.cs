/*
 * Shows the black and white disc counts taken from a bound BoardView. Every LateUpdate reads both
 * counts. When a displayed string differs, the text is replaced and that colour's CanvasGroup is
 * faded in again from zero. Nothing is shown until Bind is called. Text and group references
 * missing from the Inspector are looked up by hierarchy path during Bind.
 */
using System.Collections;
using Reversi.Logic;
using TMPro;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// 上部バーの黒 / 白の枚数テキスト (TMP)。
    /// 数値が変わると fade で切り替える。
    /// </summary>
    public sealed class DiscCountsView : MonoBehaviour
    {
        [SerializeField] private TMP_Text blackText;
        [SerializeField] private CanvasGroup blackGroup;
        [SerializeField] private TMP_Text whiteText;
        [SerializeField] private CanvasGroup whiteGroup;
        [SerializeField] private float fadeStep = 0.02f;

        private BoardView board;
        private Coroutine blackRoutine;
        private Coroutine whiteRoutine;

        public void Bind(BoardView board)
        {
            this.board = board;
            // A lookup only happens when the Inspector field is empty. If the path is not found,
            // the field stays null and Refresh skips that colour.
            if (blackText == null) Resolve("Canvas/Game/TopBar/BlackBox", ref blackText, ref blackGroup);
            if (whiteText == null) Resolve("Canvas/Game/TopBar/WhiteBox", ref whiteText, ref whiteGroup);
        }

        private static void Resolve(string path, ref TMP_Text text, ref CanvasGroup group)
        {
            var root = GameObject.Find(path);
            if (root == null) return;
            var countTransform = root.transform.Find("Count");
            if (countTransform != null) text = countTransform.GetComponent<TMP_Text>();
            if (text == null) return;
            // A CanvasGroup is added when missing, so once the text is found the fade always has
            // something to act on.
            group = text.GetComponent<CanvasGroup>();
            if (group == null) group = text.gameObject.AddComponent<CanvasGroup>();
        }

        private void LateUpdate()
        {
            if (board == null) return;
            // Counts are polled every frame rather than pushed by events.
            int b = board.CountOf(DiscColor.Black);
            int w = board.CountOf(DiscColor.White);
            Refresh(b.ToString(), blackText, blackGroup, ref blackRoutine);
            Refresh(w.ToString(), whiteText, whiteGroup, ref whiteRoutine);
        }

        private void Refresh(string value, TMP_Text text, CanvasGroup group, ref Coroutine routine)
        {
            // The string comparison is the change detection. The first refresh after Bind (for
            // example "" becoming "2") also triggers a fade.
            if (text == null || text.text == value) return;
            // The previous fade is stopped so that two coroutines never add to the same alpha.
            if (routine != null) StopCoroutine(routine);
            text.text = value;
            if (group != null)
            {
                group.alpha = 0f;
                routine = StartCoroutine(FadeIn(group));
            }
        }

        private IEnumerator FadeIn(CanvasGroup group)
        {
            while (group.alpha < 1f)
            {
                // Alpha rises by fadeStep per frame, not per second. At 0.02 it takes 50 frames to
                // reach 1.
                group.alpha += fadeStep;
                yield return null;
            }
        }
    }
}
