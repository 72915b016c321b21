using System;
using UnityEngine;
using XNode;

namespace Reversi.Adapters.Fsm.Graph
{
    /// <summary>
    /// 共通: イベント node (Reversi 側の event tracing 用グラフ表示のみ、node 自身は event を発火させない viewer)。
    /// </summary>
    [Serializable, NodeTint(0.18f, 0.20f, 0.18f), NodeWidth(170)]
    public class EventNode : Node
    {
        /// <summary>
        /// Must equal the event struct's type name exactly, because the Highlighter matches on that
        /// string.
        /// </summary>
        [Tooltip("event struct の型名 (\"TurnEnd\" \"FlipChainEnd\" 等)。Highlighter が subscribe して照合する key。")]
        public string eventName = "";

        [Tooltip("親 Outer の Phase 名 (\"Setup\" \"Playing\" 等)。グルーピング用ラベル。")]
        public string parentOuter = "";

        [Tooltip("pulse の継続時間 (秒)。短いほど鋭く目に入る。")]
        public float pulseDurationSec = 0.6f;

        // runtime 状態 (serialize しない、Play 中のみ評価)
        [NonSerialized] public double lastFireTime;
        /// <summary>
        /// Runtime-only fields are NonSerialized so play-mode counters never end up written into
        /// the graph asset.
        /// </summary>
        [NonSerialized] public int    fireCount;

        public EventNode prev, next;
        /// <summary>
        /// A viewer node passes no data through its ports, so it always returns null.
        /// </summary>
        public override object GetValue(NodePort port) => null;
        public override string ToString() => "Event: " + eventName;
    }
}
