/*
 * Defines a flow-graph node that holds one GameStateId and links to neighbouring states through
 * input and output ports with hidden values.
 */
using XNode;

namespace ArcadePool3D.Flow.Graph
{
    /// <summary>
    /// ビリヤードゲーム 1 局の状態遷移を表すノード。前後の状態ノードとポートで繋ぐ。
    /// </summary>
    [XNode.Node.NodeWidth(170)]
    [CreateNodeMenu("Billiards/Game State")]
    public class GameStateNode : Node
    {
        [Input(backingValue = ShowBackingValue.Never)]
        public string previous;

        [Output(backingValue = ShowBackingValue.Never)]
        public string next;

        public GameStateId state;

        /// <summary>
        /// The ports carry no data; only their connections matter.
        /// </summary>
        public override object GetValue(NodePort port) { return null; }
    }
}
