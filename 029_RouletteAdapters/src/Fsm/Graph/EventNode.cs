/*
 * xNode graph node describing one presentation event for an editor view: the event type name it
 * matches, its parent Outer label and a pulse length, chained to neighbours through prev and next.
 */
using System;
using Minigame.Shell.Fsm;
using UnityEngine;
using XNode;

namespace Roulette.Adapters.Fsm.Graph
{
[Serializable]
[NodeWidth(170)]
[NodeTint(0.18f, 0.20f, 0.18f)]
public class EventNode : Node
{
    [Tooltip("event struct の型名 (\"SpinningEnd\" \"PayoutBegin\" 等)。Highlighter が subscribe して照合する key。")]
    public string eventName = "";

    [Tooltip("親 Outer の Phase 名。グルーピング用ラベル。")]
    public string parentOuter = "";

    [Tooltip("pulse の継続時間 (秒)。")]
    public float pulseDurationSec = 0.6f;

    /// <summary>
    /// Runtime-only counters that are not saved with the asset.
    /// </summary>
    [NonSerialized] public double lastFireTime;
    [NonSerialized] public int fireCount;

    public EventNode prev;
    public EventNode next;

    public override object GetValue(NodePort port) => null;
    public override string ToString() => "Event: " + eventName;
}
}
