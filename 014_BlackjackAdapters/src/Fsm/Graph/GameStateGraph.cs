using UnityEngine;
using XNode;

namespace Blackjack.Adapters.Fsm.Graph
{
    /// <summary>
    /// Game-specific FSM state graph. One asset per game (BlackjackFsmGraph /
    /// PokerFsmGraph / etc.).
    ///
    /// Two node types:
    ///   <see cref="OuterStateNode"/> — macro state (Outer). Has next / prev linked list + firstChild.
    ///   <see cref="InnerStateNode"/> — allowed sub-state (Inner). Has its own linked list (prev / next).
    ///
    /// Actual FSM state lives in the hand-coded FSM (BlackjackPresentationFsm);
    /// observers refresh the current_outer / current_inner of each node so the editor can show
    /// "which state is currently active".
    /// </summary>
    [CreateAssetMenu(fileName = "BlackjackFsmGraph", menuName = "Blackjack/FSM/Game State Graph")]
    public class GameStateGraph : NodeGraph
    {
        /// <summary>
        /// A display label only; the FSM's behaviour does not depend on it.
        /// </summary>
        [Tooltip("どのゲームの FSM か (Poker / Blackjack / ...)。Inspector 表示用のラベル。")]
        public string gameLabel = "Blackjack";

        /// <summary>
        /// The default text is only a note; changing it has no effect on runtime behaviour.
        /// </summary>
        [TextArea(2, 6)]
        [Tooltip("グラフの説明。HSM 全体像のメモ / Outer-Inner 階層の補足等を書いておく。")]
        public string description = "Blackjack の演出 FSM (Outer 6 種)。\nOuter 遷移 trigger は server phase の粗マップ (session.OnPhaseEnter) のみ (server-authoritative)。";

#if UNITY_EDITOR
        /// <summary>Marks the asset changed so open graph views repaint the runtime highlight.</summary>
        public void NotifyGraphChanged()
        {
            UnityEditor.EditorUtility.SetDirty(this);
        }
#endif
    }
}
