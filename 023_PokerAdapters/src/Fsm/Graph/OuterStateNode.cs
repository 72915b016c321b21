/*
 * Serializable XNode node for one outer phase: it stores its RoundPhase, a display-only list of
 * inner state names, an active flag and the current inner name, and links to neighbouring outer
 * nodes plus a firstChild link into the InnerStateNode chain.
 */
using System.Collections.Generic;
using System;
using Poker.Logic;
using UnityEngine;
using XNode;

namespace Poker.Adapters.Fsm.Graph
{
    /// <summary>
    /// Outer phase を 1 つ表すノード。本ノードに child として InnerStateNode を保持し、
    /// Inner sub-state の名前リストを表示用に持つ。
    /// </summary>
    [Serializable]
    [NodeWidth(240)]
    [NodeTint(0.18f, 0.20f, 0.24f)]
    public class OuterStateNode : Node
    {
        [Tooltip("この Outer ノードが対応する server-driven RoundPhase。")]
        public RoundPhase phase;

        [Tooltip("Inner sub-state の名前 (private enum と一致させる)。表示専用。")]
        public List<string> innerStates = new List<string>();

        [Tooltip("ランタイム observer がこの Outer をアクティブにした時 true。Editor 上で色変えに使う。")]
        public bool isActive;

        [Tooltip("カスタムエディタが今アクティブな Inner を表示するための補助フィールド。")]
        public string currentInner = "";

        public OuterStateNode prev;
        public OuterStateNode next;
        public InnerStateNode firstChild;

        /// <summary>
        /// Returns null for every port, so no value flows between nodes through connections.
        /// </summary>
        public override object GetValue(NodePort port) => null;

        public override string ToString() => $"Outer: {phase}";
    }
}
