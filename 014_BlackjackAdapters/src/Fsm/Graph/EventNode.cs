using System;
using XNode;
using UnityEngine;

namespace Blackjack.Adapters.Fsm.Graph
{
    /// <summary>
    /// Event Node — BlackjackEventBus の published domain event 1 種をグラフ上に表現する。
    ///
    /// ランタイム: Outer / Inner 変化時に Highlighter がこのノードを lookup して短い flash を
    /// 入れる「Outer / Inner state 中心」の方針。
    /// </summary>
    [Serializable]
    [NodeTint(0.18f, 0.20f, 0.18f)]
    [NodeWidth(170)]
    public class EventNode : Node
    {
        /// <summary>event struct の型名 ("InitialDealEnd" "CardRevealEnd" 等)。Highlighter が subscribe して照合する key。</summary>
        [Tooltip("event struct の型名 (\"InitialDealEnd\" \"CardRevealEnd\" 等)。Highlighter が subscribe して照合する key。")]
        public string eventName = "";

        /// <summary>親 Outer の名前 ("Playing" "Dealer" 等)。グルーピング用ラベル。</summary>
        [Tooltip("親 Outer の名前 (\"Playing\" \"Dealer\" 等)。グルーピング用ラベル。")]
        public string parentOuter = "";

        /// <summary>pulse の継続時間 (秒)。短いほど鋭く目に入る。</summary>
        [Tooltip("pulse の継続時間 (秒)。短いほど鋭く目に入る。")]
        public float pulseDurationSec = 0.6f;

        /// <summary>
        /// Runtime-only values that are not serialised into the asset, so they start at 0 each
        /// session.
        /// </summary>
        [NonSerialized] public double lastFireTime;
        [NonSerialized] public int fireCount;

        // --- chain (上下鎖) -------------------------
        // 複数 outer 跨ぎの event 順序を 1 本の上下リストとして表現する。
        public EventNode prev;
        /// <summary>
        /// The graph is shown as a linked list of fields, not ports, so event order is kept by hand
        /// through prev/next.
        /// </summary>
        public EventNode next;

        /// <summary>
        /// These nodes carry no data through ports, so null is always returned.
        /// </summary>
        public override object GetValue(NodePort port) { return null; }
        public override string ToString() { return "Event: " + eventName; }
    }
}
