using System;
using XNode;
using UnityEngine;

namespace Blackjack.Adapters.Fsm.Graph
{
    /// <summary>
    /// Inner state node — private enum value for a sub-state inside a hand-coded C# FSM.
    ///
    /// Membership in an outer's allowed-inner-state list is expressed via outer.firstChild and the prev / next chain.
    /// The membership list is reverse-engineered from the Outer{State}.cs private enum — keep them in sync.
    /// </summary>
    [Serializable]
    [NodeTint(0.22f, 0.18f, 0.22f)]
    [NodeWidth(200)]
    public class InnerStateNode : Node
    {
        /// <summary>
        /// The highlighter matches by string, so it must exactly match the FSM's Name and the
        /// enum's ToString value.
        /// </summary>
        [Tooltip("親 Outer の名前 (FSM の CurrentOuterName と一致: \"Waiting\" \"Betting\" \"Playing\" 等)。")]
        public string parentOuter = "";

        [Tooltip("Inner state の名前 (private enum 値と一致)。")]
        public string innerName = "";

        /// <summary>
        /// Written by the runtime observer; it is a serialised field, so the value can be left in
        /// the asset.
        /// </summary>
        [Tooltip("ランタイム observer がこの Inner をアクティブにした時 true。")]
        public bool isActive;

        /// <summary>
        /// Chain within the same Outer, reached from outer.firstChild. The end of the chain is
        /// null.
        /// </summary>
        public InnerStateNode prev;
        public InnerStateNode next;

        /// <summary>
        /// Nodes hold state through fields, not ports, so null is always returned.
        /// </summary>
        public override object GetValue(NodePort port) { return null; }
        public override string ToString() { return "Inner: " + parentOuter + "." + innerName; }
    }
}
