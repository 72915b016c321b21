/*
 * Describes one outer state of a phase graph as an xNode node, linked to neighbouring outer nodes
 * and to its first inner node, and carrying flags and strings that editors read for display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Reversi.Adapters.Fsm.Graph
{
    [Node.NodeTint(0.18f, 0.20f, 0.24f)]
    [Node.NodeWidth(240)]
    [Serializable]
    public class OuterStateNode : Node
    {
        [Tooltip("この Outer ノードが対応する ReversiPhase。")]
        public ReversiPhase phase;

        [Tooltip("ランタイム observer がこの Outer をアクティブにした時 true。")]
        public bool isActive;

        public OuterStateNode prev;
        public OuterStateNode next;
        public InnerStateNode firstChild;

        [Tooltip("Inner sub-state の名前一覧 (internal enum と一致させる)。表示専用。")]
        public List<string> innerStates = new List<string>();

        [Tooltip("カスタムエディタが今アクティブな Inner を表示するための補助フィールド。")]
        public string currentInner = "";

        /// <summary>
        /// Returns null for every port, so connections to this node pass no value.
        /// </summary>
        public override object GetValue(NodePort port) { return null; }

        public override string ToString()
        {
            return $"Outer: {phase}";
        }
    }
}
