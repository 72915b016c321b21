using XNode;
using UnityEngine;

namespace ArcadePool3D.Flow.Graph
{
    /// <summary>
    /// ビリヤードゲーム 1 局の状態遷移を表すノードグラフ (xNode の NodeGraph を継承)。
    /// `ActiveState` は現在の状態で、<see cref="GameFlowVisualizer"/> が更新する。
    /// </summary>
    [CreateAssetMenu(fileName = "GameFlow", menuName = "ArcadePool3D/Game Flow Graph")]
    public class GameFlowGraph : NodeGraph
    {
        /// <summary>
        /// Written by GameFlowVisualizer on each phase entry; it only reflects state and nothing
        /// reads it to drive play.
        /// </summary>
        public GameStateId ActiveState;
    }
}
