using System;
using UnityEngine;
using XNode;

namespace Baccarat.Adapters.Fsm.Graph
{
    /// <summary>
    /// XNode Node — Inner sub-state (public InnerX enum の 1 値).
    /// forward-port 'next' / back-ref 'prev' で chain.
    /// </summary>
    [Serializable]
    [NodeTint(0.22f, 0.18f, 0.22f)]
    [NodeWidth(200)]
    public class InnerStateNode : Node
    {
        /// <summary>
        /// Used only as a label; nothing resolves this string to an OuterStateNode.
        /// </summary>
        [Tooltip("親 Outer の Phase 名 (Inner はどの Outer に属するかを示すラベル)。")]
        public string parentOuter = "";

        [Tooltip("Inner state の名前 (private enum 値と一致)。")]
        public string innerName = "";

        [Tooltip("ランタイム observer がこの Inner をアクティブにした時 true。")]
        public bool isActive;

        /// <summary>
        /// Plain serialized references, not XNode ports; the chain is walked by following next
        /// until null, so a cycle would loop forever.
        /// </summary>
        public InnerStateNode prev;
        public InnerStateNode next;

        /// <summary>
        /// Display-only node with no output ports, so there is never a value to pass along the
        /// graph.
        /// </summary>
        public override object GetValue(NodePort port) { return null; }

        public override string ToString()
        {
            return $"Inner: {parentOuter}.{innerName}";
        }
    }
}
