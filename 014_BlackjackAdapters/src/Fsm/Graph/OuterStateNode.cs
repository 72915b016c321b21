using System;
using System.Collections.Generic;
using XNode;
using UnityEngine;
using Blackjack.Logic;

namespace Blackjack.Adapters.Fsm.Graph
{
    /// <summary>
    /// Outer state node — one value of the hand-coded FSM's <see cref="BlackjackOuterStateBase"/> subclass hierarchy.
    /// Inner-state membership is <em>not</em> hard-coded; it is referenced through firstChild.
    /// </summary>
    [Serializable]
    [NodeTint(0.18f, 0.20f, 0.24f)]
    [NodeWidth(240)]
    public class OuterStateNode : Node
    {
        // --- chain (上下鎖) -------------------------
        // 複数 outer 跨ぎの round 進行順を 1 本の上下リストとして表現する。inner は outer chain から
        // 独立に prev/next で連結するため、本 outer chain とは別軸の鎖として扱う。
        public OuterStateNode prev;
        /// <summary>
        /// Lists Outers in the order a round progresses; it is a separate axis from the inner
        /// chain.
        /// </summary>
        public OuterStateNode next;

        /// <summary>
        /// Display only; the transition rules live in each Outer class's private enum, so keep both
        /// in sync by hand.
        /// </summary>
        [Tooltip("Inner sub-state の名前 (private enum と一致させる)。表示専用。")]
        public List<string> innerStates = new List<string>();

        [Tooltip("カスタムエディタが今アクティブな Inner を表示するための補助フィールド。")]
        public string currentInner = "";

        // outer から直接 firstChild ポインタで inner chain を参照する。
        public InnerStateNode firstChild;

        /// <summary>
        /// ToString shows this value, so a node with phase left unset cannot be told apart in the
        /// editor.
        /// </summary>
        [Tooltip("この Outer ノードが対応する server-driven RoundPhase (粗マップ 6 値のいずれか)。")]
        public RoundPhase phase;

        [Tooltip("ランタイム observer がこの Outer をアクティブにした時 true。Editor 上で色変えに使う。")]
        public bool isActive;

        public override object GetValue(NodePort port) { return null; }
        /// <summary>
        /// Label by phase rather than by name, because this node has no name field.
        /// </summary>
        public override string ToString() { return string.Format("Outer: {0}", phase); }
    }
}
