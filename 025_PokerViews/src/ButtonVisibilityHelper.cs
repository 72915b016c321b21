/*
 * Shows or hides a button component. It hands the change to its ButtonShowHide component when
 * there is one, otherwise it toggles the GameObject. A log line is written only when the requested
 * state differs from the last one requested for that component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Bet / Fold / Draw / Next ボタンの visibility 切替 helper。
    /// 状態が変わったときだけログを出す。
    /// </summary>
    public static class ButtonVisibilityHelper
    {
        /// <summary>
        /// Last requested state per component instance. A first call for a component logs prev as
        /// &lt;init&gt;.
        /// </summary>
        private static readonly Dictionary<Component, bool> lastVisible = new Dictionary<Component, bool>();
        /// <summary>ボタンの表示状態を切り替える。ButtonShowHide があればそちらに委ねる。</summary>
        public static void SetVisible(Component c, bool visible)
        {
            if (c == null) return;
            bool prevTried = lastVisible.TryGetValue(c, out bool prev);
            if (!prevTried || prev != visible)
            {
                lastVisible[c] = visible;
                Debug.Log($"[ActionPanel] SetButtonVisible({c.name}, {visible}) [prev={(prevTried ? prev.ToString() : "<init>")}]");
            }
            // ButtonShowHide 経由で fade を活用。
            var sh = c.GetComponent<ButtonShowHide>();
            if (sh != null) sh.SetVisible(visible);
            else c.gameObject.SetActive(visible);
        }
    }
}
