/*
 * xNode node for one Inner sub-state, labelled by its parent Outer and its own name. It has an
 * isActive flag for highlighting and prev/next links chaining its siblings.
 */
using System;
using UnityEngine;
using XNode;

namespace Roulette.Adapters.Fsm.Graph
{
[Serializable]
[NodeWidth(200)]
[NodeTint(0.22f, 0.18f, 0.22f)]
public class InnerStateNode : Node
{
    [Tooltip("親 Outer の Phase 名 (Inner はどの Outer に属するかを示すラベル)。")]
    public string parentOuter = "";

    [Tooltip("Inner state の名前。")]
    public string innerName = "";

    [Tooltip("ランタイム observer がこの Inner をアクティブにした時 true。")]
    public bool isActive;

    public InnerStateNode prev;
    public InnerStateNode next;

    public override object GetValue(NodePort port) => null;
    public override string ToString() => "Inner: " + parentOuter + "." + innerName;
}
}
