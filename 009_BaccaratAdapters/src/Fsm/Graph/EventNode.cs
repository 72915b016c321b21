using System;
using XNode;

namespace Baccarat.Adapters.Fsm.Graph
{
    /// <summary>
    /// FSM に流れる 1 種類の event を表す XNode。
    /// event struct は typed で 1:1 で subscribe している。
    /// Phase は親 Outer への参照 (純 info、port 経路なし) として保持するのみ。
    /// Runtime overlay (<see cref="FsmGraphHighlighter"/>) は <see cref="eventName"/> で
    /// node を tag fingerprint と結び、event 発火時に pulse highlight を当てる。
    /// </summary>
    [NodeWidth(170), NodeTint(0.18f, 0.20f, 0.18f)]
    [Serializable]
    public class EventNode : Node
    {
        /// <summary>
        /// Must match the event struct type name exactly; an empty string matches nothing.
        /// </summary>
        [global::UnityEngine.Tooltip("event struct の型名 (\"BetTimeIntroEnd\" \"DealCardEnd\" 等)。Highlighter が subscribe して照合する key。")]
        public string eventName = "";
        [global::UnityEngine.Tooltip("親 Outer の Phase 名 (\"Betting\" \"Dealing\" 等)。グルーピング用ラベル。")]
        public string parentOuter = "";
        [global::UnityEngine.Tooltip("pulse の継続時間 (秒)。短いほど鋭く目に入る。")]
        public float pulseDurationSec = 0.6f;

        /// <summary>
        /// Runtime-only counters; they are not serialized, so they reset when the asset reloads.
        /// </summary>
        [NonSerialized] public double lastFireTime;
        [NonSerialized] public int fireCount;

        /// <summary>
        /// Serialized links for the linear chain; they are plain fields, not xNode ports.
        /// </summary>
        public EventNode prev;
        public EventNode next;

        /// <summary>
        /// Nodes carry no port data, so returning null is the intended value.
        /// </summary>
        public override object GetValue(NodePort port) => null;
        public override string ToString() => "Event: " + eventName;
    }
}
