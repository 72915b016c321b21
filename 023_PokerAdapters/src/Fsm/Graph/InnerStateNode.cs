using System;
using UnityEngine;
using XNode;

namespace Poker.Adapters.Fsm.Graph
{
    /// <summary>
    /// Inner state を表すノード (HSM 風)。各 Outer phase の固有 enum
    /// を 1 ノードずつ展開し、本クラスで Outer と Inner の階層関係を可視化する。
    /// </summary>
    [Serializable]
    [NodeWidth(200)]
    [NodeTint(0.22f, 0.18f, 0.22f)]
    public class InnerStateNode : Node
    {
        /// <summary>
        /// Plain string link to the Outer; a rename of the phase does not update it.
        /// </summary>
        [Tooltip("親 Outer の Phase 名 (Inner はどの Outer に属するかを示すラベル)。")]
        public string parentOuter = "";

        /// <summary>
        /// Must be kept in step with the enum value by hand, since nothing checks it.
        /// </summary>
        [Tooltip("Inner state の名前 (private enum 値と一致)。")]
        public string innerName = "";

        /// <summary>
        /// Serialized, so an active flag set at runtime can remain in the asset.
        /// </summary>
        [Tooltip("ランタイム observer がこの Inner をアクティブにした時 true。")]
        public bool isActive;

        /// <summary>
        /// Sibling Inners within one Outer are chained through prev and next.
        /// </summary>
        public InnerStateNode prev;
        public InnerStateNode next;

        public override object GetValue(NodePort port) => null;

        public override string ToString() => $"Inner: {parentOuter}.{innerName}";
    }
}
