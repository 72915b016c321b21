/*
 * xNode node for one RoulettePhase, holding display-only Inner names, an isActive flag, the active
 * Inner name for a custom editor, prev/next links between Outer nodes, and firstChild pointing
 * into its Inner chain.
 */
using System;
using System.Collections.Generic;
using Minigame.Shell.Fsm;
using UnityEngine;
using XNode;

namespace Roulette.Adapters.Fsm.Graph
{
[Serializable]
[NodeWidth(240)]
[NodeTint(0.18f, 0.20f, 0.24f)]
public class OuterStateNode : Node
{
    [Tooltip("この Outer ノードが対応する server-driven RoulettePhase。")]
    public RoulettePhase phase;

    [Tooltip("Inner sub-state の名前。表示専用。")]
    public List<string> innerStates = new List<string>();

    [Tooltip("ランタイム observer がこの Outer をアクティブにした時 true。")]
    public bool isActive;

    [Tooltip("カスタムエディタが今アクティブな Inner を表示するための補助フィールド。")]
    public string currentInner = "";

    public OuterStateNode prev;
    public OuterStateNode next;
    public InnerStateNode firstChild;

    /// <summary>
    /// Returns null because the node only holds data and feeds no values through its ports.
    /// </summary>
    public override object GetValue(NodePort port) => null;
    public override string ToString() => $"Outer: {phase}";
}
}
