/*
 * Represents one RoundPhase as an XNode graph node. It links to neighbouring phases through prev
 * and next, and to its first inner node through firstChild. Inner state names are also kept as a
 * display-only string list.
 */
using System;
using System.Collections.Generic;
using Baccarat.Logic;
using UnityEngine;
using XNode;

namespace Baccarat.Adapters.Fsm.Graph
{
    /// <summary>
    /// XNode Node — Outer state (Baccarat の server-driven RoundPhase 値 1 つ).
    /// 表示専用 Inner state のリストを保持し、前後の Outer と chain する。
    /// </summary>
    [Serializable]
    [NodeTint(0.18f, 0.2f, 0.24f)]
    [NodeWidth(240)]
    public class OuterStateNode : Node
    {
        [Tooltip("この Outer ノードが対応する server-driven RoundPhase。")]
        public RoundPhase phase;

        [Tooltip("Inner sub-state の名前 (private enum と一致させる)。表示専用。")]
        public List<string> innerStates = new List<string>();

        [Tooltip("ランタイム observer がこの Outer をアクティブにした時 true。")]
        public bool isActive;

        [Tooltip("カスタムエディタが今アクティブな Inner を表示するための補助フィールド。")]
        public string currentInner = "";

        public OuterStateNode prev;
        public OuterStateNode next;
        public InnerStateNode firstChild;

        /// <summary>
        /// Returns null for every port, so no data flows through ports and the links live in plain
        /// fields.
        /// </summary>
        public override object GetValue(NodePort port) { return null; }

        public override string ToString()
        {
            return $"Outer: {phase}";
        }
    }
}
