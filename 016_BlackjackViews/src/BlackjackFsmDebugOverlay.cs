/*
 * Keeps display settings for an on-screen debug label and, once Bind is called, a reference to the
 * presentation state machine whose state it shows.
 */
using Blackjack.Adapters.Fsm;
using Blackjack.Logic;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// FSM 状態を画面左上に表示するための簡易デバッグオーバーレイ。
    /// </summary>
    public sealed class BlackjackFsmDebugOverlay : MonoBehaviour
    {
        [Tooltip("常時表示するか。false なら F12 押下中のみ表示。")]
        [SerializeField] private bool visible = true;
        [Tooltip("表示位置 (スクリーン左上からのピクセル)。")]
        [SerializeField] private Vector2 anchor = new Vector2(10, 10);
        [Tooltip("フォントサイズ。")]
        [SerializeField] private int fontSize = 16;

        private BlackjackPresentationFsm fsm;
        private GUIStyle labelStyle;

        /// <summary>
        /// Each call replaces the stored machine, so calling it again switches the source, and
        /// passing null clears it.
        /// </summary>
        public void Bind(BlackjackPresentationFsm fsm)
        {
            this.fsm = fsm;
        }
    }
}
