/*
 * An xNode node for one inner state of an outer phase, linked to its neighbours through prev and
 * next, with an isActive flag for highlighting.
 */
using System;
using UnityEngine;
using XNode;

namespace Reversi.Adapters.Fsm.Graph
{
    /// <summary>
    /// Inner state node。どの Outer に属するか (parentOuter) を持つ。
    /// </summary>
    [Serializable, NodeTint(0.22f, 0.18f, 0.22f), NodeWidth(200)]
    public class InnerStateNode : Node
    {
        [Tooltip("親 Outer の Phase 名 (Inner はどの Outer に属するかを示すラベル)。")]
        public string parentOuter = "";

        [Tooltip("Inner state の名前 (internal enum 値と一致)。")]
        public string innerName = "";

        [Tooltip("ランタイム observer がこの Inner をアクティブにした時 true。")]
        public bool isActive;

        // Inner 同士を prev/next で繋ぐ
        public InnerStateNode prev, next;
        public override object GetValue(NodePort port) => null;
        /// <summary>
        /// For example, parentOuter Playing and innerName TurnIntro render as "Inner:
        /// Playing.TurnIntro".
        /// </summary>
        public override string ToString() => $"Inner: {parentOuter}.{innerName}";
    }
}
