using System;
using UnityEngine;
using XNode;

namespace Poker.Adapters.Fsm.Graph
{
    /// <summary>
    /// Event ノード (= FSM が受け取る event struct 1 件を表す)。
    /// FSM の入力 trigger 系列をグラフで可視化するためのデータ器。
    /// static 定義 (イベント名 + parentOuter + pulse 時間) と runtime 観測値を保持する。
    /// </summary>
    [Serializable]
    [NodeWidth(170)]
    [NodeTint(0.18f, 0.20f, 0.18f)]
    public class EventNode : Node
    {
        // ===== static 定義 =====

        [Tooltip("event struct の型名 (\"StartIntroEnd\" \"DealEnd\" 等)。Highlighter が subscribe して照合する key。")]
        public string eventName = "";

        /// <summary>
        /// Plain text label, not checked against RoundPhase, so a typo only changes how nodes are
        /// grouped.
        /// </summary>
        [Tooltip("親 Outer の Phase 名 (\"Dealing\" \"Bet\" 等)。グルーピング用ラベル。")]
        public string parentOuter = "";

        /// <summary>
        /// Default is 0.6 seconds; smaller values make the highlight flash shorter.
        /// </summary>
        [Tooltip("pulse の継続時間 (秒)。短いほど鋭く目に入る。")]
        public float pulseDurationSec = 0.6f;

        // ===== runtime (observer / highlighter) =====

        [NonSerialized] public double lastFireTime;
        /// <summary>
        /// Runtime counters are NonSerialized, so they reset on domain reload and are never saved
        /// into the asset.
        /// </summary>
        [NonSerialized] public int fireCount;

        /// <summary>
        /// Linked-list neighbours are set by hand, not through XNode ports.
        /// </summary>
        public EventNode prev;
        public EventNode next;

        /// <summary>
        /// No ports carry data, so every value query returns null.
        /// </summary>
        public override object GetValue(NodePort port) => null;

        public override string ToString() => $"Event: {eventName}";
    }
}
