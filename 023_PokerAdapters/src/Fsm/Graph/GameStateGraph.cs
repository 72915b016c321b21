using UnityEngine;
using XNode;

namespace Poker.Adapters.Fsm.Graph
{
    /// <summary>
    /// PresentationFsm 状態を可視化する XNode グラフ ScriptableObject。
    /// Outer state を頂点とした HSM 風の階層グラフを描く。Inner は OuterStateNode 内部に
    /// 階層リストで保存する。
    /// </summary>
    [CreateAssetMenu(fileName = "PokerFsmGraph", menuName = "Poker/FSM/Game State Graph")]
    public class GameStateGraph : NodeGraph
    {
        /// <summary>
        /// Only shown in the Inspector; no logic reads it.
        /// </summary>
        [Tooltip("どのゲームの FSM か (Poker / Blackjack / ...)。Inspector 表示用のラベル。")]
        public string gameLabel = "Poker";

        /// <summary>
        /// Free text for the Inspector; changing it has no effect on the runtime FSM.
        /// </summary>
        [TextArea(2, 6)]
        [Tooltip("グラフの説明。HSM 全体像のメモ / Outer-Inner 階層の補足等を書いておく。")]
        public string description =
            "Poker (5-Card Draw) の演出 FSM (Outer 7 種)。\n" +
            "Outer 遷移 trigger は server schema の RoundPhase 変化のみ (server-authoritative)。";
    }
}
