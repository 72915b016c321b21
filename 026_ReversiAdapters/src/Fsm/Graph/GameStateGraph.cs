/*
 * A ScriptableObject asset made from the Reversi/FSM menu that holds an xNode graph of the
 * presentation FSM, with a label and free-text notes shown in the Inspector.
 */
using UnityEngine;
using XNode;

namespace Reversi.Adapters.Fsm.Graph
{
    /// <summary>
    /// Reversi FSM の xNode グラフ asset (トラブルシューティング用視覚化)。
    /// </summary>
    [CreateAssetMenu(fileName = "ReversiFsmGraph", menuName = "Reversi/FSM/Game State Graph")]
    public class GameStateGraph : NodeGraph
    {
        [Tooltip("どのゲームの FSM か。Inspector 表示用のラベル。")]
        public string gameLabel = "Reversi";

        [TextArea(2, 6), Tooltip("グラフの説明。FSM 全体像のメモ / Outer-Inner 階層の補足等を書く。")]
        public string description = "Reversi (オフライン standalone) の演出 FSM (Outer 6 種)。\nOuter 遷移 trigger は ReversiPresentationFsm.RequestPhase のみ。Playing はターンループ (閉路)。";
    }
}
